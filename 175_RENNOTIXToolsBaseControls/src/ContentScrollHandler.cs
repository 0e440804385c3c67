/*
 * Callback signature taking the sending ContentScroller and a System.Drawing Point position.
 */
using System.Drawing;

namespace RENNOTIX.ToolsBase.Controls
{
    public delegate void ContentScrollHandler(ContentScroller sender, Point position);
}
