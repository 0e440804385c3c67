using System.IO;
using System.Collections.Generic;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace EnumTypePacker
{
    /// <summary>
    /// Packs one enumeration type description into a resource made of an "ENUM" header followed by
    /// the serialized CppEnumType.
    /// </summary>
    class EnumTypePacker : IResourcePacker
    {
        /// <summary>
        /// The options dictionary must hold the key "t", or the indexer throws before anything is
        /// written.
        /// </summary>
        public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
        {
            // Gets the resource tag
            string tag = options["t"];

            // Gets the endian swap flag
            bool isLittleEndian = !options.ContainsKey("bigendian");
            
            // Loads the zstring custom serialization
            BinarySerializer bs = new BinarySerializer();
            bs.RegisterCustomSerializer(new StringToZStringCustomSerializer());
            bs.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
            // These serializers must be registered before Serialize, so the lists and strings get
            // their custom binary layout.
            bs.RegisterCustomSerializer(new TypenameToTypeIDCustomSerializer(false));

            // Load the input data from the source file
            EnumType enumType = DynamicType.LoadTypeInfo(sourceID) as EnumType;
            
            // Cast the enum type as an CPP enum type and serialize it
            byte[] data = bs.Serialize(new CppEnumType
            {
                Name = enumType.Name,
                ItemNames = enumType.ItemNames,
                ItemValues = enumType.ItemValues
            });

            // Create the resource header
            ResourceHeader header = new ResourceHeader("ENUM", tag);
            // The header records the payload length, so it is set from the serialized bytes before
            // the header is written.
            header.DataSize = data.Length;

            // Write the header and the data to the target resource
            using (Stream outputStream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
            {
                // Write the resource header
                header.WriteToStream(outputStream, isLittleEndian);

                // The write the data to the target
                outputStream.Write(data, 0, data.Length);
                outputStream.Flush();
            }
            
            // The result is always true; failures surface only as exceptions.
            return true;
        }
    }
}
