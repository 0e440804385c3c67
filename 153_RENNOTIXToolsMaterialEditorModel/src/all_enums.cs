/*
 * Shared enumerations for material attribute kinds, sampler settings and shader stages, plus the
 * delegate type for node property change events.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.MaterialEditorModel;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public enum MaterialUberAttributeType
    {
        UBER_TEXTURE,
        UBER_COLOR,
        UBER_FLOAT1,
        UBER_CUBEMAP,
        UBER_BOOL,
        UBER_ENUM,
    };

    /// <summary>
    /// SamplerState.CalculateSamplerName turns each member into a name segment, for example
    /// ANISOTROPIC into "Anisotropic".
    /// </summary>
    public enum FilterMode
    {
        POINT,
        LINEAR,
        ANISOTROPIC,
    }

    public enum LodMode
    {
        BIAS,
        SELECT,
    }

    public enum WrapMode
    {
        BORDER_BLACK,
        CLAMP,
        WRAP,
        BORDER_WHITE,
    }

    public enum ShaderType
    {
        VertexShader,
        PixelShader,
    };

    public delegate void NodePropertyChangedEventHandler(InputConnector nodeinput);
}
