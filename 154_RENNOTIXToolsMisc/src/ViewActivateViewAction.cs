/*
 * Menu action that brings a docked tool window to the front, registered under the path
 * "View\<name> View".
 */
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using Xceed.DockingWindows;

namespace RENNOTIX.Tools.Misc {
    public class ViewActivateViewAction : Action {
        private readonly string viewName;
        private readonly ToolWindow toolWindow;

        /// <summary>
        /// The action name is prefixed with "View\" and, for "Output", becomes "View\Output View".
        /// </summary>
        public ViewActivateViewAction(string viewName, ToolWindow toolWindow, Keys shortcutKey) : base(@"View\" + GetActionName(viewName)) {
            this.viewName = viewName;
            this.toolWindow = toolWindow;
            Shortcut = shortcutKey;
            Description = @"Shows the " + viewName + @" view";
        }

        /// <summary>
        /// Builds the same action with no shortcut key.
        /// </summary>
        public ViewActivateViewAction(string viewName, ToolWindow toolWindow) : this(viewName, toolWindow, Keys.None) { }

        protected override void Execute() {
            toolWindow.Activate();
        }

        private static string GetActionName(string viewName)
        {
            return viewName + @" View";
        }
    }
}
