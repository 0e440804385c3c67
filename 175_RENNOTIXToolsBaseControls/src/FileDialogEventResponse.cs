/*
 * Answers a file dialog event handler can give; Default is zero, so an unset value means Default.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum FileDialogEventResponse
    {
        Default,
        Accept,
        Refuse,
    }
}
