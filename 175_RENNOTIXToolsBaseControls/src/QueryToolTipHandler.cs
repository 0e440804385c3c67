/*
 * Callback taking the ScatterPlot source and a QueryToolTipEventArgs instance.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void QueryToolTipHandler(ScatterPlot source, QueryToolTipEventArgs args);
}
