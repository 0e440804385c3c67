/*
 * Contract for supplying the editor element shown for a given data item.
 */
using System.Windows;

namespace RENNOTIX.Tools.WPF.DataSheet
{
    public interface IDataSheetControlHost
    {
        FrameworkElement GetEditor(DataItem dataItem);
    }
}
