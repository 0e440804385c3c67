/*
 * Compares two strings for the given ValueEditorControl and returns an int.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate int StringCompareFunction(ValueEditorControl sender, string s1, string s2);
}
