/*
 * Declares a callback with no parameters and no result for when something is starting.
 */
namespace RENNOTIX.Tools.G2Utility.Threading
{
	public delegate void StartingHandler();
}
