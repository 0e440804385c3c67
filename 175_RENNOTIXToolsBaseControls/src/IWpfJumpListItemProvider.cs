/*
 * Builds a WPF MenuItem for a given data item.
 */
using System.Windows.Controls;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface IWpfJumpListItemProvider
    {
        MenuItem CreateJumpListItem(object dataItem);
    }
}
