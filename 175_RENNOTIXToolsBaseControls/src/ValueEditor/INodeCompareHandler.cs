/*
 * Compares two value nodes by a named property for the given ValueEditorControl and returns an
 * int.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate int NodeCompareHandler(ValueEditorControl sender, IValueNode node1, IValueNode node2, string propertyName);
}
