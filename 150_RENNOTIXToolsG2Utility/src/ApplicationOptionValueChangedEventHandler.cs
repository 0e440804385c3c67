/*
 * Declares the sender-and-arguments handler signature for option value change notices.
 */
using RENNOTIX.Tools.G2Utility.Net;

namespace RENNOTIX.Tools.G2Utility
{
	public delegate void ApplicationOptionValueChangedEventHandler( object sender, ApplicationOptionValueChangedEventArgs e );
}
