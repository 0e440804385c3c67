/*
 * Delegate for a callback that receives an element, a pin, a connection and an error icon
 * together.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void GraphObjectDelegate(IElement element, IPin pin, IPinConnection connection, IErrorIcon erroricon);
}
