/*
 * Callback signature with no parameters, so handlers get no detail.
 */
namespace RENNOTIX.Tools.TraceViewer
{
	public delegate void TraceSinkDisconnectedDelegate();
}
