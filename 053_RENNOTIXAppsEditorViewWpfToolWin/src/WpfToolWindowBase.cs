/*
 * Abstract docking tool window that makes subclasses load and save user settings under a given
 * prefix.
 */
using RENNOTIX.Editor.Services;
using Xceed.DockingWindows;

namespace RENNOTIX.Apps.Editor.View.WpfToolWindow
{
    public abstract class WpfToolWindowBase : ToolWindow, IUserCustomizable
    {
        public abstract void LoadSettings( string prefix, IUserSettings settings );

        public abstract void SaveSettings( string prefix, IUserSettings settings );
    }
}
