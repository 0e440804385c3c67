/*
 * Delegate for a callback that receives a connection and the pin passed as oldEndPoint.
 */
namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ConnectionEndPointModifiedDelegate(IPinConnection connection, IPin oldEndPoint);
}
