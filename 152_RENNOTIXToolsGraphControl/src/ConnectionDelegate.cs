/*
 * Delegate for a callback that receives one pin connection and returns nothing.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ConnectionDelegate(IPinConnection connection);
}
