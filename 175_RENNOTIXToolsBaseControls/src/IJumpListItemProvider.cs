/*
 * Builds a Windows Forms ToolStripItem for a given data item.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IJumpListItemProvider
    {
        ToolStripItem CreateJumpListItem(object dataItem);
    }
}
