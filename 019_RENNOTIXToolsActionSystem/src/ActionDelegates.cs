/*
 * Delegate types for action change notifications and plain action events.
 */
namespace RENNOTIX.Tools.ActionSystem
{
    public delegate void ActionChangedEventHandler(Action sender, bool stateChanged);
    public delegate void ActionEventHandler(Action sender);
}
