/*
 * Callback receiving ToolTipRequestedEventArgs; it returns void, so any result must travel through
 * the args.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void ToolTipRequestedHandler(ToolTipRequestedEventArgs args);
}
