/*
 * Callback that maps an image key string to an integer image index.
 */
namespace RENNOTIX.ToolsBase.Controls
{
    public delegate int GetImageIndexHandler(string imageKey);
}
