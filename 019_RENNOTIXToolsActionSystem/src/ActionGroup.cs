using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.ActionSystem
{
    /// <summary>
    /// A toolbar button, menu item or other Action.
    /// </summary>
    public class ActionGroup : Action
    {
        /// <summary>
        /// Triggered when the contents of this group change.
        /// </summary>
        private event ActionChangedEventHandler GroupChanged;
        
        /// <summary>
        /// Set of all controls that need to be repopulated when the <see cref="ActionManager"/> is done updating.
        /// </summary>
        private readonly Set<Tuple<ToolStrip, Action<ToolStrip>>> pendingToolStrips
            = new Set<Tuple<ToolStrip, Action<ToolStrip>>>();

        /// <summary>
        /// The actions in this group.
        /// </summary>
        private readonly List<Action> actions = new List<Action>();

        /// <summary>
        /// This group's tool strips.
        /// </summary>
        private readonly List<ToolStrip> toolStrips = new List<ToolStrip>();

        /// <summary>
        /// The last group of drop down items created by this action group.
        /// </summary>
        private readonly List<ToolStripDropDownItem> curSubMenuItems = new List<ToolStripDropDownItem>();

        /// <summary>
        /// Indicates whether or not this group is a sub menu inside another group.
        /// </summary>
        private bool isSubMenu;

        /// <summary>
        /// Indicates whether or not this group is separated from its siblings by separators.
        /// </summary>
        private bool isSeparated;

        /// <summary>
        /// Indicates whether or not this group contains items that are to be exclusive from one another,
        /// as if they were radio buttons, where only one option can be selected.
        /// </summary>
        private bool isRadioGroup;

        /// <summary>
        /// Indicates whether or not this group is sorted alphabetically.
        /// </summary>
        private bool isSorted;

        /// <summary>
        /// Indicates whether or not this group allows local changes to itself to be applied by rebuilding
        /// only its direct parent tool strips. Other groups will not rebuild their tool strips.
        /// </summary>
        private bool allowLocalChanges;

        /// <summary>
        /// Only applicable if <see cref="IsSorted"/> is true. Indicates whether or not this
        /// group contains a mixture of sub groups and actions. If this is false, the sub groups
        /// and actions will be intermingled properly alphabetically.
        /// </summary>
        private bool sortGroupsAboveActions;

        /// <summary>
        /// Creates an <see cref="ActionGroup"/> with a fully qualified name.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of the action group.</param>
        public ActionGroup(string qualifiedName) : base(qualifiedName) { }

        /// <summary>
        /// Creates an <see cref="ActionGroup"/> with a fully qualified name
        /// and a display name.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of the action to create.</param>
        /// <param name="displayName">Display text of the action.</param>
        public ActionGroup(string qualifiedName, string displayName) : base(qualifiedName, displayName) { }

        /// <summary>
        /// Creates an <see cref="ActionGroup"/> with a fully qualified name
        /// and optional group names.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of the action to create.</param>
        /// <param name="displayName">Display text of the action.</param>
        /// <param name="groupNames">Names of the groups that this action should be added to.
        /// Separate group names with semi-colons.</param>
        public ActionGroup(string qualifiedName, string displayName, string groupNames)
            : base(qualifiedName, displayName, groupNames) { }

        /// <summary>
        /// Creates an <see cref="ActionGroup"/> with a fully qualified name
        /// and parent groups.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of the action to create.</param>
        /// <param name="displayName">Display text of the action.</param>
        /// <param name="parentGroup">Parent of this action.</param>
        public ActionGroup(string qualifiedName, string displayName, ActionGroup parentGroup)
            : base(qualifiedName, displayName, parentGroup) { }

        /// <summary>
        /// Creates an <see cref="ActionGroup"/> with a fully qualified name
        /// and parent groups.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of the action to create.</param>
        /// <param name="displayName">Display text of the action.</param>
        /// <param name="groups">Parent groups of this action.</param>
        public ActionGroup(string qualifiedName, string displayName, IEnumerable<ActionGroup> groups)
            : base(qualifiedName, displayName, groups) { }

        /// <summary>
        /// Creates an <see cref="ActionGroup"/> containing a collection of existing actions.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of the action group.</param>
        /// <param name="actionsToAdd">Existing actions to add to the group.</param>
        public ActionGroup(string qualifiedName, IEnumerable<Action> actionsToAdd) : base(qualifiedName)
        {
            // Each action goes through AddAction so radio-group and child-group hooks are set up.
            // A new group has no registered tool strips yet, so the rebuild per item does little.
            foreach (Action action in actionsToAdd)
                AddAction(action, true);
        }

        /// <summary>
        /// Clones an action group, producing a new action group that contains the same actions.
        /// </summary>
        /// <param name="source">The group to clone.</param>
        /// <param name="qualifiedName">Fully qualified name for the new group.</param>
        /// <returns>A new action group that has the same actions as the source group.</returns>
        public static ActionGroup Clone(ActionGroup source, string qualifiedName)
        {
            // The clone holds the same Action instances as the source, not copies. A change to an
            // action shows in both groups.
            return new ActionGroup(qualifiedName, source.actions);
        }

        /// <summary>
        /// Clones an action group, producing a new action group that contains the same actions.
        /// </summary>
        /// <param name="sourceGroupName">The fully qualified name of the group to clone.</param>
        /// <param name="qualifiedName">Fully qualified name for the new group.</param>
        /// <returns>A new action group that has the same actions as the source group.</returns>
        public static ActionGroup Clone(string sourceGroupName, string qualifiedName)
        {
            // GetAction is expected to return an existing group. The cast-free use of
            // sourceGroup.actions relies on the manager returning an ActionGroup here.
            ActionGroup sourceGroup = Singleton<ActionManager>.Instance.GetGroup(sourceGroupName);
            return new ActionGroup(qualifiedName, sourceGroup.actions);
        }

        /// <summary>
        /// Adds a collection of actions to the group.
        /// </summary>
        /// <param name="newActions">List of actions to add to the group.</param>
        public void AddActionRange(IEnumerable<Action> newActions)
        {
            // Items are added and connected one by one, but the GUI is rebuilt only once, after
            // the loop. This keeps a range insert to a single repopulation.
            foreach (Action action in newActions)
            {
                actions.Add(action);
                ConnectAction(action);
            }

            OnContentChanged();
        }

        /// <summary>
        /// Indicates whether or not this action is a group.
        /// </summary>
        public override bool IsActionGroup { get { return true; } }

        /// <summary>
        /// Adds a new action based on its fully qualified name. It must already exist in the <see cref="ActionManager"/>.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of an existing action.</param>
        public void AddAction(string qualifiedName)
        {
            AddAction(Singleton<ActionManager>.Instance.GetAction(qualifiedName), true);
        }

        /// <summary>
        /// Adds a new action based on its fully qualified name. It must already exist in the <see cref="ActionManager"/>.
        /// Matching is performed case-insensitive.
        /// If an action with the specified name does not exist, no action is added.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of an optional, existing action.</param>
        public void AddActionIfExists(string qualifiedName)
        {
            var action = Singleton<ActionManager>.Instance.FindAction(qualifiedName);
            if (action != null)
                AddAction(action, true);
        }

        /// <summary>
        /// Adds an action to this group.
        /// </summary>
        /// <param name="action">Action to add.</param>
        /// <param name="rebuildGui">Needs to be true unless multiple additions will occur shortly after.
        /// It's significantly faster that way.</param>
        public void AddAction(Action action, bool rebuildGui = true)
        {
            actions.Add(action);
            ConnectAction(action);
        
            if (!rebuildGui)
                return;

            // A local rebuild is possible only if this group produced submenu items during the
            // last population. curSubMenuItems is emptied by OnContentChanged and refilled only
            // while a parent populates its submenus. Without those items the whole chain must be
            // notified instead.
            if (AllowLocalChanges && curSubMenuItems.Count > 0)
                LocalUpdateToolStrip();
            else
                OnContentChanged();
        }

        /// <summary>
        /// Removes an action from this group.
        /// </summary>
        /// <param name="action">Action to remove.</param>
        /// <param name="rebuildGui">Needs to be true unless multiple removals will occur shortly after.
        /// It's significantly faster that way.</param>
        public void RemoveAction(Action action, bool rebuildGui = true)
        {
            int i = actions.IndexOf(action);

            // Removing an action that is not in the group does nothing and triggers no rebuild.
            if (i == -1)
                return;

            actions.RemoveAt(i);
            DisconnectAction(action);
        
            if (!rebuildGui)
                return;

            if (AllowLocalChanges && curSubMenuItems.Count > 0)
                LocalUpdateToolStrip();
            else
                OnContentChanged();
        }

        /// <summary>
        /// Gives a preexisting action a new lease on life. An action that already exists within
        /// this group will be moved to being the last action in the list. This can be used to
        /// change the visual order of a child.
        /// </summary>
        /// <param name="action">An existing action within this group.</param>
        /// <param name="rebuildGui">Needs to be true unless multiple removals/insertions will occur shortly after.
        /// It's significantly faster that way.</param>
        public void ReinsertAction(Action action, bool rebuildGui = true)
        {
            int i = actions.IndexOf(action);
            // Membership does not change, so the action is not disconnected and reconnected. Only
            // its position moves to the end.
            G2Debug.Assert(i != -1);
            actions.RemoveAt(i);
            actions.Add(action);
        
            if (!rebuildGui)
                return;

            if (AllowLocalChanges && curSubMenuItems.Count > 0)
                LocalUpdateToolStrip();
            else
                OnContentChanged();
        }

        /// <summary>
        /// Removes all actions held by this group.
        /// </summary>
        public void Clear(bool rebuildGui = true)
        {
            // An empty group returns early and does not trigger a rebuild, even when rebuildGui is
            // true.
            if (actions.Count == 0)
                return;

            foreach (Action action in actions)
                DisconnectAction(action);

            actions.Clear();

            if (!rebuildGui)
                return;

            if (AllowLocalChanges && curSubMenuItems.Count > 0)
                LocalUpdateToolStrip();
            else
                OnContentChanged();
        }

        /// <summary>
        /// Inserts a new action before an existing one.
        /// </summary>
        /// <param name="before">Fully qualified name of an existing action.</param>
        /// <param name="action">Action to insert before the action specified.</param>
        public void InsertAction(string before, Action action)
        {
            InsertAction(Singleton<ActionManager>.Instance.GetAction(before), action);
        }

        /// <summary>
        /// Inserts a new action at the beginning of this group.
        /// </summary>
        /// <param name="action">Action to insert.</param>
        public void InsertAction(Action action)
        {
            InsertAction((Action)null, action);
        }

        /// <summary>
        /// Inserts an existing action at the beginning of this group.
        /// </summary>
        /// <param name="qualifiedName">Fully qualified name of an existing action.</param>
        public void InsertAction(string qualifiedName)
        {
            InsertAction((Action)null, Singleton<ActionManager>.Instance.GetAction(qualifiedName));
        }

        /// <summary>
        /// Inserts an action before an existing one.
        /// </summary>
        /// <param name="before">An existing action.</param>
        /// <param name="action">Action to insert before the action specified. If the parameter is null,
        /// the new action is inserted at the start of the group.</param>
        public void InsertAction(Action before, Action action)
        {
            // A null 'before' means position 0. A 'before' that is not in the list gives -1, which
            // the assert catches.
            int i = (before == null) ? 0 : actions.IndexOf(before);
            G2Debug.Assert(i >= 0);
            actions.Insert(i, action);
            if (action is ActionGroup) ((ActionGroup)action).GroupChanged += ChildGroup_GroupChanged;

            if (isRadioGroup)
            {
                // Mirrors ConnectAction's radio handling. A newly inserted checked item unchecks
                // the others.
                action.SetRadioGroup(this);
                if (action.IsCheckable && action.Checked)
                    SetCheckedAction(action);
            }

            OnContentChanged();
        }

        /// <summary>
        /// Inserts an existing action after another one.
        /// </summary>
        /// <param name="after">Fully qualified name of an existing action.</param>
        /// <param name="action">Action to insert after the action specified.</param>
        public void InsertActionAfter(string after, Action action)
        {
            InsertActionAfter(Singleton<ActionManager>.Instance.GetAction(after), action);
        }

        /// <summary>
        /// Inserts an action after an existing one.
        /// </summary>
        /// <param name="after">Existing action, to insert after.</param>
        /// <param name="action">Action to insert.</param>
        public void InsertActionAfter(Action after, Action action)
        {
            int i = actions.IndexOf(after);
            G2Debug.Assert(i >= 0);
            // The new action lands directly after 'after'. For example, if 'after' is at index 2,
            // the new action goes to index 3 and later items shift down by one.
            actions.Insert(i + 1, action);
            if (action is ActionGroup) ((ActionGroup)action).GroupChanged += ChildGroup_GroupChanged;

            if (isRadioGroup)
            {
                action.SetRadioGroup(this);
                if (action.IsCheckable && action.Checked)
                    SetCheckedAction(action);
            }

            OnContentChanged();
        }

        /// <summary>
        /// A read-only collection of the actions held by this group.
        /// </summary>
        public IEnumerable<Action> Actions
        {
            // Wraps the live list. Callers see later changes, but they cannot modify the group
            // through it.
            get { return new ReadOnlyCollection<Action>(actions); }
        }

        /// <summary>
        /// A read-only collection of the actions held by this group and its sub-groups.
        /// </summary>
        public IEnumerable<Action> ActionsRecursive
        {
            get
            {
                foreach (Action action in actions)
                {
                    // Pre-order traversal: a sub-group is yielded before its own children, and its
                    // children come before the next sibling.
                    yield return action;
                    ActionGroup group = action as ActionGroup;
                    if (group != null)
                        foreach (Action sub in group.ActionsRecursive)
                            yield return sub;
                }
            }
        }

        /// <summary>
        /// Finds an action with a given name that exists directly in this group.
        /// Note that this method only searches the immediate actions of this group,
        /// it does not look recursively. If no action was found, null is returned.
        /// </summary>
        /// <param name="name">Name of the action to find. Strings are matched case sensitively.</param>
        /// <returns>The action with the specified name, if it's found; null otherwise.</returns>
        public Action FindAction(string name)
        {
            // Uses ordinal ==, so the match is case-sensitive, unlike the manager's FindAction
            // used in AddActionIfExists. Only the first match is returned.
            return actions.FirstOrDefault(a => a.QualifiedName == name);
        }

        /// <summary>
        /// Finds a group with a given name that exists directly in this group.
        /// Note that this method only searches the immediate actions of this group,
        /// it does not look recursively. If no group was found, null is returned.
        /// </summary>
        /// <param name="name">Name of the group to find. Strings are matched case sensitively.</param>
        /// <returns>The group with the specified name, if it's found; null otherwise.</returns>
        public ActionGroup FindGroup(string name)
        {
            // If the first action with this name is not a group, the result is null, even if a
            // later entry is a group.
            return actions.FirstOrDefault(a => a.QualifiedName == name) as ActionGroup;
        }

        /// <summary>
        /// Checks whether or not a given action exists within the group, recursively.
        /// </summary>
        /// <param name="action">Action to check for.</param>
        /// <param name="recursive">Flag determining whether or not
        /// to search within nested <see cref="ActionGroup"/>s.</param>
        /// <returns>True if the action exists in the group; false otherwise.</returns>
        public bool Contains(Action action, bool recursive)
        {
            foreach (Action a in actions)
            {
                if (action == a)
                    return true;

                // Recursion is depth-first, so a direct hit on an earlier sibling wins before
                // deeper groups are searched.
                if (recursive && a is ActionGroup && ((ActionGroup)a).Contains(action, true))
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Indicates whether this group is a sub menu inside another.
        /// Setting this property will cause the action group to be
        /// updated.
        /// </summary>
        public bool IsSubMenu
        {
            get { return isSubMenu; }
            [SuppressMessage(
                "Microsoft.Usage",
                "CA1806:DoNotIgnoreMethodResults",
                MessageId = "RENNOTIX.Tools.ActionSystem.ActionToolStripMenuItem.#SetupUI(System.Windows.Forms.ToolStripItem)",
                Justification = "Immediately adds itself to its owner.")]
            set
            {
                isSubMenu = value;
                OnContentChanged();
            }
        }

        /// <summary>
        /// Indicates whether locally-triggered updates to this action group
        /// rebuild only their direct parent tool strips. Other groups will
        /// not rebuild their tool strips.
        /// </summary>
        public bool AllowLocalChanges
        {
            get { return allowLocalChanges; }
            // This setting changes no GUI, so no rebuild is triggered.
            set { allowLocalChanges = value; }
        }

        /// <summary>
        /// Indicates whether to separate this group from its
        /// siblings by separators. Setting this property will cause
        /// the action group to be updated.
        /// </summary>
        public bool IsSeparated
        {
            get { return isSeparated; }
            set
            {
                isSeparated = value; 
                OnContentChanged();
            }
        }

        /// <summary>
        /// Indicates whether or not to treat this group as a radio button group,
        /// where only one item can be checked at a time.
        /// </summary>
        public bool IsRadioGroup
        {
            get { return isRadioGroup; }
            set
            {
                isRadioGroup = value;
                // When a group becomes a radio group, passing null keeps the first checked
                // checkable item and unchecks every later one. Turning the flag off changes no
                // checks.
                if (isRadioGroup)
                    SetCheckedAction(null);
            }
        }

        /// <summary>
        /// If true, sorts this group's actions alphabetically and uses larger fonts for
        /// all items in this group.
        /// </summary>
        public bool IsSorted
        {
            get { return isSorted; }
            set
            {
                isSorted = value;
                OnContentChanged();
            }
        }

        /// <summary>
        /// Only applicable if <see cref="IsSorted"/> is true. If true, this group
        /// will order child groups above actions. If false, all of the child
        /// actions and groups will be sorted together.
        /// </summary>
        public bool SortGroupsAboveActions
        {
            get { return sortGroupsAboveActions; }
            set
            {
                sortGroupsAboveActions = value;
                OnContentChanged();
            }
        }

        /// <summary>
        /// Indicates whether or not this group is empty, recursively.
        /// </summary>
        public bool IsEmpty
        {
            get 
            {
                // A group counts as empty when every leaf, at any depth, is both disabled and set
                // to hide when disabled. An enabled leaf, or a disabled one that stays visible,
                // makes it non-empty. A group with no actions is empty.
                foreach (Action action in actions)
                {
                    ActionGroup group = action as ActionGroup;
                    if (group != null)
                    {
                        if (!group.IsEmpty)
                            return false;
                    }
                    else if (action.Enabled || !action.HideWhenDisabled)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Registers a tool strip to be repopulated with the contents of this group.
        /// The tool strip is repopulated whenever the contents of this group change.
        /// </summary>
        /// <param name="toolStrip">The tool strip to register.</param>
        public void RegisterToolStrip(ToolStrip toolStrip)
        {
            G2Debug.AssertNotNull(toolStrip);
            RegisterToolStrip(toolStrip, null);
        }

        /// <summary>
        /// Registers a tool strip to be repopulated with the contents of this group.
        /// The tool strip is repopulated whenever the contents of this group change.
        /// Performs an additional executeAfterPopulation delegate when the tool
        /// strip is finished being populated.
        /// </summary>
        /// <param name="toolStrip">The tool strip to register.</param>
        public void RegisterToolStrip(ToolStrip toolStrip, Action<ToolStrip> executeAfterPopulation)
        {
            G2Debug.AssertNotNull(toolStrip);
            // The strip takes the group's qualified name, so several strips registered to one
            // group share the same Name.
            toolStrip.Name = QualifiedName;
            // Removes the strip from toolStrips when it is disposed, so later rebuilds do not
            // touch a dead control.
            toolStrip.Disposed += toolStrip_Disposed;

            toolStrips.Add(toolStrip);
            PopulateToolStrip(toolStrip, executeAfterPopulation);
        }

        /// <summary>
        /// Handles a shortcut if it exists within this group. Actions with shortcuts
        /// that aren't in this group aren't handled.
        /// </summary>
        /// <param name="shortcut">The shortcut to handle.</param>
        /// <returns>True if the shortcut was handled; false otherwise.</returns>
        public bool HandleShortcut(Keys shortcut)
        {
            // Only direct non-group children are checked first. The first match consumes the
            // shortcut and returns true even if it is disabled, in which case it is not clicked.
            foreach (Action action in actions.Where(
                a => !a.IsActionGroup && Enumerable.Contains(a.Shortcuts, shortcut)))
            {
                if (action.Enabled)
                    action.Click();
                return true;
            }

            // Sub-groups are searched in list order, depth-first. Any stops at the first one that
            // handles the key.
            return actions.Any(
                action =>
                action.IsActionGroup
                && ((ActionGroup) action).HandleShortcut(shortcut));
        }

        /// <summary>
        /// Used internally to set which of the actions in a radio group is checked.
        /// </summary>
        /// <param name="action"></param>
        internal void SetCheckedAction(Action action)
        {
            if (!isRadioGroup)
                return;

            foreach (Action curAction in actions)
            {
                // The action being checked is skipped so it stays checked.
                if (curAction == action)
                    continue;

                if (!curAction.IsCheckable || !curAction.Checked)
                    continue;

                // With action null, the first checked item found becomes the kept one and every
                // later checked item is unchecked. For example, with checked items B and D, B
                // stays checked and D is cleared.
                if (action == null)
                    action = curAction;
                else
                    curAction.SetChecked(false);
            }
        }

        /// <summary>
        /// Used internally to rebuild the tool strips.
        /// </summary>
        internal void RebuildToolStrips()
        {
            foreach (ToolStrip toolStrip in toolStrips)
                PopulateToolStrip(toolStrip, null);
        }

        /// <summary>
        /// Action groups can not be executed.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1806:DoNotIgnoreMethodResults",
            MessageId = "RENNOTIX.Tools.ActionSystem.ActionToolStripMenuItem.#SetupUI(System.Windows.Forms.ToolStripItem)",
            Justification = "This is irrelevant, actions groups are never instantiated this way.")]
        protected override void Execute()
        {
            // Groups only open or contain items. Clicking one as an action is not a valid path.
            throw new InvalidOperationException("Action groups can not be executed!");
        }

        /// <summary>
        /// Called when the action manager is updated.
        /// </summary>
        private void ActionManager_Instance_UpdateEnding()
        {
            UpdatePendingToolStrips();
        }

        /// <summary>
        /// Yields the root first, then every nested drop down depth-first, so handlers can reach
        /// submenus at any depth.
        /// </summary>
        private static IEnumerable<ToolStripDropDown> GetAllDropDowns(ToolStripDropDown root)
        {
            yield return root;

            foreach (ToolStripDropDownItem menuItem in root.Items.OfType<ToolStripDropDownItem>())
                foreach (ToolStripDropDown dropDown in GetAllDropDowns(menuItem.DropDown))
                    yield return dropDown;
        }

        /// <summary>
        /// This group is set to local changes only; the local tool strips need to be updated,
        /// and the parent group does not repopulate itself.
        /// </summary>
        private void LocalUpdateToolStrip()
        {
            G2Debug.Assert(AllowLocalChanges);

            foreach (ToolStripDropDownItem subMenu in curSubMenuItems)
            {
                // Disposing an item removes it from its owner collection, so index 0 is taken
                // repeatedly until the list is empty.
                while (subMenu.DropDownItems.Count > 0)
                    subMenu.DropDownItems[0].Dispose();
                
                subMenu.Invalidate();
                // A null tool strip is passed because the target is the submenu itself. A non-null
                // groupDropDown makes the child items menu items.
                PopulateToolStrip(null, subMenu, actions);
            }
        }

        /// <summary>
        /// Clears and repopulates the contents of a tool strip.
        /// </summary>
        private void PopulateToolStrip(ToolStrip toolStrip, Action<ToolStrip> executeAfterPopulation)
        {
            using (Operation.Start("Populating toolbars and menus"))
            {
                // While the manager is updating, population is deferred to avoid repeated
                // rebuilds. The strip is repopulated once from UpdateEnding.
                if (Singleton<ActionManager>.Instance.IsUpdating)
                {
                    RegisterPendingToolStrip(toolStrip, executeAfterPopulation);
                    return;
                }

                var root = toolStrip as ToolStripDropDown;

                // Remove all children.
                if (root != null)
                    foreach (var dropDown in GetAllDropDowns(root))
                        dropDown.Opened -= HideOrphanSeparators;

                // The same dispose-until-empty pattern as above clears the strip's own items.
                while (toolStrip.Items.Count > 0)
                    toolStrip.Items[0].Dispose();

                // A caption label is shown only on toolbars. Menus and context menus never get it.
                if (!string.IsNullOrEmpty(ToolbarText) && !(toolStrip is ContextMenuStrip) && !(toolStrip is MenuStrip))
                {
                    var toolbarLabel = new ToolStripLabel(ToolbarText + ":", Image);
                    toolbarLabel.Font = new Font(toolbarLabel.Font, FontStyle.Bold);
                    toolStrip.Items.Add(toolbarLabel);
                }

                // Separators are added blindly around separated groups during population and then
                // pruned in one pass afterwards.
                PopulateToolStrip(toolStrip, null, actions);
                RemoveRedundantSeparators(toolStrip.Items);
                
                if (root != null)
                    foreach (var dropDown in GetAllDropDowns(root))
                        dropDown.Opened += HideOrphanSeparators;

                // Runs only after a real population. When population is deferred, the delegate is
                // stored with the strip and runs later.
                if (executeAfterPopulation != null)
                    executeAfterPopulation(toolStrip);
            }
        }

        /// <summary>
        /// Adds a separator item to a toolstrip, either via a drop down item or directly, depending
        /// on the value of itemParent.
        /// </summary>
        /// <remarks>This needs to be a separate function because the toolstrip types are unrelated.</remarks>
        private static void AddSeparator(ToolStrip toolStrip, ToolStripDropDownItem itemParent)
        {
            // The top level of a MenuStrip never gets separators, while its drop downs do.
            if (itemParent != null)
                itemParent.DropDownItems.Add(new ToolStripSeparator());
            else if (!(toolStrip is MenuStrip))
                toolStrip.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Adds an item to a toolstrip, either via a drop down item or directly, depending
        /// on the value of itemParent.
        /// </summary>
        /// <remarks>This needs to be a separate function because the toolstrip types are unrelated.</remarks>
        private static void AddToolItem(ToolStrip toolStrip, ToolStripDropDownItem itemParent, ToolStripItem item)
        {
            if (itemParent != null)
                itemParent.DropDownItems.Add(item);
            else
                toolStrip.Items.Add(item);
        }

        /// <summary>
        /// Inits a ToolStripItem (i.e. a button or menu item) with the informatio
        /// from an Action (i.e. Text, Image, Tooltip Text, etc.)
        /// </summary>
        /// <param name="actionItem">Item who's content will be set.</param>
        /// <param name="action">Action to bind to the item.</param>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1806:DoNotIgnoreMethodResults",
            MessageId = "RENNOTIX.Tools.ActionSystem.ActionToolStripMenuItem.#SetupUI(System.Windows.Forms.ToolStripItem)",
            Justification = "Immediately adds itself to its owner.")]
        private static void SetupActionItem(ToolStripItem actionItem, Action action)
        {
            // The binder is created only for its side effect of binding itself to the item, so the
            // reference is not kept.
            new ActionItemBinder(actionItem, action);
        }

        private static void PopulateToolStrip(ToolStrip toolStrip, ToolStripDropDownItem groupDropDown, IEnumerable<Action> actions)
        {
            // Inside a drop down, or on a menu or context menu, items are menu items. On plain
            // toolbars, actions become buttons and groups become drop-down buttons.
            bool useMenuItems = groupDropDown != null || toolStrip is MenuStrip || toolStrip is ContextMenuStrip;

            // This technically shouldn't be bound to the types of the initial
            // parent toolstrip, but it's probably safe for most cases and it
            // keeps code clean and simple. To fix, unique submenus that contain
            // other submenus and the target would need to be figured out,
            // possibly by passing in a seed for the unique identifying concatenation.
            Type actionControlType = useMenuItems
                ? typeof(ToolStripMenuItem)
                : typeof(ToolStripButton);

            Type actionGroupControlType = useMenuItems
                ? typeof(ToolStripMenuItem)
                : typeof(ToolStripDropDownButton);

            foreach (Action action in actions)
            {
                var actionGroup = action as ActionGroup;

                if (actionGroup == null)
                {
                    ToolStripItem actionItem =
                        (ToolStripItem) ReflectionUtils.CreateInstance(actionControlType);

                    // The item is added to its owner before binding, so the binder sees an item
                    // that already has an owner.
                    AddToolItem(toolStrip, groupDropDown, actionItem);
                    SetupActionItem(actionItem, action);
                    continue;
                }

                // Saved so that the closing separator goes into the same container as the opening
                // one.
                ToolStripDropDownItem curGroupDropDown = groupDropDown;

                if (actionGroup.IsSeparated)
                    AddSeparator(toolStrip, curGroupDropDown);

                // A group becomes its own drop-down entry if it is flagged as a submenu or sits at
                // the top level of a MenuStrip. Any other group is inlined among its siblings.
                if (actionGroup.IsSubMenu
                    || (toolStrip is MenuStrip && groupDropDown == null))
                {
                    var actionGroupItem =
                        (ToolStripDropDownItem) ReflectionUtils.CreateInstance(actionGroupControlType);

                    AddToolItem(toolStrip, groupDropDown, actionGroupItem);
                    SetupActionItem(actionGroupItem, actionGroup);

                    // Sorting is done in place on the child's own list, so the sorted order stays
                    // for later rebuilds, LocalUpdateToolStrip and Actions.
                    if (actionGroup.isSorted)
                        actionGroup.actions.Sort(GetDisplayNameComparer(actionGroup.SortGroupsAboveActions));

                    // Records this item so that a later local change to the child can refill it
                    // without rebuilding this strip.
                    actionGroup.curSubMenuItems.Add(actionGroupItem);
                    PopulateToolStrip(toolStrip, actionGroupItem, actionGroup.actions);
                }
                else
                {
                    // Inlined groups get a caption label only on toolbars, not in menus.
                    if (!string.IsNullOrEmpty(actionGroup.ToolbarText) && !useMenuItems)
                    {
                        var toolbarLabel = new ToolStripLabel(actionGroup.ToolbarText + ":", actionGroup.Image);
                        toolbarLabel.Font = new Font(toolbarLabel.Font, FontStyle.Bold);
                        AddToolItem(toolStrip, groupDropDown, toolbarLabel);
                    }

                    // Inlined groups are sorted in place too before their items are merged into
                    // the parent's container.
                    if (actionGroup.isSorted)
                        actionGroup.actions.Sort(GetDisplayNameComparer(actionGroup.SortGroupsAboveActions));
                    
                    PopulateToolStrip(toolStrip, groupDropDown, actionGroup.actions);
                }

                // A separated group gets a separator both before and after its items. Doubled or
                // edge separators are cleaned up later.
                if (actionGroup.IsSeparated)
                    AddSeparator(toolStrip, curGroupDropDown);
            }
        }

        /// <summary>
        /// Hides all but one consecutive separator.
        /// </summary>
        /// <remarks>
        /// This was put in because separators are sometimes attached to top-level actions
        /// that may or may not be enabled/disabled/hidden at any given time.
        /// </remarks>
        private static void HideOrphanSeparators(object sender, EventArgs e)
        {
            bool lastNonSeparatorVisible = false;
            // Runs on Opened, when item visibility is known, and hides separators without removing
            // them.
            var ddi = (ToolStripDropDown)sender;
            ToolStripSeparator pendingSeparator = null;

            foreach (ToolStripItem item in ddi.Items)
            {
                var separator = item as ToolStripSeparator;
                if (separator != null)
                {
                    // A separator is visible only if a visible non-separator comes right before
                    // it. A run of separators therefore keeps only the first, and a leading
                    // separator is hidden.
                    separator.Visible = lastNonSeparatorVisible;
                    lastNonSeparatorVisible = false;
                    
                    if (separator.Visible)
                        pendingSeparator = separator;
                }
                else if (item.Visible)
                {
                    lastNonSeparatorVisible = true;
                    // Any visible item clears the pending separator, since that separator is no
                    // longer trailing.
                    pendingSeparator = null;
                }
            }

            // The last shown separator with nothing visible after it is hidden. For example, [A,
            // Sep, hidden B] ends as A alone.
            if (pendingSeparator != null)
                pendingSeparator.Visible = false;
        }

        /// <summary>
        /// Removes redundant separators. Due to the fact that actions can
        /// be hidden and disabled, we cannot guarantee that there will not be redundant
        /// separators. This removes those separators after we know the visibility
        /// of the actions.
        /// </summary>
        /// <param name="items">The collection to remove the redundant separators from.</param>
        private static void RemoveRedundantSeparators(ToolStripItemCollection items)
        {
            // Starts as true, so a leading separator is removed.
            bool isPrevItemASeparator = true;

            for (int i = 0; i < items.Count; )
            {
                if (items[i] is ToolStripSeparator)
                {
                    // RemoveAt shifts the next item into slot i, so i is not advanced. A separator
                    // that follows another separator, or that is last, is dropped. For example,
                    // [Sep, A, Sep, Sep, B, Sep] becomes [A, Sep, B].
                    if (isPrevItemASeparator || i == items.Count - 1)
                        items.RemoveAt(i);
                    else
                    {
                        isPrevItemASeparator = true;
                        ++i;
                    }
                }
                else
                {
                    // A label counts like a separator, so a separator right after a caption label
                    // is removed.
                    isPrevItemASeparator = items[i] is ToolStripLabel;

                    // Drop-down contents are pruned recursively with their own fresh leading
                    // state.
                    if (items[i] is ToolStripDropDownItem)
                        RemoveRedundantSeparators(((ToolStripDropDownItem)items[i]).DropDownItems);

                    ++i;
                }
            }
        }

        /// <summary>
        /// Removes a tool strip from the registered strip list when it is disposed.
        /// </summary>
        private void toolStrip_Disposed(object sender, EventArgs e)
        {
            // Keeps toolStrips limited to strips that are still alive.
            toolStrips.Remove((ToolStrip)sender);
        }

        #region Private Event Handlers/Methods

        /// <summary>
        /// Called when one of the children of this group are changed; this event is not triggered
        /// by normal property changes of the child action, only events that trigger repopulations.
        /// </summary>
        private void ChildGroup_GroupChanged(Action sender, bool stateChanged)
        {
            // Propagates upward, so a change in a nested group rebuilds every ancestor's strips.
            OnContentChanged();
        }

        /// <summary>
        /// Does setup work to properly hook up events necessary with the given action.
        /// </summary>
        private void ConnectAction(Action action)
        {
            if (isRadioGroup)
            {
                action.SetRadioGroup(this);

                // Adding a checked item to a radio group unchecks every other checked item.
                if (action.IsCheckable && action.Checked) 
                    SetCheckedAction(action);
            }

            var group = action as ActionGroup;
            if (group != null)
                group.GroupChanged += ChildGroup_GroupChanged;
        }

        /// <summary>
        /// Does setup work to disconnect all event handlers from add to the specified <see cref="Action"/>
        /// and also disables it.
        /// </summary>
        private void DisconnectAction(Action action)
        {
            if (isRadioGroup)
            {
                action.SetRadioGroup(null);

                // After a checked item is removed, null keeps the first remaining checked item and
                // unchecks the rest.
                if (action.IsCheckable && action.Checked)
                    SetCheckedAction(null);
            }

            var group = action as ActionGroup;
            if (group != null)
                group.GroupChanged -= ChildGroup_GroupChanged;
        }

        /// <summary>
        /// Adds a control to a list that needs to have its GUI populated when the <see cref="ActionManager"/>
        /// has finished updating.
        /// </summary>
        /// <param name="toolStrip">The control to be set up later.</param>
        /// <param name="executeAfterPopulation">Action to execute after the toolstrip is populated.</param>
        private void RegisterPendingToolStrip(ToolStrip toolStrip, Action<ToolStrip> executeAfterPopulation)
        {
            // If this is being added to an empty set, subscribe to the update event.
            if (pendingToolStrips.IsEmpty)
                Singleton<ActionManager>.Instance.UpdateEnding += ActionManager_Instance_UpdateEnding;

            // Add the control to the pending set.
            pendingToolStrips.Add(new Tuple<ToolStrip, Action<ToolStrip>>(toolStrip, executeAfterPopulation));
        }

        /// <summary>
        /// Populates all of the controls within the "pending" set. This should only be called
        /// when the <see cref="ActionManager"/> is done updating.
        /// </summary>
        private void UpdatePendingToolStrips()
        {
            // Nothing to update...
            if (pendingToolStrips.IsEmpty)
                return;

            // Triggered from UpdateEnding, so IsUpdating must already be false. Otherwise each
            // PopulateToolStrip call would defer again.
            G2Debug.Assert(!Singleton<ActionManager>.Instance.IsUpdating,
                "Call UpdatePendingToolStrips after the ActionManager is done updating.");

            // Unsubscribe from the update event.
            Singleton<ActionManager>.Instance.UpdateEnding -= ActionManager_Instance_UpdateEnding;

            // Update all pending controls.
            foreach (Tuple<ToolStrip, Action<ToolStrip>> control in pendingToolStrips)
                PopulateToolStrip(control.Item1, control.Item2);

            // Cleared only after the loop. Because IsUpdating is false, PopulateToolStrip cannot
            // add to the set while it is being iterated.
            pendingToolStrips.Clear();
        }

        /// <summary>
        /// Notifies external entities that the contents of this group have changed.
        /// </summary>
        private void OnContentChanged()
        {
            // The submenu items are about to be recreated by parent rebuilds, so the old
            // references are dropped first. This stops a later local update from filling disposed
            // items.
            curSubMenuItems.Clear();

            // Parents are notified, and rebuild their strips, before this group rebuilds its own
            // registered strips.
            if (GroupChanged != null)
                GroupChanged(this, false);

            RebuildToolStrips();
        }
        #endregion
    }
}
