/*
 * Models an uberclass, the XML description of a material class, with outputs and their layers,
 * numbered UV transforms and displacement maps, and vertex-shader, UV-set, mask and alpha
 * settings. LoadFromResource builds an instance from the resource's XML file: it parses every
 * Output node through MaterialUberOutput and creates inactive UV transform and displacement-map
 * slots from the counts on the root node. OverrideUberParameters then applies a list of
 * colon-separated option strings. It first hands the list to every layer of every output and to
 * every displacement-map layer, then reads the class-level options itself. Loading must come
 * first, because the override only touches slots that loading created.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialUberClass
    {
        #region Enums

        /// <summary>
        /// Selected by the ShaderType option in OverrideUberParameters, where each member's name is
        /// also the option value that selects it, matched case-insensitively.
        /// </summary>
        public enum EVertexShaderType
        {
            Standard,
            StandardWeighted,
            StandardLinked,

            HairDynamic,

            SpriteParticle,
            SpriteRain,
            SpriteParticleVelocity,
            SpriteParticleAO,
        }

        /// <summary>
        /// Selected by the UVSetType option, whose value is matched against these member names.
        /// </summary>
        public enum EUVSetType
        {
            e1UVSet,
            e2UVSet,
        }

        /// <summary>
        /// Selected by the MaskType option, whose value is matched against these member names.
        /// </summary>
        public enum EMaskType
        {
            UseMaskTexture,
            UseVertexColor,
            UseVertexColorModulateWithMaskTexture,
        }

        /// <summary>
        /// Selected by the AlphaType option, whose value is matched against these member names.
        /// </summary>
        public enum EAlphaType
        {
            UseDiffuseAlpha,
            UseDiffuseColorAsAlpha,
            UseAlphaTexture,
            UseVertexAlpha,
        }

        /// <summary>
        /// Read from the Type attribute of the root Uberclass node and set to Default when the
        /// attribute is absent; Particle is also required by UseVertexAlphaInVertexColorBlend.
        /// </summary>
        public enum UberType
        {
            Default, // Materials
            Particle,
            Hair
        }

        #endregion

        /// <summary>
        /// Set only by LoadFromResource, so an instance built with the constructor alone has no
        /// resource id.
        /// </summary>
        public ResourceID ResourceID { get; private set; }

        public List<MaterialUberOutput> Outputs { get; set; }
        public EVertexShaderType VertexShaderType { get; set; }
        public EUVSetType UVSetType { get; set; }

        /// <summary>
        /// LoadFromResource fills these with indices 0 to count - 1, and OverrideUberParameters
        /// finds entries by their Index rather than by list position.
        /// </summary>
        public List<MaterialUberUVTransform> UVTransforms { get; set; }
        public List<MaterialUberDisplacementMap> DisplacementMaps { get; set; }

        public EMaskType MaskType { get; set; }
        public EAlphaType AlphaType { get; set; }

        /// <summary>
        /// Both flags are rewritten on every OverrideUberParameters call and fall back to false
        /// when their option is absent.
        /// </summary>
        public bool BlendWithVertexAlpha { get; set; }
        public bool BlendWithVertexColor { get; set; }
        /// <summary>
        /// True only for particle uberclasses that blend with vertex colour; Type Hair with
        /// BlendWithVertexColor true, for example, still yields false.
        /// </summary>
        public bool UseVertexAlphaInVertexColorBlend { get { return (this.BlendWithVertexColor && this.Type == UberType.Particle); } }
        public UberType Type { get; set; }

        /// <summary>
        /// Type is not set here, so it starts at UberType.Default, the enum's zero value; MaskType
        /// and AlphaType likewise start at their first members.
        /// </summary>
        public MaterialUberClass()
        {
            this.Outputs = new List<MaterialUberOutput>();
            this.UVTransforms = new List<MaterialUberUVTransform>();
            this.DisplacementMaps = new List<MaterialUberDisplacementMap>();
            this.VertexShaderType = EVertexShaderType.Standard;
            this.UVSetType = EUVSetType.e1UVSet;
        }

        /// <summary>
        /// Builds the resource id from a short name, so "Foo" becomes "assembly:/Foo.uberclass",
        /// then loads it exactly as LoadFromResource does, including the null result for malformed
        /// XML.
        /// </summary>
        public static MaterialUberClass LoadFromFile(string shortFileName, MaterialResourceCache cache)
        {
            ResourceID resourceID = new ResourceID("assembly:/" + shortFileName + ".uberclass");
            return LoadFromResource(resourceID, cache);
        }

        /// <summary>
        /// Returns null when the file is not well-formed XML; other failures from resolving the
        /// path or reading the file reach the caller.
        /// </summary>
        public static MaterialUberClass LoadFromResource(ResourceID resourceID, MaterialResourceCache cache)
        {
            MaterialUberClass materialUberClass = new MaterialUberClass();
            materialUberClass.ResourceID = resourceID;

            XmlDocument uberclassFile = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced by the file are not
            // fetched while loading.
            uberclassFile.XmlResolver = null;

            try
            {
                uberclassFile.Load(resourceID.GetFilePathFromResourceDatabase());
            }
            catch (XmlException)
            {
                return null;
            }

            // Outputs are parsed in document order. An Output node lacking Name or Target is still
            // added, as an empty output, because MaterialUberOutput.ParseFromXML returns it
            // without layers.
            XmlNodeList uberclassOutputNodes = uberclassFile.SelectNodes("/Uberclass/Output");
            if (uberclassOutputNodes != null)
            {
                foreach (XmlNode uberclassOutputNode in uberclassOutputNodes)
                {
                    MaterialUberOutput output = MaterialUberOutput.ParseFromXML(uberclassOutputNode);
                    materialUberClass.Outputs.Add(output);
                }
            }

            XmlNode uberclassNode = uberclassFile.SelectSingleNode("/Uberclass");
            materialUberClass.Type = uberclassNode.GetAttributeEnum<UberType>("Type", UberType.Default);
            // Counts are read as int and converted, so a missing attribute gives zero slots and a
            // negative count makes Convert.ToUInt32 throw OverflowException.
            uint numUVTransform = Convert.ToUInt32(uberclassNode.GetAttributeInt("NumUVTransform", 0));
            uint numDisplacementMaps = Convert.ToUInt32(uberclassNode.GetAttributeInt("NumDisplacementMaps", 0));

            for (uint iUVTransform = 0; iUVTransform < numUVTransform; iUVTransform++)
            {
                // Each slot starts with its own index, so NumUVTransform="3" yields transforms 0,
                // 1 and 2, which options later address as UVT0, UVT1 and UVT2.
                materialUberClass.UVTransforms.Add(new MaterialUberUVTransform(iUVTransform));
            }

            for (uint iDisplacementMap = 0; iDisplacementMap < numDisplacementMaps; iDisplacementMap++)
            {
                // Each displacement map builds its own layer and texture attribute in its
                // constructor; the map with index 1 is later activated by the flag option "Disp1".
                materialUberClass.DisplacementMaps.Add(new MaterialUberDisplacementMap(iDisplacementMap));
            }

            return materialUberClass;
        }

        /// <summary>
        /// Applies options of the form Key:Value, some with a third column, or bare flags.
        /// Class-level settings start from fixed defaults on every call, so a setting absent from
        /// the list reverts to its default instead of keeping an earlier value. When one key
        /// appears more than once, the last entry wins.
        /// </summary>
        public void OverrideUberParameters(List<string> optionList)
        {
            EVertexShaderType vertexShaderType = EVertexShaderType.Standard;
            EUVSetType uvSetType = EUVSetType.e1UVSet;
            EMaskType maskType = EMaskType.UseMaskTexture;
            EAlphaType alphaType = EAlphaType.UseDiffuseAlpha;
            bool blendWithVertexColor = false;
            bool blendWithVertexAlpha = false;

            //
            // Override Outputs and Layers
            //

            foreach (MaterialUberOutput output in this.Outputs)
            {
                // Each layer scans the same list and only acts on keys that start with its own
                // name.
                foreach (MaterialUberLayer layer in output.Layers)
                {
                    layer.OverrideUberParameters(optionList);
                }
            }

            foreach (MaterialUberDisplacementMap displacementMap in this.DisplacementMaps)
            {
                // Displacement-map layers are updated whether or not their map gets activated, so
                // texture options for a map reach its layer even when the list has no Disp flag
                // for it.
                displacementMap.Layer.OverrideUberParameters(optionList);
            }

            //
            // Extract from option list
            //

            foreach (String uberOption in optionList)
            {
                List<string> columns = new List<string>();
                // Splits on every colon, so "UVT1:3:UVSet1" gives three columns and "Disp0" gives
                // one.
                columns.AddRange(uberOption.Split(':'));
                // Multi-column entries are keyed settings; a single-column entry can only act as a
                // displacement-map flag in the else-branch below.
                if (!columns.IsSingle())
                {
                    if (String.Equals(columns[0], "ShaderType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // An unrecognised value leaves vertexShaderType unchanged, that is
                        // Standard or whatever an earlier ShaderType entry in the list chose.
                        if (string.Equals(columns[1], "Standard", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.Standard;
                        }
                        if (string.Equals(columns[1], "StandardWeighted", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.StandardWeighted;
                        }
                        if (string.Equals(columns[1], "StandardLinked", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.StandardLinked;
                        }

                        if (string.Equals(columns[1], "HairDynamic", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.HairDynamic;
                        }

                        if (string.Equals(columns[1], "SpriteParticle", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.SpriteParticle;
                        }
                        if (string.Equals(columns[1], "SpriteRain", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.SpriteRain;
                        }

                        if (string.Equals(columns[1], "SpriteParticleVelocity", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.SpriteParticleVelocity;
                        }
                        if (string.Equals(columns[1], "SpriteParticleAO", StringComparison.CurrentCultureIgnoreCase))
                        {
                            vertexShaderType = EVertexShaderType.SpriteParticleAO;
                        }
                    }
                    else if (string.Equals(columns[0], "UVSetType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.Equals(columns[1], "e1UVSet", StringComparison.CurrentCultureIgnoreCase))
                        {
                            uvSetType = EUVSetType.e1UVSet;
                        }
                        if (string.Equals(columns[1], "e2UVSet", StringComparison.CurrentCultureIgnoreCase))
                        {
                            uvSetType = EUVSetType.e2UVSet;
                        }
                    }
                    else if (string.Equals(columns[0], "MaskType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.Equals(columns[1], "UseMaskTexture", StringComparison.CurrentCultureIgnoreCase))
                        {
                            maskType = EMaskType.UseMaskTexture;
                        }
                        if (string.Equals(columns[1], "UseVertexColor", StringComparison.CurrentCultureIgnoreCase))
                        {
                            maskType = EMaskType.UseVertexColor;
                        }
                        if (string.Equals(columns[1], "UseVertexColorModulateWithMaskTexture", StringComparison.CurrentCultureIgnoreCase))
                        {
                            maskType = EMaskType.UseVertexColorModulateWithMaskTexture;
                        }
                    }
                    else if (string.Equals(columns[0], "AlphaType", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (string.Equals(columns[1], "UseDiffuseAlpha", StringComparison.CurrentCultureIgnoreCase))
                        {
                            alphaType = EAlphaType.UseDiffuseAlpha;
                        }
                        if (string.Equals(columns[1], "UseDiffuseColorAsAlpha", StringComparison.CurrentCultureIgnoreCase))
                        {
                            alphaType = EAlphaType.UseDiffuseColorAsAlpha;
                        }
                        if (string.Equals(columns[1], "UseAlphaTexture", StringComparison.CurrentCultureIgnoreCase))
                        {
                            alphaType = EAlphaType.UseAlphaTexture;
                        }
                        if (string.Equals(columns[1], "UseVertexAlpha", StringComparison.CurrentCultureIgnoreCase))
                        {
                            alphaType = EAlphaType.UseVertexAlpha;
                        }
                    }
                    else if (string.Equals(columns[0], "BlendWithVertexColor", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only "1" and "0" are recognised; any other value keeps the current
                        // choice.
                        if (string.Equals(columns[1], "1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            blendWithVertexColor = true;
                        }
                        if (string.Equals(columns[1], "0", StringComparison.CurrentCultureIgnoreCase))
                        {
                            blendWithVertexColor = false;
                        }
                    }
                    else if (string.Equals(columns[0], "BlendWithVertexAlpha", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only "1" is checked, so without it the flag stays at its starting value
                        // of false.
                        if (string.Equals(columns[1], "1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            blendWithVertexAlpha = true;
                        }
                    }
                    else if (columns[0].StartsWith("UVT", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Expects UVT<index>:<flags>:<set>, so "UVT2:5:UVSet1" gives index 2, flag
                        // value 5 and UV set 1. The third column is always read, and any value
                        // other than UVSet1 selects set 0.
                        uint index = Convert.ToUInt32(columns[0].Substring(3));
                        uint transformOption = Convert.ToUInt32(columns[1]);
                        uint uvSet = 0;
                        if (string.Equals(columns[2], "UVSet1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            uvSet = 1;
                        }

                        // Activation is only ever set to true here. A transform activated by an
                        // earlier call therefore stays active when a later list omits it, unlike
                        // the enum settings, which reset.
                        foreach (MaterialUberUVTransform uberUVTransform in this.UVTransforms)
                        {
                            if (uberUVTransform.Index != index)
                            {
                                continue;
                            }

                            uberUVTransform.Activated = true;
                            uberUVTransform.UVSet = uvSet;
                            // The number is cast straight to the flags enum, so bits outside its
                            // defined members are kept as they are.
                            uberUVTransform.TransformFlags = (MaterialUberUVTransform.TransformOptions)transformOption;
                        }
                    }
                }
                else if (columns[0].StartsWith("Disp", StringComparison.CurrentCultureIgnoreCase) &&
                         columns[0].Length > 4 && Char.IsNumber(columns[0][4]))
                {
                    // Reached only when the key starts with Disp followed by a digit, so a name
                    // such as "Display" is skipped, and "Disp1" gives index 1. A digit followed by
                    // other characters, as in "Disp1a", makes the conversion throw
                    // FormatException.
                    uint index = Convert.ToUInt32(columns[0].Substring(4));

                    foreach (MaterialUberDisplacementMap uberDisplacementMap in this.DisplacementMaps)
                    {
                        if (uberDisplacementMap.Index != index)
                        {
                            continue;
                        }

                        // An index that matches no map is ignored, and, as with UV transforms,
                        // maps are never deactivated here.
                        uberDisplacementMap.Activated = true;
                    }
                }    
            }


            //
            // Store custom options
            //

            this.MaskType = maskType;
            // All six settings are written together once every entry has been read, so the last
            // matching entry in the list decides each one.
            this.AlphaType = alphaType;
            this.VertexShaderType = vertexShaderType;
            this.UVSetType = uvSetType;
            this.BlendWithVertexColor = blendWithVertexColor;
            this.BlendWithVertexAlpha = blendWithVertexAlpha;
        }
    }
}
