// Stands in for WiX DTF's CustomActionAttribute (Microsoft.Deployment.WindowsInstaller is not
// served): marks a static method as an entry point the installer may call.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
