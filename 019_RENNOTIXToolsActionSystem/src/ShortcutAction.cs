using System;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ActionSystem
{
    /// <summary>
    /// An extra keyboard binding that forwards to another action instead of doing work itself.
    /// </summary>
    public class ShortcutAction : Action
    {
        public ShortcutAction(string qualifiedName, Keys shortcut, Action target)
            : base(qualifiedName)
        {
            Shortcut = shortcut;
            this.target = target;

            // We don't need to get our details logged in the undoredostack
            // That's our targetactions' job...
            isUserOperationStackAction = false;
        }
        public ShortcutAction(string qualifiedName, Keys shortcut, string targetActionQualifiedName)
            : this(qualifiedName, shortcut, Singleton<ActionManager>.Instance.GetAction(targetActionQualifiedName)) { }

        public ShortcutAction(string qualifiedName, Keys shortcut, Action target, ActionGroup group)
            : base(qualifiedName, "", group)
        {
            Shortcut = shortcut;
            this.target = target;

            // We don't need to get our details logged in the undoredostack
            // That's our targetactions' job...
            isUserOperationStackAction = false;
        }
        public ShortcutAction(string qualifiedName, Keys shortcut, string targetActionQualifiedName, ActionGroup group)
            : this(qualifiedName, shortcut, Singleton<ActionManager>.Instance.GetAction(targetActionQualifiedName), group) { }

        protected override void Execute()
        {
            // Click rather than ExecuteOnly, so the target goes through its own normal click path.
            target.Click();
        }

        private readonly Action target;
    }
}
