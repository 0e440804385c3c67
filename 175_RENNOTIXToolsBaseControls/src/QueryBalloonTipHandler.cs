/*
 * Callback receiving QueryBalloonTipEventArgs; it returns void, so any answer must travel through
 * the args.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void QueryBalloonTipHandler(QueryBalloonTipEventArgs args);
}
