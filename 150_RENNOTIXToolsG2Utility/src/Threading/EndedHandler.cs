/*
 * Declares a callback with no parameters and no result for when something has ended.
 */
namespace RENNOTIX.Tools.G2Utility.Threading
{
	public delegate void EndedHandler();
}
