/*
 * Handles WinForms drag-over and drop events aimed at a property wrapper.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    public interface IPropertyDragDropHandler
    {
        void OnDragOver(IPropertyWrapper target, DragEventArgs e);

        void OnDragDrop(IPropertyWrapper target, DragEventArgs e);
    }
}
