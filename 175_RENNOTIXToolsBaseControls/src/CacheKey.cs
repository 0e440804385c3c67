/*
 * Names cache slots; TreePath shares Path's underlying value, so the two compare equal.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum CacheKey
    {
        Path,
        Node,
        TreePath = Path,
    }
}
