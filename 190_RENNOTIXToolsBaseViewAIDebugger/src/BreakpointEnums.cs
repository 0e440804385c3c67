/*
 * Options for what a track breakpoint checks and what it does.
 */
namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    public enum BreakpointCheck
    {
        BC_ITEM = 0,
        BC_LOG = 1,
        BC_BOTH = 2,
    }

    public enum BreakpointOperation
    {
        BO_PAUSE = 0,
        BO_BREAK = 1,
    }
}
