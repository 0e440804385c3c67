/*
 * Writes a binary resource made of a resource header followed by one 32-bit reference index per
 * entry. The outputBlueprint option chooses the layout. With it, the tag is "ASEB" and each
 * aspect's entityblueprint is a weak reference. Without it, the tag is "ASET", each aspect is a
 * weak reference, and a mandatory reference to the runtime blueprint of the gameplay type from
 * pc_entitytypeinfo comes last. Push encodes each index into a buffer sized in advance. Errors are
 * reported through the context and return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;


namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	///   Packs a aspect type (contract) consisting of entity types (plugins)
	/// </summary>
	public class AspectEntityTypePacker : IResourcePacker
	{
		//
		//  Public Methods:
		//

		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, 
							     Dictionary<string, string> options)
		{
			sourceID = new ResourceID (sourceID.ToString().ToLowerInvariant());
			targetID = new ResourceID (targetID.ToString().ToLowerInvariant());
			try
			{				
                // Only the presence of the key matters, not its value; the same holds for
                // bigendian.
                bool bEntityModelEntity = options.ContainsKey("outputBlueprint");
                
                bool littleEndian = !options.ContainsKey("bigendian");
                string platformString = targetID.PlatformFromExtension;
   
                string extension = bEntityModelEntity ? "ASEB" : "ASET";

                ResourceHeader resourceHeader = new ResourceHeader(extension, platformString);
                List<string> aspects = targetID.Parameters;
                //Legacy: aspects keep their core 'type info' in a single resource
                //      entitytypeinfo = (type,aspect0,aspect1,...aspectN)
                //From Los Santos on this resource becomes a 'regular' entity itself
                //      AE = (aspect0,aspect1,...aspectN)
                int payload = aspects.Count + (bEntityModelEntity ? 0 : 1);
                // Each entry is a 4-byte index. For example, three aspects give 12 bytes with
                // outputBlueprint and 16 bytes without it, because of the extra gameplay blueprint
                // entry.
                resourceHeader.DataSize = payload * 4;
                // This is the write cursor into buffer, advanced by 4 on each Push.
                int index = 0;
                byte[] buffer = new byte[resourceHeader.DataSize];


                if (bEntityModelEntity)
                {
                    foreach (string aspect in aspects)
                    {
                        ResourceID aspectTypeID = new ResourceID(aspect).ReplacePlatform(platformString).ReplaceExtension("entityblueprint");
                        // AddReferencedResource returns the ID's position in the header's
                        // reference table, and that position is what the payload stores.
                        int expectedIndex = resourceHeader.AddReferencedResource(aspectTypeID, ResourceHeader.EResourceReferenceFlags.WeakReference);
                        Push(buffer, ref index, expectedIndex, littleEndian);
                    }
                }
                else
                {
				    // The extension is fixed to pc_entitytypeinfo whatever the target platform is.
				    ResourceID gameplayType = targetID.ReplaceExtension("pc_entitytypeinfo");
				    // A failing load may throw instead of returning null; the null check covers
				    // the deserializer itself returning null.
				    EntityType gameplayEntityType = EntityType.Deserialize(Singleton<ResourceDatabase>.Instance.LoadResource(gameplayType));
				    if (gameplayEntityType == null)
				    {
					    throw new ApplicationException("Unable to load aspect entity type info.");
				    }
                    Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(new[] { gameplayType });

                    foreach (string aspect in aspects)
                    {
                        ResourceID aspectTypeID = new ResourceID(aspect).ReplacePlatform(platformString);
                        int expectedIndex = resourceHeader.AddReferencedResource(aspectTypeID, ResourceHeader.EResourceReferenceFlags.WeakReference);
                        Push(buffer, ref index, expectedIndex, littleEndian);
                    }
                    // This is pushed last, so it occupies the final 4 bytes of the payload.
                    int expectedIndex2 = resourceHeader.AddReferencedResource(gameplayEntityType.RuntimeBlueprint, ResourceHeader.EResourceReferenceFlags.Mandatory);
                    Push(buffer, ref index, expectedIndex2, littleEndian);
                }
                using (Stream resource = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
				{
					using (Stream stream = resource)
					{
                        // The header uses the same byte order as the payload, followed by exactly
                        // DataSize bytes.
                        resourceHeader.WriteToStream(stream, littleEndian);
                        stream.Write(buffer, 0, buffer.Length);
                        stream.Flush();
					}
				}
			}
			catch (ApplicationException exception)
			{
				context.ReportError(exception.Message);
				return false;
			}
			catch (SerializationException exception)
			{
				// The handler walks the InnerException chain and reports every message. Each
				// message except the last ends with " (caused by:)".
				Exception current = exception;
				while (current != null)
				{
					context.ReportError(current.Message + (current.InnerException != null ? " (caused by:)" : ""));
					current = current.InnerException;
				}
				return false;
			}
			catch (IOException exception)
			{
				context.ReportError(exception.Message);
				return false;
			}

			return true;
		}

        /// <summary>
        /// Writes the 32 bits of data at index and moves index on by 4. For example, 0x01020304
        /// becomes bytes 04 03 02 01 in little-endian and 01 02 03 04 in big-endian. The caller
        /// must leave 4 bytes of room.
        /// </summary>
        private static void Push(byte[] buffer, ref int index, int data, bool asLittleEndian)
        {
            if (asLittleEndian)
            {
                for (int i = 0; i <= 3; i++)
                {
                    buffer[index++] = (byte)((data >> 8 * i) & 0xFF);
                }
            }
            else
            {
                for (int j = 3; j >= 0; j--)
                {
                    buffer[index++] = (byte)((data >> 8 * j) & 0xFF);
                }
            }
        }
	}
}
