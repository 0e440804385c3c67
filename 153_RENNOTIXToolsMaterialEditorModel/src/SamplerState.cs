/*
 * Holds the sampler settings for a texture lookup and derives a sampler name from them. Only
 * FilterMode and WrapModeU feed the name; LodMode is stored but plays no part in it.
 */
using System;
using System.Xml.XPath;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    [Serializable]
    public class SamplerState
    {
        public FilterMode FilterMode;
        public WrapMode WrapModeU;
        public LodMode LodMode;

        #region Constructors

        /// <summary>
        /// The defaults are linear filtering, wrap addressing and bias LOD, which
        /// CalculateSamplerName turns into "samplerLinearWrap".
        /// </summary>
        public SamplerState()
        {
            FilterMode = FilterMode.LINEAR;
            WrapModeU = WrapMode.WRAP;
            LodMode = LodMode.BIAS;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Appends one segment per setting: POINT with CLAMP gives "samplerPointClamp", and
        /// ANISOTROPIC with BORDER_WHITE gives "samplerAnisotropicBorderWhite". An enum value
        /// outside the listed cases adds nothing for that segment.
        /// </summary>
        public string CalculateSamplerName()
        {
            var samplerName = "sampler";

            switch (FilterMode)
            {
                case FilterMode.POINT:
                    samplerName += "Point";
                    break;
                case FilterMode.LINEAR:
                    samplerName += "Linear";
                    break;
                case FilterMode.ANISOTROPIC:
                    samplerName += "Anisotropic";
                    break;
            }

            switch (WrapModeU)
            {
                case WrapMode.CLAMP:
                    samplerName += "Clamp";
                    break;
                case WrapMode.WRAP:
                    samplerName += "Wrap";
                    break;
                case WrapMode.BORDER_BLACK:
                    samplerName += "BorderBlack";
                    break;
                case WrapMode.BORDER_WHITE:
                    samplerName += "BorderWhite";
                    break;
            }

            return samplerName;
        }
        #endregion Methods
    }
}
