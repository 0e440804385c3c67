namespace RENNOTIX.Apps.Editor.Model.Errors
{
    /// <summary>
    /// Defines an event handler that receives non-modal notification events.
    /// </summary>
    /// <param name="errorMessage">The error message that was sent.</param>
    public delegate void NonModalNotificationReceivedHandler(RENNOTIX.Base.Model.Errors.ErrorMessage errorMessage);
}
