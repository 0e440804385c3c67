/*
 * Callback taking the ValueEditorControl and a TreeNodeStartDragEventArgs instance.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate void TreeNodeStartDragHandler(ValueEditorControl sender, TreeNodeStartDragEventArgs e);
}
