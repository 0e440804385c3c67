/*
 * Holds one named, typed blend slot read from a BlendSlot XML node. Name falls back to an empty
 * string, but the Type attribute must be present and use a spelling that
 * MaterialUberAttributeTypeUtils.Parse accepts.
 */
using System.Xml;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialUberBlendSlot
    {
        public string Name { get; private set; }
        public MaterialUberAttributeType Type { get; private set; }

        public static MaterialUberBlendSlot ParseFromXML(XmlNode reader)
        {
            return new MaterialUberBlendSlot
            {
                Name = reader.GetAttributeString("Name", ""),
                Type = MaterialUberAttributeTypeUtils.Parse(reader.Attributes["Type"].Value),
            };
        }
    }
}
