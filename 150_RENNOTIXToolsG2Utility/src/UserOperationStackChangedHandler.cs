/*
 * Declares push and pop actions and a callback that names the affected operation.
 */
namespace RENNOTIX.Tools.G2Utility
{
	// delegate for UserOperation Modification
	public enum UserOperationStackAction
	{
		Pushed,
		Popped
	}
	public delegate void UserOperationStackChangedHandler( UserOperationStackAction action, UserOperationDescription operation );
}
