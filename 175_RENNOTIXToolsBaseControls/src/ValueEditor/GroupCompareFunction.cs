/*
 * Compares two GroupData entries for the given ValueEditorControl and returns an int.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate int GroupCompareFunction(ValueEditorControl sender, ValueEditorControl.GroupData s1, ValueEditorControl.GroupData s2);
}
