/*
 * Tooltip display modes; None is zero, so an unset value means None.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum ValueTooltipMode
    {
        None,
        Thumb,
        EverywhereFocused,
        Everywhere,
    }
}
