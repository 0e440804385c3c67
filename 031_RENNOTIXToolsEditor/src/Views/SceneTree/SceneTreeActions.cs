/*
 * Builds the action groups for the scene tree: a context-menu group and a shortcut group, both
 * children of one top-level group. Initialize must run before Actions or ContextActions are read,
 * because they stay null until it does. Most context entries are existing shared groups added by
 * name; the tree adds its own Tree View submenu, Select Children and key shortcuts. The engine
 * view mode group is attached later, once the main form reports that initialization is finished.
 */
using System;
using RENNOTIX.Editor.Controls;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;

namespace RENNOTIX.Tools.Editor.Views.SceneTree
{
	static class SceneTreeActions
	{
		private static ActionSystem.ActionGroup actions;
		private static ActionSystem.ActionGroup contextActions;
		private static ActionSystem.ActionGroup keyActions;
		private static Aga.Controls.Tree.TreeViewAdv treeView;
		private static TreeViewSelectionCondition treeSelectionNotEmpty;
		private static SceneEntityView view;
		private static RENNOTIX.Editor.Services.IEngineService engineService;

		public static void Initialize(SceneEntityView newView)
		{
			view = newView;
			treeView = view.TreeView;
			CreateConditions();
			CreateActions();
			// The engine view mode group is looked up by name only in this handler, which runs
			// after the main form reports that initialization is finished.
			MainForm.MainApplicationForm.InitializationFinished += MainApplicationForm_InitializationFinished;
			engineService = ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IEngineService>();
		}

		public static ActionSystem.ActionGroup Actions { get { return actions; } }

		public static ActionSystem.ActionGroup ContextActions { get { return contextActions; } }

		private static void CreateConditions()
		{
			// Select Children is enabled only while at least one tree node is selected.
			treeSelectionNotEmpty = new TreeViewSelectionCondition(treeView, tva => tva.SelectedNodes.Count > 0);
		}

		private static void CreateActions()
		{
			actions = new ActionSystem.ActionGroup("SceneTreeActions");
			contextActions = new ActionSystem.ActionGroup("SceneTreeActions.ContextMenu", "", actions );

			var treeViewActions = new TreeActions("SceneTree.Tree", "Tree View", treeView) {IsSubMenu = true};
			contextActions.AddAction(treeViewActions, true);
			new ActionSystem.DelegateAction("SceneTree.ExpandToActiveBrick", "Expand To Active Brick", treeViewActions, null, ExpandToActiveBrick);
			contextActions.AddAction("Edit.UndoGroup");
			contextActions.AddAction("Edit.CopyGroup");
			ContextActions.AddAction("Edit.RenameGroup");
			var selectionGroup = ActionSystem.ActionGroup.Clone("Edit.SelectionGroup", "SceneTree.SelectionGroup");
			selectionGroup.IsSeparated = true;
			var selectChildren = new ActionSystem.DelegateAction("SceneTree.SelectChildren", "Select Children", selectionGroup, treeSelectionNotEmpty, SelectChildren);
			// Ctrl+Shift+A selects the children of the current selection.
			selectChildren.Shortcut = System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control;
			contextActions.AddAction(selectionGroup, true);
			contextActions.AddAction("Edit.FindReferencesGroup");
			contextActions.AddAction("Edit.InsertGroup");
			contextActions.AddAction("Edit.HideGroup");
			contextActions.AddAction("Edit.FreezeGroup");
			contextActions.AddAction("File.SourceControlGroup");
			contextActions.AddAction("Edit.GraphViewGroup");
			contextActions.AddAction("Edit.ZoomGroup");
			contextActions.AddAction("Edit.IncludeFilesGroup");
			contextActions.AddAction("Edit.BricksGroup");
			contextActions.AddAction("Edit.TemplateGroup");
			contextActions.AddAction("Edit.EntityTypeResourceGroup");
			// The debug group is added only if a group by that name exists; the other names are
			// added unconditionally.
			contextActions.AddActionIfExists("Edit.DebugGroup");

			keyActions = new ActionSystem.ActionGroup("SceneTree.Shortcuts", "", actions );
			// Listing Select Children here lets its shortcut work from the tree.
			keyActions.AddAction("SceneTree.SelectChildren");
			// Delete, Space and G in the tree are routed to the shared Edit commands named in each
			// line.
			new ActionSystem.ShortcutAction("SceneTree.Delete", System.Windows.Forms.Keys.Delete, "Edit.Delete", keyActions);
			new ActionSystem.ShortcutAction("SceneTree.LockSelection", System.Windows.Forms.Keys.Space, "Edit.LockSelection", keyActions);
			new ActionSystem.ShortcutAction("SceneTree.FindInGraphView", System.Windows.Forms.Keys.G, "Edit.FindInGraphView", keyActions);
		}



		private static void MainApplicationForm_InitializationFinished()
		{
			var engineViewActions = ActionSystem.ActionManager.Instance.GetGroup("EngineView.ModeGroup");
			actions.AddAction(engineViewActions, true);
		}

		private static PassiveEngineInfo GetEngineInfo(ActionSystem.Action action)
		{
			return (PassiveEngineInfo)action.Tag;
		}

		private static void SelectChildren(ActionSystem.Action a)
		{
			view.SelectChildrenOfSelection();
		}

		private static void ExpandToActiveBrick(ActionSystem.Action a)
		{
			ActionSystem.SimpleCondition hiddenCondition = (ActionSystem.SimpleCondition)ActionSystem.ActionManager.Instance.GetCondition("DisplayHidden");
			// The DisplayHidden condition is cast to bool, which tells ExpandToActiveBrick whether
			// hidden entities are displayed.
			view.ExpandToActiveBrick((bool)hiddenCondition);
		}
	}
}
