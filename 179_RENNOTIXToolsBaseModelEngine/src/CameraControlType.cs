/*
 * Enumerates two camera control types, G2 and Legacy.
 */
namespace RENNOTIX.ToolsBase.Model.Engine
{
    public enum CameraControlType
    {
        G2,
        Legacy
    }
}
