/*
 * Callback taking the ValueEditorControl and a TreeNodeInfoTipArgs instance.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate void TreeNodeInfoTipHandler(ValueEditorControl sender, TreeNodeInfoTipArgs args);
}
