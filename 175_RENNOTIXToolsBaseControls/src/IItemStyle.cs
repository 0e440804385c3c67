/*
 * Style sink for one item: ImageKey can only be written, while both colors can be read and
 * written.
 */
using System.Drawing;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IItemStyle
    {
        string ImageKey { set; }
        Color BackColor { get; set; }
        Color ForeColor { get; set; }
    }
}
