/*
 * Parses one Output node of an uberclass into its blend slots and layers. Content is read only
 * when both the Name and Target attributes are present; otherwise an empty output with a null Name
 * is returned. Target itself is not kept. Each layer receives this output as its Output, which
 * links the layer back to the output's blend slots and sibling layers.
 */
using System.Collections.Generic;
using System.Xml;

namespace RENNOTIX.Tools.MaterialEditorModel {
    public class MaterialUberOutput {
        public MaterialUberOutput()
        {
            this.BlendSlots = new List<MaterialUberBlendSlot>();
            this.Layers = new List<MaterialUberLayer>();
        }

        public string Name { get; private set; }

        public ICollection<MaterialUberBlendSlot> BlendSlots { get; private set; }
        public List<MaterialUberLayer> Layers { get; private set; }

        
        public static MaterialUberOutput ParseFromXML(XmlNode reader)
        {
            MaterialUberOutput output = new MaterialUberOutput();
            string name = reader.GetAttributeString("Name", null);
            string target = reader.GetAttributeString("Target", null);
            if (name != null && target != null) {
                output.Name = name;
                XmlNodeList blendSlotNodes = reader.SelectNodes("BlendSlots/BlendSlot");
                foreach (XmlNode blendSlot in blendSlotNodes)
                {
                    // Slots and layers are added in document order, and an unknown slot Type
                    // throws from MaterialUberAttributeTypeUtils.Parse.
                    output.BlendSlots.Add(MaterialUberBlendSlot.ParseFromXML(blendSlot));
                }

                XmlNodeList layerNodes = reader.SelectNodes("Layers/Layer");
                foreach (XmlNode layerNode in layerNodes)
                {
                    MaterialUberLayer layer = MaterialUberLayer.ParseFromXML(layerNode, output);
                    output.Layers.Add(layer);
                }
            }

            return output;
        }
    }
}
