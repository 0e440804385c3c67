/*
 * Two placement choices; Bottom is zero, so an unset value means Bottom.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public enum FileDialogPlaceLocation
    {
        Bottom,
        Top
    }
}
