using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Tools.EntityTemplate
{
    class BrickScanPacker : IResourcePacker
    {
        public bool PackResource
            (
                IResourcePackerContext context,
                ResourceID sourceID,
                ResourceID targetID,
                System.Collections.Generic.Dictionary<string, string> options
            )
        {
            try
            {


                // Only brick references are collected; the scan data stays platform-independent.
                ResourceScanData data = new ResourceScanData();
                BrickReadingContext readingContext = new BrickReadingContext();
                //This recursivley reads bricks and their children bricks without collecting all of the other resources referenced. 
                EntityModelSerialization.ReadWithoutIncludes(sourceID, readingContext);

                //Extract brick keys
                data.fileReferencedResources.AddRange(readingContext.BrickReferences);
                //We cannot add additional references that are specific to a platform, because we don't yet know what platform we are using.

                using (var stream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
                {
                    ResourceScanData.Serialize(stream, data);
                }
            }
            catch (System.IO.FileNotFoundException e)
            {
                // An error in the source file
                context.ReportError("File not found: {0}", e.FileName);
                // A missing source or included brick fails the pack without writing any scan data.
                return false;
            }
            catch (System.IO.IOException e)
            {
                context.ReportError("IO error: {0}", e.Message);
                return false;
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                context.ReportError("Serialization error: {0}", e.Message);
                return false;
            }

            return true;
        }
    }
}
