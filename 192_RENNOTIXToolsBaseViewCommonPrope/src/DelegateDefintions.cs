/*
 * Delegate signatures that let callers hook a property wrapper's text conversion in both
 * directions, context-menu building and drag-and-drop handling; the value converter also receives
 * whether the text is for editing.
 */
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Model.PropertyGrid;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    public delegate string PropertyValueConverter(IPropertyWrapper target, object value, bool editing);
    public delegate object PropertyTextConverter(IPropertyWrapper target, string text);
    public delegate void ContextMenuExtendHandler(IPropertyWrapper target, ContextMenuStrip menu);
    public delegate void DragOperationHandler(IPropertyWrapper target, DragEventArgs e);
}
