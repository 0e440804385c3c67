/*
 * Kinds of change to child nodes; Add is zero, so an unset value means Add.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public enum ValueNodeChangeType
    {
        Add,
        Remove,
        Replace,
    }
}
