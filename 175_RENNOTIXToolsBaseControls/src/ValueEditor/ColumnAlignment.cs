/*
 * Horizontal column alignment; Left is zero, so an unset value means Left.
 */
namespace RENNOTIX.ToolsBase.Controls.ValueEditor
{
    public enum ColumnAlignment
    {
        Left,
        Center,
        Right
    }
}
