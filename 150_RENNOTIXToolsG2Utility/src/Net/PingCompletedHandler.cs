/*
 * Signature for a ping result, keyed by the caller's key, with any error.
 */
using System.Net.NetworkInformation;

namespace RENNOTIX.Tools.G2Utility.Net
{
	public delegate void PingCompletedHandler<K>( K key, PingReply reply, System.Exception error );
}
