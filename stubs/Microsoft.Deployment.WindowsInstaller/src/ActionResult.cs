// Stands in for WiX DTF's ActionResult (Microsoft.Deployment.WindowsInstaller is not served):
// what a custom action tells the installer.
namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure
    }
}
