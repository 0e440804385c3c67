/*
 * Defines the base for named commands that menus and toolbars bind to: a subclass supplies
 * Execute, and callers run it through Click or ExecuteOnly. Both entry points first call
 * IsExecutionAllowed, which refuses while user operations are running unless the action opts out.
 * ExecuteInternal then wraps Execute in the inExecute scope and a user operation, so that Execute
 * may set Failed. Checkable actions keep isChecked in step with an optional Condition and an
 * optional radio ActionGroup, and Click rolls the checked state back when Execute reports failure.
 * Setters raise Changed, whose flag separates state changes from plain appearance changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.ActionSystem
{
    /// <summary>
    /// Subclasses must implement Execute. An instance with a non-empty qualified name registers
    /// itself with the ActionManager singleton during construction.
    /// </summary>
    public abstract class Action
    {
        /// <summary>
        /// Passes no display name and no groups, so the display name becomes the last dot-separated
        /// segment of qualifiedName.
        /// </summary>
        public Action(string qualifiedName)
            : this(qualifiedName, null, (IEnumerable<ActionGroup>) null)
        {
        }

        public Action(string qualifiedName, string displayName)
            : this(qualifiedName, displayName, (IEnumerable<ActionGroup>) null)
        {
        }

        /// <summary>
        /// Hands parentGroup to the groups constructor through SingleValue, or passes a null group
        /// list when there is no parent.
        /// </summary>
        public Action(string qualifiedName,
                      string displayName,
                      ActionGroup parentGroup)
            : 
            this(qualifiedName, displayName,
                 parentGroup != null ? 
                     parentGroup.SingleValue<ActionGroup>() : null)
        {
        }

        /// <summary>
        /// Defaults to true, so ExecuteInternal runs Execute inside a user operation unless a
        /// subclass or caller turns this off.
        /// </summary>
        protected bool isUserOperationStackAction = true;
        /// <summary>
        /// Open only while ExecuteInternal runs Execute on the user-operation path; the Failed
        /// setter refuses assignments outside it.
        /// </summary>
        private readonly ScopeFlag inExecute = new ScopeFlag();
        private const string ACTION_SYSTEM_TRACESINK_CHANNEL = "Action System";

        private ActionChangedEventHandler ev_Changed;
        private ActionEventHandler ev_Executed;
        private bool isUserOperationStackIgnored;
        private bool failed;
        private readonly string qualifiedName;
        private string displayName;
        private bool usingEllipses;
        private string toolbarText = "";
        private string description = "";
        /// <summary>
        /// Never null: the Shortcuts setter replaces null or empty input with an empty array, which
        /// the Shortcut getter reports as Keys.None.
        /// </summary>
        private Keys[] shortcuts = new Keys[] { };
        private bool isCheckable, isChecked;
        private Image image;
        private bool enabled = true;

        private ActionGroup radioGroup;
        private Condition checkedCondition;
        /// <summary>
        /// True while SetChecked pushes a new value into the checked condition, so
        /// checkedCondition_Changed ignores the echo instead of re-entering SetChecked.
        /// </summary>
        private bool changingChecked;
        private bool hideWhenDisabled;

        /// <summary>
        /// Null names become empty and both names are trimmed. An empty display name falls back to
        /// the qualified name's last segment, e.g. " Edit.Paste " gives the display name Paste.
        /// </summary>
        public Action(string qualifiedName,
                      string displayName,
                      IEnumerable<ActionGroup> groups)
        {
            this.qualifiedName = qualifiedName == null
                                     ? ""
                                     : qualifiedName.Trim();
            this.displayName = displayName == null ? "" : displayName.Trim();
            if (String.IsNullOrEmpty(this.displayName))
            {
                this.displayName =
                    GetDisplayNameFromQualifiedName(this.qualifiedName);
            }
            // An empty qualified name skips registration with the ActionManager singleton; group
            // membership below is still applied.
            if (!String.IsNullOrEmpty(this.qualifiedName))
            {
                Singleton<ActionManager>.Instance.RegisterAction(this);
            }
            if (groups != null)
            {  
                foreach(var group in groups)
                {
                    group.AddAction(this, true);
                }
            }
        }

        /// <summary>
        /// Resolves a semicolon-separated list of group names through the ActionManager, e.g.
        /// "File; Recent;" joins the groups named File and Recent and skips the empty entry.
        /// </summary>
        public Action(string qualifiedName,
                      string displayName,
                      string groupNames)
            : this(qualifiedName, displayName,
                   GroupNamesToGroups(groupNames))
        {
        }

        public virtual bool IsActionGroup
        {
            get { return false; }
        }

        public string QualifiedName
        {
            get { return qualifiedName; }
        }

        /// <summary>
        /// Each assignment raises Changed with stateChanged false, even when the value is
        /// unchanged.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                OnChanged();
            }
        }

        public string ToolbarText
        {
            get { return toolbarText; }
            set
            {
                toolbarText = value;
                OnChanged();
            }
        }

        public void AddToGroups(IEnumerable<ActionGroup> groups)
        {
            foreach (ActionGroup group in groups)
            {
                group.AddAction(this, true);
            }
        }

        public void AddToGroups(string groupNames)
        {
            AddToGroups(GroupNamesToGroups(groupNames));
        }

        /// <summary>
        /// Unlike the text setters, raises Changed only on a real change, and reports it as a state
        /// change.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnStateChanged();
                }
            }
        }

        /// <summary>
        /// Raises Changed only when the reference differs; SetChecked assigns through here when
        /// swapping between checked and unchecked images.
        /// </summary>
        public Image Image
        {
            get { return image; }
            set
            {
                if (image == value) { return; }
                image = value;
                OnChanged();
            }
        }

        /// <summary>
        /// When left null, SetChecked falls back to whatever Image holds at that moment.
        /// </summary>
        public Image CheckedImage { get; set; }
        public Image UncheckedImage { get; set; }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                OnChanged();
            }
        }

        public Keys Shortcut
        {
            // Reads the first of possibly several shortcuts; setting it replaces the whole list
            // with a single key.
            get { return !shortcuts.Any() ? Keys.None : shortcuts.First(); }
            set { Shortcuts = new [] { value }; }
        }

        public IEnumerable<Keys> Shortcuts
        {
            get { return shortcuts; }
            set
            {
                shortcuts = value == null || !value.Any() ? new Keys[] {} : value.ToArray();
                OnChanged();
            }
        }

        /// <summary>
        /// Turning checkability on for an action that is already checked inside a radio group makes
        /// the group adopt it as the checked member.
        /// </summary>
        public bool IsCheckable
        {
            set
            {
                isCheckable = value;
                if (isCheckable && radioGroup != null && isChecked)
                {
                    radioGroup.SetCheckedAction(this);
                }
            }
            get { return isCheckable; }
        }

        public bool HideWhenDisabled
        {
            get { return hideWhenDisabled; }
            set
            {
                if (value != hideWhenDisabled)
                {
                    hideWhenDisabled = value;
                    OnStateChanged();
                }
            }
        }
        /// <summary>
        /// Reads false for non-checkable actions, whatever isChecked holds. Setting is ignored on
        /// non-checkable actions and when the value is unchanged. In a radio group a checked member
        /// cannot be unchecked directly; checking a member hands it to SetCheckedAction.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (!isCheckable) { return false; }
                return isChecked;
            }
            set
            {
                if (isCheckable && value != isChecked)
                {
                    if (radioGroup != null && isChecked)
                    {
                        // Can only check unchecked items in a radio group.
                        return;
                    }
                    SetChecked(value);
                    if (radioGroup != null && isChecked)
                    {
                        radioGroup.SetCheckedAction(this);
                    }
                }
            }
        }

        /// <summary>
        /// Meant to be assigned once, as the assert checks it was null. The setter subscribes to
        /// the condition's Changed event and copies its current value through SetChecked, which
        /// relies on Condition converting to bool.
        /// </summary>
        public Condition CheckedCondition
        {
            get { return checkedCondition; }
            set
            {
                G2Debug.Assert(checkedCondition == null);
                checkedCondition = value;
                checkedCondition.Changed += checkedCondition_Changed;
                SetChecked(checkedCondition);
            }
        }

        public virtual bool UsingEllipses
        {
            get { return usingEllipses; }
            set
            {
                usingEllipses = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Subclasses do the work here. They may set Failed, which makes Click roll back a
        /// checkable action's checked state and makes ExecuteOnly return false.
        /// </summary>
        protected abstract void Execute();

        public bool IsUserOperationStackIgnored
        {
            get { return isUserOperationStackIgnored; }
            set
            {
                isUserOperationStackIgnored = value;
                TraceSink.TraceInfo(ACTION_SYSTEM_TRACESINK_CHANNEL, 
                    "Action '{0}' is configured to execute regardless of ongoing user operations.", displayName);
            }
        }

        public bool IsUserOperationStackAction
        {
            get { return isUserOperationStackAction; }
            set
            {
                isUserOperationStackAction = value;
            }
        }

        /// <summary>
        /// When the user operation stack is ignored or no user operations are running, the result
        /// is just Enabled. Otherwise the action is refused regardless of Enabled, and the running
        /// user operations are traced, one per line, as the reason.
        /// </summary>
        private bool IsExecutionAllowed()
        {
            if (IsUserOperationStackIgnored ||
                !CurrentOperations.HasUserOperations)
            {
                return Enabled;
            }
            var userOps = CurrentOperations.StartedByUser();
            G2Debug.Assert(!userOps.IsNullOrEmpty());
            var reason = new StringBuilder();
            foreach (Operation op in userOps)
            {
                reason.AppendLine(op.ToString());
            }
            TraceSink.TraceWarning(ACTION_SYSTEM_TRACESINK_CHANNEL,
                "Ignoring action '{0}' due to ongoing user operations: {1}", DisplayName, reason);
            return false;
        }

        /// <summary>
        /// Runs Execute without touching checked state, so groups and checkable actions are
        /// refused. The result is false when refused or when Execute set Failed.
        /// </summary>
        public bool ExecuteOnly()
        {
            G2Debug.Assert(!IsActionGroup && !IsCheckable);
            if (!IsExecutionAllowed() ||
                IsActionGroup || IsCheckable)
            {
                return false;
            }
            ExecuteInternal();
            // Returns the inverse of the failed flag, so true means Execute succeeded.
            return !failed;
        }

        /// <summary>
        /// A checkable action's checked state is flipped before Execute, so Execute already sees
        /// the new value.
        /// </summary>
        public void Click()
        {
            if (!IsExecutionAllowed() ||
                IsActionGroup)
            {
                return;
            }
            Action previouslyCheckedActionInRadioGroup = null;
            if (isCheckable)
            {
                if (radioGroup != null)
                {
                    if (isChecked)
                    {
                        return;
                    }
                    // Single requires exactly one checked member in the group; that member is
                    // remembered so a failed Execute can restore it.
                    previouslyCheckedActionInRadioGroup = radioGroup.Actions.Single(a => a.Checked);
                }
                Checked = !Checked;
            }
            ExecuteInternal();
            // On failure the checked change is undone: in a radio group the remembered member is
            // re-checked through its Checked setter, while a lone checkbox flips back.
            if (isCheckable && failed)
            {
                if (radioGroup != null)
                {
                    previouslyCheckedActionInRadioGroup.Checked = true;
                }
                else
                {
                    Checked = !Checked;
                }
            }
        }

        #region Event handling

        /// <summary>
        /// Lock-free add: reads the current delegate, builds the combined one and publishes it with
        /// CompareExchange. It retries if another thread replaced the field in between, so no
        /// subscription is lost.
        /// </summary>
        public event ActionChangedEventHandler Changed
        {
            add
            {
                ActionChangedEventHandler cur;
                do
                {
                    cur = ev_Changed;
                    ActionChangedEventHandler combined =
                        (ActionChangedEventHandler)Delegate.Combine(cur, value);
                    if (Interlocked.CompareExchange(ref ev_Changed, combined, cur) == cur) { return; }
                }
                while (true);
            }
            // Same compare-and-swap retry as add, using Delegate.Remove.
            remove
            {
                ActionChangedEventHandler cur;
                do
                {
                    cur = ev_Changed;
                    ActionChangedEventHandler removed =
                        (ActionChangedEventHandler)Delegate.Remove(cur, value);
                    if (Interlocked.CompareExchange(ref ev_Changed, removed, cur) == cur) { return; }
                }
                while (true);
            }
        }

        /// <summary>
        /// Enabled, HideWhenDisabled and SetChecked call this and pass true; plain property changes
        /// go through OnChanged and pass false.
        /// </summary>
        protected void OnStateChanged()
        {
            RaiseChanged(true);
        }

        protected void OnChanged()
        {
            RaiseChanged(false);
        }

        #endregion

        /// <summary>
        /// Uses the same compare-and-swap subscription scheme as Changed. Handlers run after every
        /// Execute, whether or not it set Failed.
        /// </summary>
        public event ActionEventHandler Executed
        {
            add
            {
                ActionEventHandler cur;
                do
                {
                    cur = ev_Executed;
                    ActionEventHandler combined =
                        (ActionEventHandler)Delegate.Combine(cur, value);
                    if (Interlocked.CompareExchange(ref ev_Executed, combined, cur) == cur) { return; }
                }
                while (true);
            }
            remove
            {
                ActionEventHandler cur;
                do
                {
                    cur = ev_Executed;
                    ActionEventHandler removed =
                        (ActionEventHandler)Delegate.Remove(cur, value);
                    if (Interlocked.CompareExchange(ref ev_Executed, removed, cur) == cur) { return; }
                }
                while (true);
            }
        }

        /// <summary>
        /// DoExecute resets this to false before each Execute, so the getter reports only the most
        /// recent run.
        /// </summary>
        public bool Failed
        {
            set
            {
                if (!inExecute)
                {
                    G2Debug.Fail("Failed must only be set inside the Execute() function.");
                    return;
                }
                failed = value;
            }
            get { return failed; }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Example: a checked action of type CopyAction named Edit.Copy prints CopyAction {
        /// Edit.Copy, Copy, checked }; the doubled braces in the format are literal braces.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {{ {1}, {2}{3} }}", GetType().Name,
                                 qualifiedName,
                                 displayName,
                                 Checked ? ", checked" : "");
        }

        /// <summary>
        /// Searches the strip's items, including all nested drop-down items, for the item whose Tag
        /// is an ActionItemBinder bound to the given action.
        /// </summary>
        public static ToolStripItem FindToolStripItem(ToolStrip toolStrip, Action action)
        {
            return FindToolStripItem(toolStrip.Items, action);
        }

        /// <summary>
        /// With PutGroupsFirst, any ActionGroup sorts before any plain action. Otherwise, and
        /// between two items of the same kind, the order is by DisplayName using the default string
        /// comparer.
        /// </summary>
        class DisplayNameComparer : IComparer<Action>
        {
            public bool PutGroupsFirst { get; set; }
            public int Compare(Action a, Action b)
            {
                if (PutGroupsFirst)
                {
                    if (a is ActionGroup && !(b is ActionGroup))
                    {
                        return -1;
                    }
                    if (!(a is ActionGroup) && b is ActionGroup)
                    {
                        return 1;
                    }
                }
                return Comparer<string>.Default.Compare(a.DisplayName, b.DisplayName);
            }
        }

        public static IComparer<Action> GetDisplayNameComparer(bool sortGroupsAboveActions)
        {
            return new DisplayNameComparer { PutGroupsFirst = sortGroupsAboveActions };
        }

        /// <summary>
        /// Depth-first search: an item's own binder is checked before its drop-down children, and
        /// the first match wins. Returns null when nothing matches.
        /// </summary>
        private static ToolStripItem FindToolStripItem(ToolStripItemCollection items, Action action)
        {
            foreach (ToolStripItem item in items)
            {
                var binder = item.Tag as ActionItemBinder;
                if (binder != null && binder.Action == action)
                {
                    return item;
                }
                var dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                {
                    ToolStripItem subItem = FindToolStripItem(dropDown.DropDownItems, action);
                    if (subItem != null)
                    {
                        return subItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Actions that opt out of the user-operation stack run Execute directly, without the
        /// inExecute scope or a user operation. Otherwise both scopes are opened, with the
        /// operation named after the display name, and both close when Execute returns or throws.
        /// </summary>
        private void ExecuteInternal()
        {
            if (!isUserOperationStackAction)
            {
                DoExecute();
                return;
            }
            using (inExecute.Set())
            {
                using (Operation.StartUserOperation(displayName))
                {
                    DoExecute();
                }
            }
        }

        private void DoExecute()
        {
            // Cleared first so that a failure from a previous run does not carry into this one.
            failed = false;
            Execute();
            if (ev_Executed != null)
            {
                ev_Executed(this);
            }
        }

        /// <summary>
        /// Sets the state unconditionally, bypassing the checkable and radio-group checks in the
        /// Checked setter.
        /// </summary>
        internal void SetChecked(bool value)
        {
            changingChecked = true;
            isChecked = value;
            // Only a SimpleCondition is written back; other condition types drive the state
            // through their own Changed event.
            var sc = checkedCondition as SimpleCondition;
            if (sc != null)
            {
                sc.Value = isChecked;
            }
            // A missing checked or unchecked image falls back to the current Image, leaving the
            // image unchanged for that state.
            Image imageChecked = CheckedImage ?? Image;
            Image imageUnchecked = UncheckedImage ?? Image;
            Image = isChecked ? imageChecked : imageUnchecked;
            OnStateChanged();
            changingChecked = false;
        }

        internal void SetRadioGroup(ActionGroup group)
        {
            radioGroup = group;
        }

        /// <summary>
        /// Keeps the action in step when the condition changes from outside; changes caused by
        /// SetChecked itself are ignored through changingChecked.
        /// </summary>
        private void checkedCondition_Changed(Condition sender)
        {
            if (!changingChecked)
            {
                SetChecked(checkedCondition.Value);
            }
        }

        private void RaiseChanged(bool stateChanged)
        {
            if (ev_Changed != null)
            {
                ev_Changed(this, stateChanged);
            }
        }

        /// <summary>
        /// Lazy iterator: groups are looked up only when the sequence is enumerated, which happens
        /// in the constructor or in AddToGroups.
        /// </summary>
        private static IEnumerable<ActionGroup> GroupNamesToGroups(string groupNames)
        {
            var names = string.IsNullOrEmpty(groupNames)
                            ? new string[] { }
                            : groupNames.Split(';');
            foreach (var name in names)
            {
                var n = name.Trim();
                if (string.IsNullOrEmpty(n))
                {
                    continue;
                }
                yield return Singleton<ActionManager>.Instance.GetGroup(n);
            }
        }

        /// <summary>
        /// Returns the text after the last dot, or the whole name when it has no dot: File.Open
        /// gives Open, Open stays Open, and a trailing dot gives an empty string.
        /// </summary>
        private static string GetDisplayNameFromQualifiedName(string qualifiedName)
        {
            int lastDot = qualifiedName.LastIndexOf('.');
            return lastDot < 0
                   ? qualifiedName
                   : qualifiedName.Substring(lastDot + 1);
        }
    }
}
