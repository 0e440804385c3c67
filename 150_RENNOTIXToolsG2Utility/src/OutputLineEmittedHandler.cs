/*
 * Signature for receiving one emitted line of output text.
 */
namespace RENNOTIX.Tools.G2Utility
{
	public delegate void OutputLineEmittedHandler( string line );
}
