/*
 * Maps material attribute types to and from text, and gives each type's channel count. Parse reads
 * the short, case-insensitive type names used in uberclass XML, such as the Type attribute of a
 * blend slot. ToString gives capitalised display names, and GetChannelCountByType gives the number
 * of components each type carries. All three methods throw NotImplementedException for any value
 * they do not list.
 */
using System;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public static class MaterialUberAttributeTypeUtils
    {
        /// <summary>
        /// Matching lower-cases the input first, so "Tex" and "TEX" both give UBER_TEXTURE. Only
        /// the six short spellings are accepted; "texture" or "float1", for example, throw.
        /// </summary>
        public static MaterialUberAttributeType Parse(string name)
        {
            switch (name.ToLower())
            {
                case "tex":
                    return MaterialUberAttributeType.UBER_TEXTURE;

                case "color":
                    return MaterialUberAttributeType.UBER_COLOR;

                case "float":
                    return MaterialUberAttributeType.UBER_FLOAT1;

                case "cubemap":
                    return MaterialUberAttributeType.UBER_CUBEMAP;

                case "bool":
                    return MaterialUberAttributeType.UBER_BOOL;

                case "enum":
                    return MaterialUberAttributeType.UBER_ENUM;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The display names differ from the spellings Parse accepts. UBER_TEXTURE gives "Texture",
        /// which Parse lower-cases to "texture" and then rejects, while "Color", "Bool", "Enum",
        /// "Float" and "Cubemap" do parse back.
        /// </summary>
        public static string ToString(MaterialUberAttributeType attributeType)
        {
            switch (attributeType)
            {
                case MaterialUberAttributeType.UBER_COLOR:
                    return "Color";

                case MaterialUberAttributeType.UBER_TEXTURE:
                    return "Texture";

                case MaterialUberAttributeType.UBER_FLOAT1:
                    return "Float";

                case MaterialUberAttributeType.UBER_CUBEMAP:
                    return "Cubemap";

                case MaterialUberAttributeType.UBER_BOOL:
                    return "Bool";

                case MaterialUberAttributeType.UBER_ENUM:
                    return "Enum";

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Colours carry three components, textures and cubemaps four, and float, bool and enum
        /// values one each.
        /// </summary>
        public static int GetChannelCountByType(MaterialUberAttributeType attributeType)
        {
            switch (attributeType)
            {
                case MaterialUberAttributeType.UBER_COLOR:
                    return 3;

                case MaterialUberAttributeType.UBER_TEXTURE:
                    return 4;

                case MaterialUberAttributeType.UBER_CUBEMAP:
                    return 4;

                case MaterialUberAttributeType.UBER_FLOAT1:
                    return 1;

                case MaterialUberAttributeType.UBER_BOOL:
                    return 1;

                case MaterialUberAttributeType.UBER_ENUM:
                    return 1;

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
