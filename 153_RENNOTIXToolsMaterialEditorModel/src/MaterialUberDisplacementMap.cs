/*
 * Represents one numbered displacement map of an uberclass, with a one-attribute layer for its
 * texture, and writes that map into generated material XML. The constructor derives every name
 * from the index and builds the layer. Each of the three Append methods writes an Enabled entry
 * named after the map and then delegates to every attribute of the layer, producing attribute
 * definitions, a GUI group and element entries respectively.
 */
using System;
using System.Text;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialUberDisplacementMap
    {
        public MaterialUberDisplacementMap(uint index)
        {
            this.Index = index;
            // Index 0 gives Name "DisplacementMap0", EnumName "D0" and DisplayName "Displacement
            // Map 1"; this Name is what MaterialUberLayer.GetDisplacementMapStringFromValue
            // returns for "D0".
            this.Name = "DisplacementMap" + index;
            this.EnumName = "D" + index;
            this.DisplayName = "Displacement Map " + (index + 1);
            this.Activated = false;
            // The layer is exposed, not optional, has no blend channel, uses REPLACE blending and
            // has no Output. Its Name prefixes the option keys it accepts in
            // OverrideUberParameters.
            this.Layer = new MaterialUberLayer(this.Name, this.DisplayName, false, true, false,
                                                                MaterialUberLayer.BlendingChannel.NONE, false, MaterialUberLayer.BlendingOperation.REPLACE);
            this.Texture = new MaterialUberAttribute(this.Layer, "", "Texture", MaterialUberAttributeType.UBER_TEXTURE, "", true, "", MaterialUberAttribute.AttributeOptions.HideDisplacementMap);
            // The texture's tint uses one channel rather than the four that GetChannelCountByType
            // gives for textures.
            this.Texture.TintChannelCount = 1;
            this.Layer.Attributes.Add(this.Texture);
        }

        public uint Index { get; set; }
        public bool Activated { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string EnumName { get; set; }
        public MaterialUberLayer Layer { get; set; }
        public MaterialUberAttribute Texture { get; set; }

        public void AppendUberAttributes(MaterialUberClass uc, StringBuilder sbmcd)
        {
            // The Enabled attribute is written with Value 0, so the map starts switched off.
            sbmcd.AppendLine("\t\t<Element Name=\"" + this.Name + "Enabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            foreach (MaterialUberAttribute a in this.Layer.Attributes)
            {
                a.AppendUberAttribute(uc, sbmcd);
            }
        }

        public void AppendGUIRollups(MaterialUberClass uc, StringBuilder sbmcd)
        {
            // The group is tied by name to the Enabled attribute written in AppendUberAttributes
            // and is marked RemoveIfUnused.
            sbmcd.AppendLine("\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"" + this.DisplayName + "\" RemoveIfUnused=\"1\" AttributeName=\"" + this.Name + "Enabled\">");
            sbmcd.AppendLine("\t\t\t\t\t<Elements>");
            foreach (MaterialUberAttribute a in this.Layer.Attributes)
            {
                a.AppendGUIRollup(uc, sbmcd);
            }
            sbmcd.AppendLine("\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t</Element>");
        }

        public void AppendUberElements(MaterialUberClass uc, StringBuilder sbmc)
        {
            sbmc.AppendLine("\t\t<Element Name=\"" + this.Name + "Enabled\"/>");
            foreach (MaterialUberAttribute a in this.Layer.Attributes)
            {
                a.AppendUberElement(sbmc);
            }
        }
    }
}
