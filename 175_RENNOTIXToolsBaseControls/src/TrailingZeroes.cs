/*
 * Trailing-zero modes All, One and None; All is zero, so an unset value means All.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum TrailingZeroes
    {
        All,
        One,
        None,
    }
}
