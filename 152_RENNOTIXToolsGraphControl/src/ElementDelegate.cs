/*
 * Delegate for a callback that receives a single graph element and returns nothing.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ElementDelegate(IElement element);
}
