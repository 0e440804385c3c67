/*
 * Drawing styles for spinner buttons; Flat is zero, so an unset value means Flat.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum SpinnerButtonStyle
    {
        Flat,
        Bevel,
        Gradient,
    }
}
