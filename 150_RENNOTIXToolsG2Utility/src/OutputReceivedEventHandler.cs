/*
 * Signature for receiving one output line along with the process it came from.
 */
namespace RENNOTIX.Tools.G2Utility
{
	public delegate void OutputReceivedEventHandler( ProcessStartData process, string line );
}
