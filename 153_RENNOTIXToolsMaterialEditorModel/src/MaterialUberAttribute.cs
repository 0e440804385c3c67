/*
 * Holds one attribute of an uber layer and writes it out as three matching XML fragments: its
 * definition with a default value (AppendUberAttribute), its editor controls (AppendGUIRollup) and
 * the bare list of element names (AppendUberElement). ParseFromXML builds the instance from an
 * uberclass node. The texture settings, above all TextureTint, TextureTintOnly and
 * TextureReplaced, are set afterwards through the public setters and are read by all three
 * writers. A texture or cubemap attribute can expand into as many as three elements: the base
 * resource, FullName + "Tint" and FullName + "ReplaceEnabled". The three writers have to agree on
 * which of these exist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    /// <summary>
    /// One attribute of an uber layer, read from the uberclass XML; its material attribute name is
    /// the layer name followed by its own, e.g. "DisplacementMap0Texture".
    /// </summary>
    public class MaterialUberAttribute
    {
        /// <summary>
        /// Bit flags. ParseFromXML sets HideDisplacementMap from the node's boolean attribute of
        /// the same name, and leaves None otherwise.
        /// </summary>
        [Flags]
        public enum AttributeOptions
        {
            None = 0,
            HideDisplacementMap = 1 << 0,
        }

        /// <summary>
        /// The fixed inputs go to read-only properties. The texture sampling settings start at
        /// fixed defaults: wrap on both axes, anisotropy "1", UV source "IN.TexCoords0" and mip
        /// bias "0". The tint channel count is derived from the type. Callers may change all of
        /// these later.
        /// </summary>
        public MaterialUberAttribute(MaterialUberLayer layer, string group, string name, MaterialUberAttributeType type,
                                     string defaultValue, bool exposed, string visibilityCondition, AttributeOptions options)
        {
            this.Layer = layer;
            this.Group = group;
            this.Name = name;
            this.Type = type;
            this.DefaultValue = defaultValue;
            this.Exposed = exposed;
            this.VisibilityCondition = visibilityCondition;
            this.Options = options;
            // Starts empty, and only ParseFromXML fills it. An enum attribute with no values still
            // writes an empty PossibleValues block and an empty radio group.
            this.PossibleValues = new List<string>();
            this.TintChannelCount = MaterialUberAttributeTypeUtils.GetChannelCountByType(type);
            this.TextureAddressModeU = "WRAP";
            this.TextureAddressModeV = "WRAP";
            this.TextureFilter = MaterialUberLayer.GetFilterStringFromEnumValue(0x15);
            this.TextureAnisotropy = "1";
            this.TextureUV = "IN.TexCoords0";
            this.TextureMipLODBias = "0";
        }

        public MaterialUberLayer Layer { get; private set; }
        public string Group { get; private set; }
        public string Name { get; private set; }
        public MaterialUberAttributeType Type { get; private set; }
        public string DefaultValue { get; private set; }
        public bool Exposed { get; private set; }
        public string VisibilityCondition { get; private set; }
        public AttributeOptions Options { get; private set; }
        public List<string> PossibleValues { get; private set; }

        public int TintChannelCount { get; set; }
        public bool TextureTint { get; set; }
        public bool TextureTintOnly { get; set; }
        public bool TextureReplaced { get; set; }
        public string TextureAddressModeU { get; set; }
        public string TextureAddressModeV { get; set; }
        public string TextureFilter { get; set; }
        public string TextureAnisotropy { get; set; }
        public string TextureUV { get; set; }
        public string TextureMipLODBias { get; set; }
        public string DisplacementMap { get; set; }

        /// <summary>
        /// Joins the layer name and the attribute name with no separator: layer "Base" and name
        /// "Color" give "BaseColor". The writers append "Tint" or "ReplaceEnabled" to it, which
        /// gives, for example, "BaseColorTint".
        /// </summary>
        public string FullName { get { return this.Layer.Name + this.Name; } }
        /// <summary>
        /// Group "Specular" and name "Power" give "Specular Power". A null or empty group gives
        /// just "Power".
        /// </summary>
        public string DisplayName { get { return string.IsNullOrEmpty(this.Group) ? this.Name : this.Group + " " + this.Name; } }
        /// <summary>
        /// Only AppendUberElement uses this test. The other two writers make the same choice
        /// through their switch cases.
        /// </summary>
        private bool IsTexture { get { return this.Type == MaterialUberAttributeType.UBER_TEXTURE || this.Type == MaterialUberAttributeType.UBER_CUBEMAP; } }

        /// <summary>
        /// Name and Type are required; Type takes the uberclass names ("tex", "color", ...).
        /// </summary>
        public static MaterialUberAttribute ParseFromXML(XmlNode reader, MaterialUberLayer layer)
        {
            // Name and Type are read through the attribute indexer, which gives null for a missing
            // attribute, so the .Value access then throws. The visibility condition starts as null
            // and is filled in below.
            MaterialUberAttribute attribute = new MaterialUberAttribute(layer,
                reader.GetAttributeString("Group", ""),
                reader.Attributes["Name"].Value,
                MaterialUberAttributeTypeUtils.Parse(reader.Attributes["Type"].Value),
                reader.GetAttributeString("Default", ""),
                reader.GetAttributeBoolean("Exposed", true),
                null,
                reader.GetAttributeBoolean("HideDisplacementMap", false) ? AttributeOptions.HideDisplacementMap : AttributeOptions.None);

            foreach (XmlNode valueNode in reader.SelectNodes("PossibleValues/Value"))
            {
                // Each value is the Value node's Name attribute, with the node's inner text passed
                // as the fallback. Values are added in document order.
                attribute.PossibleValues.Add(valueNode.GetAttributeString("Name", valueNode.InnerText));
            }

            XmlNode visibilityNode = reader.SelectSingleNode("VisibilityCondition");
            if (visibilityNode != null)
            {
                // InnerXml keeps any child markup as text. AppendGUIRollup later writes that text
                // verbatim between VisibilityCondition tags.
                attribute.VisibilityCondition = visibilityNode.InnerXml;
            }
            return attribute;
        }

        /// <summary>
        /// Writes the attribute definition with its default; a texture also gets its tint and
        /// replace attributes when those options are on.
        /// </summary>
        public void AppendUberAttribute(MaterialUberClass uc, StringBuilder sbmcd)
        {
            // Example: a texture with TintChannelCount 4 and both TextureTint and TextureReplaced
            // on writes three elements. These are FullName as a resource identifier, FullName +
            // "Tint" as an RGBA attribute valued "1 1 1 1", and FullName + "ReplaceEnabled" as a
            // bool valued 0. A type without a case writes nothing.
            switch (this.Type)
            {
                case MaterialUberAttributeType.UBER_TEXTURE:
                case MaterialUberAttributeType.UBER_CUBEMAP:
                    if (!this.TextureTintOnly)
                    {
                        sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "\" _class=\"ZMaterialResourceIdentifierAttribute\" Value=\"" + DefaultValue + "\"/>");
                    }
                    // TextureTintOnly implies a tint even when TextureTint is off, and it also
                    // drops the resource identifier above.
                    if (this.TextureTint || this.TextureTintOnly)
                    {
                        sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "Tint\" _class=\"" + GetTintClass() + "\" Value=\"" + GetTintDefault() + "\"/>");
                    }
                    if (this.TextureReplaced)
                    {
                        sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "ReplaceEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
                    }
                    break;
                case MaterialUberAttributeType.UBER_COLOR:
                    sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "\" _class=\"ZMaterialColorAttribute\" Value=\"" + DefaultValue + "\"/>");
                    break;
                case MaterialUberAttributeType.UBER_FLOAT1:
                    // A float attribute always gets a precision of 2.
                    sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "\" _class=\"ZMaterialFloatAttribute\" Value=\"" + DefaultValue + "\" Precision=\"2\"/>");
                    break;
                case MaterialUberAttributeType.UBER_BOOL:
                    sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "\" _class=\"ZMaterialBoolAttribute\" Value=\"" + DefaultValue + "\"/>");
                    break;
                case MaterialUberAttributeType.UBER_ENUM:
                    // DefaultValue is written as given and is not checked against PossibleValues.
                    sbmcd.AppendLine("\t\t<Element Name=\"" + FullName + "\" _class=\"ZMaterialEnumAttribute\" Value=\"" + DefaultValue + "\">");
                    sbmcd.AppendLine("\t\t\t<PossibleValues>");
                    foreach (string value in this.PossibleValues)
                    {
                        sbmcd.AppendLine("\t\t\t\t<Element Name=\"" + value + "\"/>");
                    }
                    sbmcd.AppendLine("\t\t\t</PossibleValues>");
                    sbmcd.AppendLine("\t\t</Element>");
                    break;
            }
        }

        /// <summary>
        /// Writes the editor control; attributes not exposed get none.
        /// </summary>
        public void AppendGUIRollup(MaterialUberClass uc, StringBuilder sbmcd)
        {
            // A non-exposed attribute still gets its definition from AppendUberAttribute; only its
            // control is left out.
            if (!this.Exposed)
            {
                return;
            }

            // Built once, so that every branch inserts the same condition line, or none when the
            // condition is null or empty.
            string visibility = string.IsNullOrEmpty(this.VisibilityCondition) ? null
                : "\t\t\t\t\t\t\t<VisibilityCondition>" + this.VisibilityCondition + "</VisibilityCondition>";
            switch (this.Type)
            {
                case MaterialUberAttributeType.UBER_TEXTURE:
                case MaterialUberAttributeType.UBER_CUBEMAP:
                    sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" Title=\"" + DisplayName + "\">");
                    if (visibility != null)
                    {
                        sbmcd.AppendLine(visibility);
                    }
                    sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
                    if (!this.TextureTintOnly)
                    {
                        sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiResourceIdentifierEditGroup\" AttributeName=\"" + FullName + "\"/>");
                    }
                    if (this.TextureTint || this.TextureTintOnly)
                    {
                        // Must stay in step with GetTintClass: 1 channel gets a float control, 4
                        // channels get an RGBA color control, and any other count gets an RGB
                        // color control.
                        string tintGui = this.TintChannelCount == 1 ? "ZMaterialGuiFloatEditGroup"
                            : this.TintChannelCount == 4 ? "ZMaterialGuiColorRGBAEditGroup" : "ZMaterialGuiColorEditGroup";
                        sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"" + tintGui + "\" Title=\"Tint\" AttributeName=\"" + FullName + "Tint\"/>");
                    }
                    if (this.TextureReplaced)
                    {
                        sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiCheckBox\" Title=\"Replace\" AttributeName=\"" + FullName + "ReplaceEnabled\"/>");
                    }
                    sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
                    sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
                    return;
                case MaterialUberAttributeType.UBER_COLOR:
                    AppendGuiElement(sbmcd, "ZMaterialGuiColorEditGroup", visibility);
                    return;
                case MaterialUberAttributeType.UBER_FLOAT1:
                    AppendGuiElement(sbmcd, "ZMaterialGuiFloatEditGroup", visibility);
                    return;
                case MaterialUberAttributeType.UBER_BOOL:
                    AppendGuiElement(sbmcd, "ZMaterialGuiCheckBox", visibility);
                    return;
                case MaterialUberAttributeType.UBER_ENUM:
                    // The group carries the attribute name and RemoveIfUnused. It holds one radio
                    // button per possible value, with the value used as both the title and the
                    // stored value.
                    sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"" + DisplayName + "\" RemoveIfUnused=\"1\" AttributeName=\"" + FullName + "\">");
                    if (visibility != null)
                    {
                        sbmcd.AppendLine(visibility);
                    }
                    sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
                    foreach (string value in this.PossibleValues)
                    {
                        sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiRadioButton\" AttributeName=\"" + FullName + "\" Title=\"" + value + "\" Value=\"" + value + "\"/>");
                    }
                    sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
                    sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
                    return;
            }
        }

        /// <summary>
        /// Writes the bare element names, the same ones AppendUberAttribute defines.
        /// </summary>
        public void AppendUberElement(StringBuilder sbmc)
        {
            // Mirrors the texture rules of AppendUberAttribute. A non-texture always gets its own
            // element; a texture gets one only when TextureTintOnly is off.
            if (!this.IsTexture || !this.TextureTintOnly)
            {
                sbmc.AppendLine("\t\t<Element Name=\"" + FullName + "\"/>");
            }
            if (this.IsTexture && (this.TextureTint || this.TextureTintOnly))
            {
                sbmc.AppendLine("\t\t<Element Name=\"" + FullName + "Tint\"/>");
            }
            if (this.IsTexture && this.TextureReplaced)
            {
                sbmc.AppendLine("\t\t<Element Name=\"" + FullName + "ReplaceEnabled\"/>");
            }
        }

        private void AppendGuiElement(StringBuilder sbmcd, string guiClass, string visibility)
        {
            // Without a condition the element is self-closing. With one, the element is opened,
            // holds the condition line and is then closed.
            if (visibility == null)
            {
                sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"" + guiClass + "\" Title=\"" + DisplayName + "\" AttributeName=\"" + FullName + "\"/>");
                return;
            }
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"" + guiClass + "\" Title=\"" + DisplayName + "\" AttributeName=\"" + FullName + "\">");
            sbmcd.AppendLine(visibility);
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
        }

        /// <summary>
        /// Counts other than 1 and 4, such as 3 or 0, fall to the RGB color class. GetTintDefault
        /// and the tint control in AppendGUIRollup use the same mapping.
        /// </summary>
        private string GetTintClass()
        {
            switch (this.TintChannelCount)
            {
                case 1:
                    return "ZMaterialFloatAttribute";
                case 4:
                    return "ZMaterialColorRGBAAttribute";
                default:
                    return "ZMaterialColorAttribute";
            }
        }

        /// <summary>
        /// Every channel starts at 1, with one number per channel: "1", "1 1 1 1" or "1 1 1".
        /// </summary>
        private string GetTintDefault()
        {
            switch (this.TintChannelCount)
            {
                case 1:
                    return "1";
                case 4:
                    return "1 1 1 1";
                default:
                    return "1 1 1";
            }
        }
    }
}
