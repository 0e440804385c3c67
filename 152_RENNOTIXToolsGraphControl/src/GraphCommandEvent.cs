/*
 * Delegate for a callback that carries a single command string and returns nothing.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void GraphCommandEvent(string command);
}
