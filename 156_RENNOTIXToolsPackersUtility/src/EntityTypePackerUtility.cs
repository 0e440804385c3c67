using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.Collections.Generic;
using System.IO;

namespace RENNOTIX.Tools.Packers.Utility
{
  /// <summary>
  /// Writes the header of an entity type resource:
  /// - the class uri converted to an entitytype is added as a dependency
  /// - the source blueprint converted to an entityblueprint is added as a dependency
  /// </summary>
  public class EntityTypePackerUtility
  {
    /// <summary>
    /// Always returns true. options must contain "t" (the platform), or the indexer throws.
    /// Big-endian output is chosen by the mere presence of the "bigendian" key; its value is
    /// ignored.
    /// </summary>
    public static bool PackEntityTypeFactory( IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options, string resourceType, string classUri )
    {
      //check for big endian
      string platform = options["t"];
      bool littleEndian = !options.ContainsKey("bigendian");

      //create the header
      ResourceHeader header = new ResourceHeader( resourceType, platform );

      //entitytype (from the class uri)
      ResourceID entityTypeFactory = new ResourceID( classUri ).CreateDerivedResourceID( "entitytype", "", platform );
      header.AddReferencedResource( entityTypeFactory, ResourceHeader.EResourceReferenceFlags.STANDARD_DEPENDENCY );

      //entityblueprint (converted from the source blueprint)
      ResourceID propertyQuery = target.SourceResourceID.CreateDerivedResourceID( "entityblueprint" );
      header.AddReferencedResource( propertyQuery, ResourceHeader.EResourceReferenceFlags.STANDARD_DEPENDENCY );

      //write it out
      Stream stream = Singleton<ResourceDatabase>.Instance.CreateResource( target );
      // The header is the only content written; the stream is closed right after, so nothing else
      // can be appended to the resource.
      header.WriteToStream( stream, littleEndian );
      stream.Close();

      return true;
    }
  }
}
