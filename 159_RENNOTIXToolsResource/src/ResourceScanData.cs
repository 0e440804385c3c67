using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using System.IO;

namespace RENNOTIX.Tools.Resource
{
    /// <summary>
    /// The sub-resource as pair of a parent and a (sub-)resource.
    /// </summary>
    public sealed class SubResourceScanData
    {
        /// <summary>
        /// The pairs resource ID.
        /// </summary>
        public ResourceID id;

        /// <summary>
        /// The parent resource ID.
        /// </summary>
        public ResourceID parent;

        /// <summary>
        /// This sub-resource's referenced resources.
        /// </summary>
        public readonly List<ResourceID> referencedResources;

        /// <summary>
        /// This sub-resource's properties.
        /// </summary>
        public readonly Dictionary<string, string> properties;

        public SubResourceScanData()
        {
            this.referencedResources = new List<ResourceID>();
            // Property names compare case-insensitively, so keys differing only in case collide.
            this.properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public static SubResourceScanData Deserialize(Stream stream)
        {
            var data = new SubResourceScanData
            {
                id = SerializationHelper.DeserializeResourceID(stream),
                parent = SerializationHelper.DeserializeResourceID(stream),
            };

            SerializationHelper.DeserializeIntoCollection(
                stream,
                data.referencedResources,
                SerializationHelper.DeserializeResourceID);

            // The element callback ignores its argument and reads the key and value straight from
            // the same stream.
            SerializationHelper.DeserializeIntoCollection(
                stream,
                data.properties,
                dummy =>
                    {
                        var key = SerializationHelper.DeserializeString(stream);
                        var value = SerializationHelper.DeserializeString(stream);
                        return new KeyValuePair<string, string>(key, value);
                    });

            return data;
        }

        /// <summary>
        /// The field order here must match Deserialize exactly: id, parent, references, then
        /// properties.
        /// </summary>
        public static void Serialize(Stream stream, SubResourceScanData subResourceScanData)
        {
            SerializationHelper.SerializeResourceID(stream, subResourceScanData.id);
            SerializationHelper.SerializeResourceID(stream, subResourceScanData.parent);
            SerializationHelper.SerializeCollection(
                stream,
                subResourceScanData.referencedResources,
                SerializationHelper.SerializeResourceID);
            SerializationHelper.SerializeCollection(
                stream,
                subResourceScanData.properties,
                (dummy, kvp) =>
                    {
                        SerializationHelper.SerializeString(stream, kvp.Key);
                        SerializationHelper.SerializeString(stream, kvp.Value);
                    });
        }
    }

    /// <summary>
    /// Raw resource scan data. This is the raw data computed by a resource specific scanner.
    /// </summary>
    public sealed class ResourceScanData
    {
        /// <summary>
        /// The file referenced resources.
        /// </summary>
        public readonly List<ResourceID> fileReferencedResources;

        /// <summary>
        /// Generic scanner that extracts ID from file name sets this variable also.
        /// </summary>
        public readonly Dictionary<string, string> fileProperties;

        /// <summary>
        /// The sub resources that the file referenced.
        /// </summary>
        public readonly List<SubResourceScanData> subResources;

        public ResourceScanData()
        {
            this.fileReferencedResources = new List<ResourceID>();
            this.fileProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this.subResources = new List<SubResourceScanData>();
        }

        /// <summary>
        /// Deserializes data to resource scan data.
        /// </summary>
        /// <param name="stream">Binary data stream.</param>
        /// <returns>ResourceScanData instance filled with data.</returns>
        public static ResourceScanData Deserialize(Stream stream)
        {
            var data = new ResourceScanData();

            SerializationHelper.DeserializeIntoCollection(
                stream,
                data.fileReferencedResources,
                SerializationHelper.DeserializeResourceID);

            // Duplicate keys differing only in case may fail or overwrite depending on how the
            // helper fills the dictionary.
            SerializationHelper.DeserializeIntoCollection(
                stream,
                data.fileProperties,
                dummy =>
                    {
                        var key = SerializationHelper.DeserializeString(stream);
                        var value = SerializationHelper.DeserializeString(stream);
                        return new KeyValuePair<string, string>(key, value);
                    });

            // Sub-resources follow the file-level data, so the two sections must keep this order
            // on both sides.
            SerializationHelper.DeserializeIntoCollection(
                stream,
                data.subResources,
                SubResourceScanData.Deserialize);

            return data;
        }

        /// <summary>
        /// Serializes ResourceScanData
        /// </summary>
        /// <param name="stream">Stream to serialize into.</param>
        /// <param name="resourceScanData">Data to serialize.</param>
        public static void Serialize(Stream stream, ResourceScanData resourceScanData)
        {
            // Serialize writes the same three collections in the same order Deserialize reads
            // them.
            SerializationHelper.SerializeCollection(
                stream,
                resourceScanData.fileReferencedResources,
                SerializationHelper.SerializeResourceID);
            SerializationHelper.SerializeCollection(
                stream,
                resourceScanData.fileProperties,
                (dummy, kvp) =>
                    {
                        SerializationHelper.SerializeString(stream, kvp.Key);
                        SerializationHelper.SerializeString(stream, kvp.Value);
                    });
            SerializationHelper.SerializeCollection(
                stream,
                resourceScanData.subResources,
                SubResourceScanData.Serialize);
        }
    }
}
