/*
 * Pulls the source map out of the PC "aibx" resource and stores it as an "AIBM" resource. The
 * container is deserialized the same way as in BehaviorTreeExtractor. Only its Map is
 * re-serialized, with big-endian settings, into memory. An "AIBM" header carrying that length is
 * written to the target, followed by the map bytes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Exchange;

namespace BehaviorTreePacker
{
    public class BehaviorTreeMapExtractor : IResourcePacker
    {
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            string targetEndianness = options["t"];
            // The source ID below is derived with "pc" whatever "t" holds.
            G2Debug.Assert(targetEndianness.ToLower() == "pc");
            ResourceID srcID = source.CreateDerivedResourceID("aibx", "", "pc");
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

                // The map body is written big-endian, while the header at WriteToStream is passed
                // true, the same flag BehaviorTreeExtractor uses for little-endian.
                var serializer = new BinarySerializer(new BinarySerializer.Settings()
                {
                    targetEndianness = Endianness.Big,
                });
                serializer.RegisterCustomSerializer(new ListToArrayCustomSerializer());

                // The map is buffered so its length is known before the header goes out. A map
                // that serializes to 240 bytes gives DataSize 240, followed by those 240 bytes.
                var map = new MemoryStream();
                serializer.Serialize(serializedBt.Map, map);
                var header = new ResourceHeader("AIBM", "pc");
                header.DataSize = (int)map.Length;
                header.WriteToStream(stream, true);
                // WriteTo copies the whole buffer regardless of the stream's Position.
                map.WriteTo(stream);
            }

            return true;
        }
    }
}
