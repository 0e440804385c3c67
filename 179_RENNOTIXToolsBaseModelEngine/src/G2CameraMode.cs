/*
 * Lists the two G2 camera modes, Fly and Chopper.
 */
namespace RENNOTIX.ToolsBase.Model.Engine
{
    public enum G2CameraMode
    {
        Fly,
        Chopper
    }
}
