/*
 * Callback receiving one OverridingKeyboardFocusEventArgs instance and returning nothing.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void OverridingKeyboardFocusHandler(OverridingKeyboardFocusEventArgs e);
}
