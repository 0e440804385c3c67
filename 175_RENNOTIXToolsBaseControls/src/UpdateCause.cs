/*
 * Internal tag telling whether an update came from the user or from the data.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    enum UpdateCause
    {
        User,
        Data
    }
}
