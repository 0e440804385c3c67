/*
 * Callback taking the ValueEditorControl and one of its TreeNode values.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate void TreeNodeEventHandler(ValueEditorControl sender, ValueEditorControl.TreeNode node);
}
