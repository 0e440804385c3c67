/*
 * Builds an "AIBZ" resource from the derived "aibx" resource for the endianness named by option
 * "t". The "aibx" data is deserialized into a SerializedBehaviorTreeContainer, with list-to-array
 * handling registered. A header and the container's raw SerializedBehaviorTree bytes are then
 * written to the target. If either stream is null, an error is reported and false is returned. The
 * source stream is closed before the target is created.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Exchange;

namespace BehaviorTreePacker
{
    public class BehaviorTreeExtractor : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            // "t" is required; the Dictionary indexer throws KeyNotFoundException when it is
            // absent.
            string targetEndianness = options["t"];
            // Only the key's presence counts. With {"t":"pc","bigendian":""}, littleEndian is
            // false.
            bool littleEndian = !options.ContainsKey("bigendian");
            ResourceID srcID = source.CreateDerivedResourceID("aibx", "", targetEndianness);
            var serializedBt = default(SerializedBehaviorTreeContainer);
            using (var stream = ResourceDatabase.Instance.LoadResource(srcID, 100))
            {
                if (stream == null)
                {
                    context.ReportError($"Could not load resource: {srcID}");
                    return false;
                }

                var serializer = new BinarySerializer();
                serializer.RegisterCustomSerializer(new ListToArrayCustomSerializer());
                serializedBt = serializer.Deserialize(typeof(SerializedBehaviorTreeContainer), stream) as SerializedBehaviorTreeContainer;
            }

            using (var stream = ResourceDatabase.Instance.CreateResource(target))
            {
                if (stream == null)
                {
                    context.ReportError($"Could not create resource: {target}");
                    return false;
                }

                var header = new ResourceHeader("AIBZ", targetEndianness);
                // DataSize is the payload length alone.
                header.DataSize = serializedBt.SerializedBehaviorTree.Length;
                header.WriteToStream(stream, littleEndian);
                // The bytes are copied as stored, with no re-serialization, so the littleEndian
                // flag affects only the header.
                stream.Write(serializedBt.SerializedBehaviorTree, 0, serializedBt.SerializedBehaviorTree.Length);
            }

            return true;
        }
    }
}
