/*
 * Reports a change to a node's children as a change type plus an int index and an int count.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public delegate void ValueNodeChangeHandler(IValueNode sender, ValueNodeChangeType changeType, int index, int count);
}
