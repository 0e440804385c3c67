/*
 * Names the two logical combinations, AND and OR, as selectable values.
 */
namespace RENNOTIX.Tools.WPF.UIUtility
{
    public enum LogicalOperation
    {
        AND,
        OR
    }
}
