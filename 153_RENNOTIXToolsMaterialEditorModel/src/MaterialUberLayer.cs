/*
 * Models one layer of an uberclass output: a named set of material attributes combined with
 * earlier layers through a blend operation and a blend channel. ParseFromXML builds a layer from a
 * Layer node, and OverrideUberParameters later adjusts the layer and its texture or cubemap
 * attributes from option strings whose keys start with the layer's Name. Static helpers turn
 * option and XML values into enum members or into the strings stored on attributes: a filter name
 * from a bit mask, a texture-coordinate expression and a displacement-map name. State changed by
 * an override stays on the layer and its attributes between calls, since nothing resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialUberLayer
    {
        /// <summary>
        /// Bit flags combined into the filter value read by GetFilterStringFromEnumValue;
        /// ANISOTROPIC is recognised only on its own.
        /// </summary>
        private const int MIP_LINEAR = 0x01;
        private const int MAG_LINEAR = 0x04;
        private const int MIN_LINEAR = 0x10;
        private const int ANISOTROPIC = 0x20;

        /// <summary>
        /// Parsed from names, ignoring case, by GetBlendingOperationFromName.
        /// </summary>
        public enum BlendingOperation
        {
            REPLACE = 0,
            ADD = 1,
            MODULATE = 2,
            MASKBLEND = 3,
            MASKADDITIVE = 4
        }

        /// <summary>
        /// Parsed by GetBlendingChannelFromName; NONE is the channel given to displacement-map
        /// layers.
        /// </summary>
        public enum BlendingChannel
        {
            R = 0,
            G = 1,
            B = 2,
            A = 3,
            NONE = 4
        }

        /// <summary>
        /// Set only by ParseFromXML, so layers built with the parameterised constructor have no
        /// output.
        /// </summary>
        public MaterialUberOutput Output { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Starts as LIGHT_MODEL_STANDARD and changes only through a MaterialType option.
        /// </summary>
        public string MaterialType { get; private set; }
        /// <summary>
        /// Holds the raw inner XML of the VisibilityCondition child and stays null when that node
        /// is absent.
        /// </summary>
        public string VisibilityCondition { get; private set; }

        public bool Exposed { get; private set; }
        public bool Optional { get; private set; }
        public bool ShowBlendOperation { get; private set; }
        public BlendingOperation BlendOperation { get; private set; }
        public bool ShowBlendChannel { get; private set; }
        public BlendingChannel BlendChannel { get; private set; }

        public List<MaterialUberAttribute> Attributes { get; set; }

        /// <summary>
        /// Both constructors run this one, so Attributes is never null after construction and
        /// MaterialType always starts at its standard value.
        /// </summary>
        public MaterialUberLayer()
        {
            this.Attributes = new List<MaterialUberAttribute>();
            this.MaterialType = "LIGHT_MODEL_STANDARD";
        }

        public MaterialUberLayer(string name, string displayName, bool optional, bool exposed,
                                 bool showBlendChannel, BlendingChannel blendChannel, bool showBlendOp,
                                 BlendingOperation blendOp)
            : this()
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Optional = optional;
            this.Exposed = exposed;
            this.ShowBlendChannel = showBlendChannel;
            this.BlendChannel = blendChannel;
            this.ShowBlendOperation = showBlendOp;
            this.BlendOperation = blendOp;
        }

        /// <summary>
        /// Upper-cases with the invariant culture, so "add" and "Add" both give ADD. Any other name
        /// throws NotImplementedException, which also aborts a ParseFromXML or override that is
        /// under way.
        /// </summary>
        public static BlendingOperation GetBlendingOperationFromName(String name)
        {
            switch (name.ToUpperInvariant())
            {
                case "REPLACE":
                    return BlendingOperation.REPLACE;
                case "ADD":
                    return BlendingOperation.ADD;
                case "MODULATE":
                    return BlendingOperation.MODULATE;
                case "MASKBLEND":
                    return BlendingOperation.MASKBLEND;
                case "MASKADDITIVE":
                    return BlendingOperation.MASKADDITIVE;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Works like GetBlendingOperationFromName, so "a" gives A and an unknown channel such as
        /// "X" throws.
        /// </summary>
        public static BlendingChannel GetBlendingChannelFromName(String name)
        {
            switch (name.ToUpperInvariant())
            {
                case "R":
                    return BlendingChannel.R;
                case "G":
                    return BlendingChannel.G;
                case "B":
                    return BlendingChannel.B;
                case "A":
                    return BlendingChannel.A;
                case "NONE":
                    return BlendingChannel.NONE;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Maps a combination of the filter bits to a filter name. For example, 0x15 (MIN|MAG|MIP)
        /// gives FILTER_MIN_MAG_MIP_LINEAR and 0x05 (MAG|MIP) gives
        /// FILTER_MIN_POINT_MAG_MIP_LINEAR. Any unlisted value, such as 0x21 (anisotropic plus mip)
        /// or the unused bit 0x02, falls back to FILTER_MIN_MAG_MIP_LINEAR.
        /// </summary>
        public static string GetFilterStringFromEnumValue(int value)
        {
            switch (value)
            {
                case 0:
                    return "FILTER_MIN_MAG_MIP_POINT";
                case MIP_LINEAR:
                    return "FILTER_MIN_MAG_POINT_MIP_LINEAR";
                case MAG_LINEAR:
                    return "FILTER_MIN_POINT_MAG_LINEAR_MIP_POINT";
                case MAG_LINEAR | MIP_LINEAR:
                    return "FILTER_MIN_POINT_MAG_MIP_LINEAR";
                case MIN_LINEAR:
                    return "FILTER_MIN_LINEAR_MAG_MIP_POINT";
                case MIN_LINEAR | MIP_LINEAR:
                    return "FILTER_MIN_LINEAR_MAG_POINT_MIP_LINEAR";
                case MIN_LINEAR | MAG_LINEAR:
                    return "FILTER_MIN_MAG_LINEAR_MIP_POINT";
                case MIN_LINEAR | MAG_LINEAR | MIP_LINEAR:
                    return "FILTER_MIN_MAG_MIP_LINEAR";
                case ANISOTROPIC:
                    return "FILTER_MIN_MAG_MIP_ANISOTROPIC";
                default:
                    return "FILTER_MIN_MAG_MIP_LINEAR";
            }
        }

        /// <summary>
        /// Turns a UV option value into a shader expression: "uv1" gives "IN.TexCoords1" and "t2"
        /// gives "vUVTransform2Coords". A bare "uv" or "t", or anything else, gives
        /// "IN.TexCoords0". The uv prefix is checked before the t prefix.
        /// </summary>
        public static string GetUVStringFromValue(string value)
        {
            if (value.StartsWith("uv", StringComparison.CurrentCultureIgnoreCase)
                && value.Length > 2)
            {
                return "IN.TexCoords" + value.Substring(2);
            }
            if (value.StartsWith("t", StringComparison.CurrentCultureIgnoreCase)
                && value.Length > 1)
            {
                return "vUVTransform" + value.Substring(1) + "Coords";
            }
            return "IN.TexCoords0";
        }

        /// <summary>
        /// "D1" gives "DisplacementMap1", the Name of displacement map 1, and a value not starting
        /// with D gives null, which callers store as it is.
        /// </summary>
        public static string GetDisplacementMapStringFromValue(string value)
        {
            if (value.StartsWith("D", StringComparison.CurrentCultureIgnoreCase))
            {
                return "DisplacementMap" + value.Substring(1);
            }
            return null;
        }

        /// <summary>
        /// Name, flags and attributes are read only when both the BlendWithPrevious and the
        /// BlendChannel attributes exist. Otherwise the layer keeps a null Name and no attributes,
        /// though its Output and VisibilityCondition are still set.
        /// </summary>
        public static MaterialUberLayer ParseFromXML(XmlNode reader, MaterialUberOutput output)
        {
            MaterialUberLayer layer = new MaterialUberLayer();
            layer.Output = output;
            string blendWithPrevious = reader.GetAttributeString("BlendWithPrevious", null);
            string blendChannel = reader.GetAttributeString("BlendChannel", null);
            if (blendWithPrevious != null && blendChannel != null)
            {
                layer.Name = reader.GetAttributeString("Name", null);
                // DisplayName falls back to Name; both Show flags default to true, while Optional
                // and Exposed default to false.
                layer.DisplayName = reader.GetAttributeString("DisplayName", layer.Name);
                layer.Optional = reader.GetAttributeBoolean("Optional", false);
                layer.Exposed = reader.GetAttributeBoolean("Exposed", false);
                layer.ShowBlendChannel = reader.GetAttributeBoolean("ShowBlendChannel", true);
                layer.BlendChannel = GetBlendingChannelFromName(blendChannel);
                layer.ShowBlendOperation = reader.GetAttributeBoolean("ShowBlendOperation", true);
                layer.BlendOperation = GetBlendingOperationFromName(blendWithPrevious);

                XmlNodeList attributeNodes = reader.SelectNodes("Attributes/Attribute");
                foreach (XmlNode attributeNode in attributeNodes)
                {
                    MaterialUberAttribute attrib = MaterialUberAttribute.ParseFromXML(attributeNode, layer);
                    layer.Attributes.Add(attrib);
                }

                // Any texture or cubemap attribute forces Exposed to true, even against
                // Exposed="0" in the XML.
                if (layer.Attributes.Any(a => a.Type == MaterialUberAttributeType.UBER_TEXTURE)
                    || layer.Attributes.Any(a => a.Type == MaterialUberAttributeType.UBER_CUBEMAP))
                {
                    layer.Exposed = true;
                }
            }

            XmlNode visibilityNode = reader.SelectSingleNode("VisibilityCondition");
            if (visibilityNode != null)
            {
                layer.VisibilityCondition = visibilityNode.InnerXml;
            }

            return layer;
        }

        /// <summary>
        /// Reads keys of the form &lt;LayerName&gt;&lt;Setting&gt;; for a layer named Diffuse,
        /// "DiffuseBlendingWithPrevious:ADD" or "DiffuseBlendChannel:R". Matching ignores case.
        /// Unlike the class-level override, nothing is reset first, so values set by one call stay
        /// until a later option changes them.
        /// </summary>
        public void OverrideUberParameters(List<string> optionList) {

            //
            // Extract from option list
            //

            foreach (String uberOption in optionList)
            {
                List<string> columns = new List<string>();
                columns.AddRange(uberOption.Split(':'));
                if (!columns.IsSingle())
                {
                    // The option key is spelled BlendingWithPrevious, unlike the BlendWithPrevious
                    // attribute read from the XML.
                    if (String.Equals(columns[0], Name + "BlendingWithPrevious",
                                               StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.BlendOperation = GetBlendingOperationFromName(columns[1]);
                    }
                    else if (String.Equals(columns[0], Name + "BlendChannel",
                                         StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.BlendChannel = GetBlendingChannelFromName(columns[1]);
                    }
                    else if (String.Equals(columns[0], Name + "MaterialType",
                                         StringComparison.CurrentCultureIgnoreCase))
                    {

                        // Each of the six names maps to its LIGHT_MODEL constant; an unknown name
                        // leaves MaterialType unchanged.
                        if (string.Equals(columns[1], "BlinnPhong", StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.MaterialType = "LIGHT_MODEL_STANDARD";
                        }
                        if (string.Equals(columns[1], "Metal", StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.MaterialType = "LIGHT_MODEL_METAL";
                        }
                        if (string.Equals(columns[1], "Dielectric", StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.MaterialType = "LIGHT_MODEL_DIELECTRIC";
                        }
                        if (string.Equals(columns[1], "Hair", StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.MaterialType = "LIGHT_MODEL_HAIR";
                        }
                        if (string.Equals(columns[1], "Skin", StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.MaterialType = "LIGHT_MODEL_SKIN";
                        }
                        if (string.Equals(columns[1], "Eye", StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.MaterialType = "LIGHT_MODEL_EYE";
                        }
                    }
                    else
                    {
                        // Per-texture keys join the layer Name and the attribute Name, so layer
                        // Diffuse with attribute Map gives keys such as DiffuseMapAddr. Only
                        // texture and cubemap attributes are checked.
                        foreach (MaterialUberAttribute attribute in this.Attributes.Where(o => o.Type == MaterialUberAttributeType.UBER_TEXTURE || o.Type == MaterialUberAttributeType.UBER_CUBEMAP))
                        {
                            if (string.Equals(columns[0], Name + attribute.Name + "Addr",
                                              StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Addr needs three columns, <key>:<U mode>:<V mode>, and both
                                // modes are stored as given.
                                attribute.TextureAddressModeU = columns[1];
                                attribute.TextureAddressModeV = columns[2];
                            }
                            else if (string.Equals(columns[0], Name + attribute.Name + "Filter",
                                                   StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Filter takes the bit mask as a decimal number, so "...Filter:21"
                                // gives FILTER_MIN_MAG_MIP_LINEAR, plus an optional third column
                                // that is kept as the anisotropy text. A non-numeric mask throws
                                // FormatException.
                                attribute.TextureFilter = GetFilterStringFromEnumValue(Convert.ToInt32(columns[1]));
                                if (columns.Count > 2)
                                {
                                    attribute.TextureAnisotropy = columns[2];
                                }
                            }
                            else if (string.Equals(columns[0], Name + attribute.Name + "UV",
                                                   StringComparison.CurrentCultureIgnoreCase))
                            {
                                // For example, "...UV:t0" stores "vUVTransform0Coords" and
                                // "...UV:uv1" stores "IN.TexCoords1".
                                attribute.TextureUV = GetUVStringFromValue(columns[1]);
                            }
                            else if (string.Equals(columns[0], Name + attribute.Name + "MipLODBias",
                                                   StringComparison.CurrentCultureIgnoreCase))
                            {
                                attribute.TextureMipLODBias = columns[1];
                            }
                            else if (string.Equals(columns[0], Name + attribute.Name + "Disp",
                                                   StringComparison.CurrentCultureIgnoreCase))
                            {
                                // For example, "...Disp:D0" stores "DisplacementMap0", and a value
                                // not starting with D stores null.
                                attribute.DisplacementMap = GetDisplacementMapStringFromValue(columns[1]);
                            }
                        }
                    }
                }
                else
                {
                    // Single-column entries are flags that only switch their property on, so an
                    // override never turns tinting, tint-only or replacement off again.
                    foreach (MaterialUberAttribute attribute in this.Attributes.Where(o => o.Type == MaterialUberAttributeType.UBER_TEXTURE || o.Type == MaterialUberAttributeType.UBER_CUBEMAP))
                    {
                        if (string.Equals(columns[0], Name + attribute.Name + "Tint",
                                          StringComparison.CurrentCultureIgnoreCase))
                        {
                            attribute.TextureTint = true;
                        }
                        else if (string.Equals(columns[0], Name + attribute.Name + "DefaultColor",
                                               StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The DefaultColor key sets TextureTintOnly; it carries no colour
                            // value.
                            attribute.TextureTintOnly = true;
                        }
                        else if (string.Equals(columns[0], Name + attribute.Name + "ReplaceEnabled",
                                               StringComparison.CurrentCultureIgnoreCase))
                        {
                            attribute.TextureReplaced = true;
                        }
                    }
                }
            }
        }
    }
}
