/*
 * Win32 WM_ACTIVATE wParam states in order: 0 is inactive, 1 is active and 2 is click-activate.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum WM_ACTIVATE_WParam
    {
        WA_INACTIVE,
        WA_ACTIVE,
        WA_CLICKACTIVE,
    }
}
