/*
 * Packs a text resource listing one resource ID per line into a "RESC" header that records those
 * IDs as references and carries no data, then writes that header alone to the target resource.
 */
using System.IO;
using System.Collections.Generic;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;

namespace ResourceIDCollectionPacker
{
    public class ResourceIDCollectionPacker : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
        {
            // parse cmd line options
            string platform;
            // The "t" option sets the platform tag; without it the tag is "pc".
            if (!options.TryGetValue("t", out platform))
            {
                platform = "pc"; // default
            }
            bool isBigEndian = false;
            // Only the key's presence matters; its value is ignored.
            if (options.ContainsKey("bigendian"))
            {
                isBigEndian = true;
            }

            // begin packing
            ResourceHeader header = new ResourceHeader("RESC", platform);
            using (Stream reader = Singleton<ResourceDatabase>.Instance.LoadResource(sourceID, 100))
            {
                // A failed load reports an error and returns before any target resource is
                // created.
                if (reader == null)
                {
                    context.ReportError(string.Format("Failed to load resource '{0}'", sourceID));
                    return false;
                }

                string resourceSourceString;
                StreamReader stream = new StreamReader(reader);
                // Each line, empty ones included, becomes one referenced ID, in file order.
                while ((resourceSourceString = stream.ReadLine()) != null)
                {
                    header.AddReferencedResource(new ResourceID(resourceSourceString));
                }
            }
            // Data size is zero because no payload follows the header.
            header.DataSize = 0;
            using (Stream output = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
            {
                // The second argument is the negation of the "bigendian" flag.
                header.WriteToStream(output, !isBigEndian);
                output.Flush();
            }

            return true;
        }
    }
}
