/*
 * Local or global transformation mode, each value mapped by G2 attributes onto ETransformationMode
 * names.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    [G2Type("ETransformationMode")]
    public enum TransformationMode
    {
        [G2Name("TRANSFORMATIONMODE_LOCAL")]
        Local,
        [G2Name("TRANSFORMATIONMODE_GLOBAL")]
        Global,
    }
}
