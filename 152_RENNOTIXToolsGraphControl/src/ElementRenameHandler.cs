/*
 * Delegate for a callback that receives an element and a name string.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ElementRenameHandler(IElement element, string name);
}
