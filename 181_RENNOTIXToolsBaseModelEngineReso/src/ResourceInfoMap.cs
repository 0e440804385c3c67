using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Xml.Serialization;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.ToolsBase.Model.EngineResourceGraphFile {
    /// <summary>
    /// Reads and writes resource-graph files: a ResourceGraphDocument as XML, gzipped when the
    /// file name ends in ".gz". Reading takes either form, told apart by the gzip magic bytes.
    /// </summary>
    public static class ResourceInfoMap {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ResourceGraphDocument));

        /// <summary>
        /// The document of the file; or null, with the error traced, when it cannot be read.
        /// </summary>
        public static ResourceGraphDocument Load(string path) {
            try {
                using (var stream = new BufferedStream(File.OpenRead(path))) {
                    int first = stream.ReadByte();
                    int second = stream.ReadByte();
                    stream.Seek(0, SeekOrigin.Begin);
                    if (first == 0x1f && second == 0x8b) {
                        using (var gzip = new GZipStream(stream, CompressionMode.Decompress)) {
                            return (ResourceGraphDocument)serializer.Deserialize(gzip);
                        }
                    }
                    return (ResourceGraphDocument)serializer.Deserialize(stream);
                }
            } catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is InvalidOperationException) {
                TraceSink.TraceError("ResourceGraph", "Cannot read resource graph {0}: {1}", path, x);
                return null;
            }
        }

        /// <summary>
        /// Brings a document of an older version up to version 11. Older documents describe no
        /// metrics; their node metrics are memory-pool sizes, so each metric name without a
        /// description gets a pool metric description.
        /// </summary>
        public static void Upgrade(ResourceGraphDocument document) {
            if (document.Version >= 11) return;
            var described = new HashSet<string>(document.SerializableMetricDescriptions.Select(description => description.Name));
            foreach (string name in document.Resources.SelectMany(node => node.Metrics.Keys)) {
                if (described.Add(name)) {
                    document.SerializableMetricDescriptions.Add(new SerializableMetricDescription(
                        new MetricDescription(name, string.Format("{0} mem", name), typeof(StorageSize), null, PoolMetrics.POOL_COLUMN_GROUP_NAME)));
                }
            }
            document.Version = 11;
        }

        public static void Save(ResourceGraphDocument document, string path) {
            using (Stream file = File.Create(path)) {
                if (path.EndsWith(".gz", StringComparison.OrdinalIgnoreCase)) {
                    using (var gzip = new GZipStream(file, CompressionMode.Compress)) {
                        serializer.Serialize(gzip, document);
                    }
                } else {
                    serializer.Serialize(file, document);
                }
            }
        }
    }
}
