/*
 * Windowed or full-screen view mode, numbered from 1 and mapped onto EViewMode names.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    [G2Type("EViewMode")]
    public enum ViewMode
    {
        [G2Name("VIEWMODE_WINDOWED")]
        Windowed = 1,
        [G2Name("VIEWMODE_FULLSCREEN")]
        FullScreen = 2
    }
}
