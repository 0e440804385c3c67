/*
 * Declares the sender-and-arguments handler signature for property spec events.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.G2Utility
{
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
