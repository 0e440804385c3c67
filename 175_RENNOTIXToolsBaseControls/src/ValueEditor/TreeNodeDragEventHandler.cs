/*
 * Drag callback receiving the tree node, the column and the Windows Forms DragEventArgs.
 */
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate void TreeNodeDragEventHandler(ValueEditorControl sender, ValueEditorControl.TreeNode node, ValueColumn column, DragEventArgs e);
}
