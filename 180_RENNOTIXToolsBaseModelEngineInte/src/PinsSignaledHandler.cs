/*
 * Callback that receives several pin-signaled events in a single call.
 */
using System.Collections.Generic;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	public delegate void PinsSignaledHandler(IEnumerable<PinSignaledEventArgs> pinSignaledEvents);
}
