/*
 * Builds the editor's Edit menu. It creates named conditions that decide when each command is
 * enabled, binds menu entries and keyboard shortcuts to handler methods, and puts undo and redo on
 * the main toolbar. Initialize resolves the panel and DOM services and subscribes to document,
 * command-queue and selection events. It then calls CreateConditions, CreateActions and
 * CreateToolbars in that order, because actions take the condition fields and the toolbar refers
 * to actions by name. Handlers read the current document and scene afresh on each call, take the
 * main or active selection from the SelectionManager singleton, check constraints, and then run
 * CoreEntityCommands. Copy, cut, paste and clone move entities as EntityCopyPasteData text, and
 * paste picks its target parents from the current selection.
 */
using System.Collections.Generic;
using ClipboardUtil = RENNOTIX.Tools.G2Utility.ClipboardUtil;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.UserDialog;

using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using System.Windows.Forms;
using RENNOTIX.Tools.Services;
using Keys = System.Windows.Forms.Keys;
using Action = RENNOTIX.Tools.ActionSystem.Action;
using Settings = RENNOTIX.Tools.Editor.Properties.Settings;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Editor.Conditions;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Base;
using System.Runtime.InteropServices;
using System;
using RENNOTIX.Tools.Editor.HideState;
using RENNOTIX.Tools.Editor.FrozenState;
using RENNOTIX.Editor.EntityListModel;
using System.Drawing;
using System.Linq;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Favorites;
using RENNOTIX.Editor.EntityListWindows;
using System.Runtime.Serialization;
using System.Xml;
using System.Text;

namespace RENNOTIX.Tools.Editor.ActionBindings
{
	/// <summary>
	/// All state lives in static fields shared by every handler, and the event subscriptions in
	/// Initialize add handlers with +=, so each extra call to Initialize would subscribe them
	/// again.
	/// </summary>
	public static class EditActions
	{
		/// <summary>
		/// The conditions must exist before CreateActions passes them to the DelegateAction
		/// constructors. The action names must exist before CreateToolbars adds them by name.
		/// </summary>
		public static void Initialize()
		{
			panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			// Switching documents clears the undo and redo flags; they come back on the next
			// command-queue change through UpdateUndoRedoEnabled.
			domService.CurrentDocumentChanged += domService_CurrentDocumentChanged;
			CommandManager.CommandQueueChanged += CommandManager_CommandQueueChanged;

			CreateConditions();
			CreateActions();
			CreateToolbars();
			// After this, each entity selection change republishes the selected entities' type
			// resource IDs as the main ResourceID selection.
			Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;
		}

		/// <summary>
		/// Must run after Initialize, because entityTypeResourceGroup is only assigned in
		/// CreateActions; before that the field is null and this line throws a
		/// NullReferenceException.
		/// </summary>
		public static void InitializeServiceDependentActions()
		{
			entityTypeResourceGroup.AddAction(ServiceManager.Instance.GetServiceInstance<IResourceActionsService>().ResourceActions, true);
		}

		public static void MoveEntities(IEnumerable<Entity> entities_, Entity target)
		{
			// The input is materialized once so the constraint check and the move work on the same
			// fixed array, even if the caller passed a lazy query.
			var entities = entities_.ToArray();
			ConstraintResult result = DocumentActions.TryEnsureCanMoveEntities(target, entities);

			// When the constraint refuses the move, the error text is shown and nothing is moved.
			if (!result.IsAllowed)
			{
				Dialog.ShowError(result.ErrorText);
			}
			else
			{
				CoreEntityCommands.MoveEntities(Document.SceneEntity, entities, target);
			}
		}

		/// <summary>
		/// Copies the command manager's state into the two SimpleConditions that gate Edit.Undo and
		/// Edit.Redo; nothing else sets their Value after creation.
		/// </summary>
		internal static void UpdateUndoRedoEnabled()
		{
			canUndo.Value = CommandManager.CanUndo;
			canRedo.Value = CommandManager.CanRedo;
		}

		private static void CommandManager_CommandQueueChanged()
		{
			UpdateUndoRedoEnabled();
		}

		private static void domService_CurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			canUndo.Value = false;
			canRedo.Value = false;
		}

		private static void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
		{
			// Changes that don't include the Entity type, for example a change to ResourceID
			// selections only, are ignored.
			if (!changedSelectionTypes.Contains(typeof(Entity)))
			{
				return;
			}
			// GetSelectedTypeResourceIDs is a lazy iterator, so the IDs are computed when
			// SetMainSelection enumerates them.
			Singleton<SelectionManager>.Instance.SetMainSelection<ResourceID>(GetSelectedTypeResourceIDs());
		}

		/// <summary>
		/// Both services are null until Initialize resolves them.
		/// </summary>
		private static IDOMService domService;
		private static IPanelService panelService;

		/// <summary>
		/// Every condition field is null until CreateConditions builds it; the actions built later
		/// keep references to these instances.
		/// </summary>
		private static Condition mainSelectionNotEmpty = null;
		private static Condition activeSelectionNotEmpty = null;
		private static Condition notAllEntitiesInActiveSelection = null;
		private static Condition singleTemplateRootSelected = null;
		private static Condition canOverrideDeleteInActiveBrick = null;
		private static Condition canOverrideDeleteRestore = null;
		/// <summary>
		/// Unlike the lambda-based conditions, these SimpleConditions hold a Value that code sets
		/// directly.
		/// </summary>
		private static SimpleCondition canUndo = null;
		private static SimpleCondition canRedo = null;
		private static Condition singleSelection = null;
		private static Condition selectionFree = null;
		private static Condition canUnhide = null;
		private static Condition visibleEntities = null;
		private static Condition canUnhideSelection = null;
		private static Condition canUnfreeze = null;
		private static SceneContentCondition sceneNotEmpty = null;
		/// <summary>
		/// Starts unchecked and serves as the CheckedCondition of Edit.LockSelection; selectionFree
		/// is built from it and gates SelectNone and InvertSelection.
		/// </summary>
		private static SimpleCondition selectionLocked = null;
		private static Condition canCreateIncludeFileAtSelection = null;
		private static Condition canMergeIncludeFileAtSelection = null;
		private static Condition canOpenIncludeFileAtSelection = null;
		private static SimpleCondition onlySceneNodeSelected = null;
		private static SelectionCondition canMakeIncludeFileNonStickyAtSelection = null;
		private static SelectionCondition canShowInGraphView = null;
		private static SelectionCondition existsInGraphView = null;
		private static SelectionCondition canSetAsContextEntity = null;
		private static HiddenStateCondition canHideSelected = null;
		private static HiddenStateCondition canHideUnselected = null;
		private static SimpleCondition displayHidden = null;		
		/// <summary>
		/// Assigned only when developer mode is on, together with the debug actions that use it.
		/// </summary>
		private static Condition anySingleEntitySelected = null;
		private static ActiveBrickCondition activeBrickIsNotEmpty = null;
		/// <summary>
		/// Created in CreateActions and filled later by InitializeServiceDependentActions with the
		/// resource actions service's actions.
		/// </summary>
		private static ActionGroup entityTypeResourceGroup = null;
		
		private static void CreateConditions()
		{
			// True as soon as the scene has one direct child.
			sceneNotEmpty = new SceneContentCondition("SceneNotEmpty", scene => scene.Children.Any());

			// The second argument names the selection, Main or Active, and matches the selection
			// that the lambda reads. The lambdas ignore the scene parameter and ask the
			// SelectionManager directly.
			mainSelectionNotEmpty = new SelectionCondition("SelectionNotEmpty", "Main",
				scene => Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().Any());

			activeSelectionNotEmpty = new SelectionCondition("ActiveSelectionNotEmpty", "Active",
				scene => Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Any());

			// True when at least one entity in the scene tree is outside the active selection; it
			// gates Freeze/Unfreeze Unselected.
			notAllEntitiesInActiveSelection = new SelectionCondition("UnselectedEntities", "Active",
				scene => (scene.AllEntitiesRecursive.Except(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>()).Any()));

			singleSelection = new SelectionCondition("SingleSelection", "Main",
				scene => Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle());

			singleTemplateRootSelected = new SelectionCondition("SingleTemplateRootSelected", "Active", scene =>
			{
				// IsSingle is checked first so that First is only called when there is exactly one
				// entity.
				if (Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().IsSingle())
				{
					Entity selection = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().First();
					return TemplateFileConstraints.IsTemplateRoot(selection);
				}
				return false;
			});

			// All is true on an empty sequence, so with no main selection this condition holds.
			// Otherwise each selected entity must sit in a brick other than the active one and be
			// reachable from the active brick.
			canOverrideDeleteInActiveBrick = new SelectionOverrideDeleteCondition("CanOverrideDeleteInActiveBrick", scene =>
			{
				//NB: Selected entity's containing brick can't be the active brick
				return Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().All((Entity e) => scene.ActiveBrick != e.ContainingBrickFile && BrickFileConstraints.IsReachableFromActiveBrick(e));
			});

			canOverrideDeleteRestore = new SelectionOverrideDeleteCondition("CanOverrideDeleteRestore", scene =>
			{
				// Like the previous condition, an empty main selection makes this true, because
				// All returns true when there are no items.
				return Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().All((Entity e) => e.IsOverrideDeletedByReferencingBricks);
			});

			selectionLocked = new SimpleCondition("SelectionLocked", false);

			// Built as a NotCondition over selectionLocked.
			selectionFree = new NotCondition("SelectionFree", selectionLocked);

			canUndo = new SimpleCondition("CanUndo", false);
			canRedo = new SimpleCondition("CanRedo", false);

			// The lambda returns true whatever the scene holds, so this gate does not inspect the
			// hidden state itself; Unhide All and Unhide By Name rely on it.
			canUnhide =
				new HiddenStateCondition("HiddenEntities", scene =>
				   {
					   return true;
				   });
			visibleEntities = new HiddenStateCondition("VisibleEntities", scene => scene.VisibleEntities.Any());
			// True if any active-selected entity is still visible. HideUnhideSelected reads this
			// condition as a bool to choose hiding over unhiding.
			canHideSelected =
				new HiddenStateCondition("CanHideSelected", true, scene =>
											{
												return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Any(entity => !entity.IsHidden);
											});

			// Except removes the selected entities, and the scene root is excluded explicitly.
			// Example: selected A, hidden B, visible C gives true because of C.
			canHideUnselected =
				new HiddenStateCondition("CanHideUnselected", true, scene =>
												{
													return (scene.AllEntitiesRecursive.Except(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>()).Any(entity => !entity.IsHidden && entity != scene));
												});

			// True if at least one active-selected entity is hidden; this is the second branch
			// that HideUnhideSelected checks.
			canUnhideSelection = new HiddenStateCondition("CanUnhideSelection", true, scene =>
															{
																return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Any(entity => entity.IsHidden);
															});
			
			// Like canUnhide, the lambda returns true for any scene.
			canUnfreeze = new FrozenStateCondition("FrozenEntities", 
				scene =>
					{
						return true;
					});

			// These three include-file conditions pass the Multiple cardinality and NotifyProperty
			// change mask, and leave the actual test to IncludeFileActions.
			canCreateIncludeFileAtSelection = new SelectionCondition(
				"CanCreateIncludeFileAtSelection", "Main", SelectionCardinalityConstraint.Multiple, SelectionContentChangeMask.NotifyProperty,
				scene => IncludeFileActions.CanCreateIncludeFileAtSelection());

			canMergeIncludeFileAtSelection = new SelectionCondition(
				"CanMergeIncludeFileAtSelection", "Main", SelectionCardinalityConstraint.Multiple, SelectionContentChangeMask.NotifyProperty,
				scene => IncludeFileActions.CanMergeIncludeFileAtSelection(Document));

			canOpenIncludeFileAtSelection = new SelectionCondition(
				"CanOpenIncludeFileAtSelection", "Main", SelectionCardinalityConstraint.Multiple, SelectionContentChangeMask.NotifyProperty,
				scene => IncludeFileActions.CanOpenIncludeFileAtSelection(Document));

			// Starts false and is combined with singleSelection for the debug actions.
			onlySceneNodeSelected = new SimpleCondition("OnlySceneNodeSelected", false);

			canMakeIncludeFileNonStickyAtSelection = new SelectionCondition(
				"CanMakeIncludeFileNonStickyAtSelection",
				"Main",
				scene => IncludeFileActions.CanMakeIncludeFileNonStickyAtSelection(Document));

			// Three steps decide this: the selection must be non-empty, must hold no active
			// include file, and at least one entity must be neither shown in the graph nor forced
			// into it. Example: two selected entities, one already shown and one not, gives true.
			canShowInGraphView = new SelectionCondition("CanShowInGraphView", "Active",
				SelectionCardinalityConstraint.Multiple, SelectionContentChangeMask.None, 
				scene =>
					{
						if (Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().IsNullOrEmpty())
						{
							return false;
						}
						if (!NoActiveIncludeSelected())
						{
							return false;
						}
						return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Any(entity => !entity.ShownInGraph && !entity.MustShowInGraph);
					});

			// Registered under the name CanRemoveFromGraphView. It gates both Find in Graph View
			// and Remove from Graph View, and needs at least one selected entity already shown.
			existsInGraphView = new SelectionCondition("CanRemoveFromGraphView", "Active",
				SelectionCardinalityConstraint.Multiple, SelectionContentChangeMask.None,
				scene => 
					{
						if (Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().IsNullOrEmpty())
						{
							return false;
						}
						if (!NoActiveIncludeSelected())
						{
							return false;
						}
						return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Any(entity => entity.ShownInGraph);
					});

			// True only for exactly one main-selected entity that isn't already the context
			// entity.
			canSetAsContextEntity = new SelectionCondition("CanSetAsContextEntity", "Main",
				
					scene =>
						{
							if (Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().IsSingle())
							{
								Entity selection = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().First();
								return !selection.IsContextEntity;
							}
							return false;
						});

			// Starts checked and backs the Display Hidden toggle through its CheckedCondition.
			displayHidden = new SimpleCondition("DisplayHidden", true);

			// Scene and active brick are null-checked before RootEntities is read, so the
			// condition can be evaluated with no document loaded.
			activeBrickIsNotEmpty = new ActiveBrickCondition("ActiveBrickIsNotEmpty",
				scene => (scene != null) &&
				(scene.ActiveBrick != null) &&
				!scene.ActiveBrick.RootEntities.IsEmpty());
		}

		/// <summary>
		/// All returns true for an empty selection; the graph-view conditions test emptiness before
		/// calling this.
		/// </summary>
		private static bool NoActiveIncludeSelected()
		{
			return Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().All(
				entity => !IncludeFileActions.IsActiveIncludeFile(Document, entity));
		}

		/// <summary>
		/// Most groups give "Edit;EditMain" as their parent string, naming both the Edit group and
		/// the EditMain main-menu group created just below. The actions aren't kept in fields;
		/// other code reaches them by their names.
		/// </summary>
		private static void CreateActions()
		{
			ActionGroup editGroup = new ActionGroup("Edit", "&Edit", "") {IsSubMenu = true};

			ActionGroup editMainMenu = new ActionGroup("EditMain", "&Edit", "MainMenu") {IsSubMenu = true};

			ActionGroup undoGroup = new ActionGroup("Edit.UndoGroup", "", "Edit;EditMain") {IsSeparated = true};
			// Undo and Redo call the command manager directly; they are enabled only through the
			// flags kept in sync by UpdateUndoRedoEnabled.
			new DelegateAction("Edit.Undo", "&Undo", undoGroup, canUndo, CommandManager.Undo)
				{Image = EditorActionImages.Undo, Shortcut = Keys.Z | Keys.Control};
			new DelegateAction("Edit.Redo", "&Redo", undoGroup, canRedo, CommandManager.Redo)
				{Image = EditorActionImages.Redo, Shortcut = Keys.Y | Keys.Control};

			ActionGroup copyGroup = new ActionGroup("Edit.CopyGroup", "", "Edit;EditMain") {IsSeparated = true};
			// Copy is gated by the active selection, while Copy Path, Cut and Clone use the main
			// selection, matching the selection each handler reads.
			new DelegateAction("Edit.Copy", "Copy", copyGroup, activeSelectionNotEmpty, CopySelection)
				{Image = EditorActionImages.Copy, Shortcut = Keys.C | Keys.Control, Description = Settings.Default.ToolTip_Copy};
			new DelegateAction("Edit.CopyPath", "Copy Path", copyGroup, mainSelectionNotEmpty, CopySelectionPath)
				{Image = EditorActionImages.Copy, Description = "Copy the path of the selected entities to the clipboard."};
			new DelegateAction("Edit.Cut", "Cut", copyGroup, mainSelectionNotEmpty, CutSelection)
				{Image = EditorActionImages.Cut, Shortcut = Keys.X | Keys.Control, Description = Settings.Default.ToolTip_Cut};
			// No condition is given; Paste checks the clipboard itself through CanPaste each time
			// it runs.
			new DelegateAction("Edit.Paste", "Paste", copyGroup, null, Paste)
				{Image = EditorActionImages.Paste, Shortcut = Keys.V | Keys.Control, Description = Settings.Default.ToolTip_Paste};
			new DelegateAction("Edit.Clone", "Clone", copyGroup, mainSelectionNotEmpty, CloneSelection)
				{Shortcut = Keys.None, IsUserOperationStackIgnored = true};
			new DelegateAction("Edit.CloneNoChild", "Clone without Children", "", mainSelectionNotEmpty, CloneSelectionNoChildren)
				{Shortcut = Keys.None, IsUserOperationStackIgnored = true};
			new DelegateAction("Edit.Delete", "Delete", copyGroup, activeSelectionNotEmpty, DeleteSelection)
				{Image = EditorActionImages.Delete, Shortcut = Keys.None, Description = Settings.Default.ToolTip_Delete};

			ActionGroup renameGroup = new ActionGroup("Edit.RenameGroup", "", "Edit;EditMain") {IsSeparated = true};
			new DelegateAction("Edit.AutoRename", "Automatic Rename", renameGroup, mainSelectionNotEmpty, AutoRenameSelection)
				{Shortcut = Keys.R | Keys.Shift | Keys.Alt, Description = "Automatically rename selected entities based on their template name."};

			ActionGroup selectionGroup = new ActionGroup("Edit.SelectionGroup", "", "Edit;EditMain") { IsSeparated = true };
			// The & operator combines conditions so that both must hold: the selection must be
			// unlocked and non-empty.
			new DelegateAction("Edit.SelectNone", "Select None", selectionGroup, selectionFree & mainSelectionNotEmpty, SelectNone)
				{Shortcut = Keys.D | Keys.Control};
			new DelegateAction("Edit.SelectEntitiesInActiveBrick", "Select Entities In Active Brick", selectionGroup, activeBrickIsNotEmpty, SelectEntitiesInActiveBrick)
				{Shortcut = Keys.A | Keys.Shift | Keys.Alt};
			new DelegateAction("Edit.InvertSelection", "Invert Selection", selectionGroup, selectionFree & sceneNotEmpty, InvertSelection)
				{Shortcut = Keys.I | Keys.Shift | Keys.Control};
			// This action has no handler. Its checked state is bound to selectionLocked, which in
			// turn drives selectionFree.
			new DelegateAction("Edit.LockSelection", "Lock Selection", selectionGroup, sceneNotEmpty)
				{
					Image = EditorActionImages.Lock, IsCheckable = true, Checked = false, CheckedCondition = selectionLocked
				};

			ActionGroup findReferencesGroup = new ActionGroup("Edit.FindReferencesGroup", "Find References", "Edit;EditMain")
				{IsSeparated = true, IsSubMenu = true};
			new DelegateAction("Edit.FindReferencesToSelection", "To Selection", findReferencesGroup, mainSelectionNotEmpty, FindReferencesToSelection)
				{Description = "Find all entities referring to one of the selected entities and put them in an entity list window."};
			new DelegateAction("Edit.FindReferencesFromSelection", "From Selection", findReferencesGroup, mainSelectionNotEmpty, FindReferencesFromSelection)
				{Description = "Find all entities referred to by one of the selected entities and put them in an entity list window."};

			ActionGroup zoomGroup = new ActionGroup("Edit.ZoomGroup", "", "Edit;EditMain") {IsSeparated = true};
			// Both zoom actions also require EngineConnectedCondition, since they call into the
			// engine view.
			new DelegateAction("Edit.ZoomSelected", "Zoom Selected",
			                   zoomGroup, activeSelectionNotEmpty & EngineConnectedCondition.Instance, ZoomSelected)
				                   {Shortcut = Keys.Z, Image = EditorActionImages.Zoom, ToolbarText = "Selected"};
			new DelegateAction("Edit.ZoomAll", "Zoom All", zoomGroup, sceneNotEmpty & EngineConnectedCondition.Instance, ZoomAll)
				{ToolbarText = "Zoom All", Shortcut = Keys.Z | Keys.Shift, Image = EditorActionImages.ZoomAll};
			
			// Hide group
			ActionGroup hideGroup = new ActionGroup("Edit.HideGroup", "Hiding", "Edit;EditMain") {IsSubMenu = true};								
			// Gated only by a non-empty active selection; the handler decides between hiding and
			// unhiding.
			new DelegateAction("Edit.HideUnhideSelected", "&Hide/Unhide Selected", hideGroup, activeSelectionNotEmpty, 
				HideUnhideSelected) { ToolbarText = "Hide/Unhide", Shortcut = Keys.H };
			new DelegateAction("Edit.HideUnselected", "Hide Unselected", hideGroup, canHideUnselected, HideUnselected)
				{ToolbarText = "Unselected", Description = "Hide all entities that aren't selected.", Shortcut = Keys.H | Keys.Shift};
			new DelegateAction("Edit.UnhideAll", "&Unhide All", hideGroup, canUnhide, UnhideAll)
				{ToolbarText = "All", Shortcut = Keys.U};
			new DelegateAction("Edit.UnhideByName", "Unhide By Name", hideGroup, canUnhide, UnhideByName)
				{ToolbarText = "By Name", Shortcut = Keys.U | Keys.Shift, UsingEllipses = true };

			ActionGroup displayHiddenGroup = new ActionGroup("Edit.DisplayHiddenGroup", "Display Hidden", hideGroup) {IsSeparated = true};
			new DelegateAction("Edit.DisplayHidden", "Display Hidden", displayHiddenGroup, null)
				{
					IsCheckable = true, Description = "Toggles whether hidden entities should be shown in the Scene Tree and Graph View.",
					CheckedCondition = displayHidden
				};

			// Freeze group
			ActionGroup freezeGroup = new ActionGroup("Edit.FreezeGroup", "Freezing", "Edit;EditMain") {IsSubMenu = true};									
			new DelegateAction("Edit.FreezeSel", "&Freeze/Unfreeze Selected", freezeGroup, activeSelectionNotEmpty, 
				FreezeSelected) { Shortcut = Keys.F | Keys.Control };
			new DelegateAction("Edit.FreezeUnsel", "Freeze/Unfreeze &Unselected", freezeGroup, notAllEntitiesInActiveSelection, 
				FreezeUnselected) { Shortcut = Keys.F | Keys.Shift };
			new DelegateAction("Edit.UnfreezeAll", "Unfreeze &All", freezeGroup, canUnfreeze, UnfreezeAll) { 
				Shortcut = Keys.F | Keys.Shift | Keys.Control };
			new DelegateAction("Edit.UnfreezeByName", "Unfreeze &By Name", freezeGroup, canUnfreeze, 
				UnfreezeByName) { UsingEllipses = true };

			ActionGroup insertGroup = new ActionGroup("Edit.InsertGroup", "Insert", "Edit;EditMain") {IsSeparated = true};
			ActionGroup favGroup = new ActionGroup("Edit.FavoritesGroup", "Favorites", insertGroup);
			ActionGroup insertFavoriteGroup = new ActionGroup("Edit.FavoritesGroup.InsertFavoriteGroup", "Insert Favorite", favGroup)
				{IsSubMenu = true, IsSorted = true, SortGroupsAboveActions = true};
			new DelegateAction("Edit.InsertEditorGroup", "Editor &Group", insertFavoriteGroup, null, InsertEditorGroup)
				{Description = "Editor groups are groups to organize entities in the scene tree but doesn't render"};
			// Runs after the Insert and Favorites groups above have been created.
			Singleton<FavoritesManager>.Instance.CreateActions();

			ActionGroup graphviewGroup = new ActionGroup("Edit.GraphViewGroup", "Graph View", "Edit;EditMain") {IsSeparated = true};
			new DelegateAction("Edit.FindInGraphView", "Find in Graph View", graphviewGroup, existsInGraphView, FindInGraphView)
				{Shortcut = Keys.G | Keys.Control};
			new DelegateAction("Edit.ShowInGraphView", "Show in Graph View", graphviewGroup, canShowInGraphView, ShowInGraphView)
				{Shortcut = Keys.G | Keys.Shift};
			new DelegateAction("Edit.RemoveFromGraphView", "Remove from Graph View", graphviewGroup, existsInGraphView, RemoveFromGraphView);
			new DelegateAction("Edit.SetAsContextEntity", "Set As Context Entity", graphviewGroup, canSetAsContextEntity, SetAsContextEntity)
				{Description = Settings.Default.ToolTip_SetAsContextEntity};

			// Include files group
			ActionGroup includeFilesGroup = new ActionGroup("Edit.IncludeFilesGroup", "Include Files", "Edit;EditMain") { IsSubMenu = true};
			new DelegateAction("Edit.CreateIncludeFile", "Create Include File",
				includeFilesGroup, canCreateIncludeFileAtSelection, CreateIncludeFile) {UsingEllipses = true, Description = Settings.Default.ToolTip_CreateIncludeFile};
			new DelegateAction("Edit.MergeIncludeFile", "Merge Include File",
				includeFilesGroup, canMergeIncludeFileAtSelection, MergeIncludeFile) {UsingEllipses = true, Description = Settings.Default.ToolTip_DisposeIncludeFile};
			new DelegateAction("Edit.OpenIncludeFile", "Open Include File", includeFilesGroup, canOpenIncludeFileAtSelection, OpenIncludeFile);
			// Hidden from the menu, not just greyed out, while its condition is false.
			new DelegateAction("Edit.MakeIncludeFileNonSticky", "Make Include File Non-Sticky", includeFilesGroup, canMakeIncludeFileNonStickyAtSelection, MakeIncludeFileNonSticky) { HideWhenDisabled = true };

			// Template group
			ActionGroup templateGroup = new ActionGroup("Edit.TemplateGroup", "Templates", "Edit;EditMain")
				{ IsSubMenu = true, AllowLocalChanges = true };

			new DelegateAction("Edit.TogglePrivateTemplate", "Toggle Private Template", templateGroup, singleTemplateRootSelected, TogglePrivateTemplate)
			{ ToolbarText = "Toggle Private", Description = "Toggles if this template root is considered private (available in the resource view).", Shortcut = Keys.P | Keys.Control };

			// Bricks group
			ActionGroup bricksGroup = new ActionGroup("Edit.BricksGroup", "Bricks", editGroup) {IsSubMenu = true};
			// Unlike most groups, the Bricks group hangs only under editGroup, not EditMain.
			new DelegateAction("Edit.MoveToActiveBrick", "Move to active brick", bricksGroup, mainSelectionNotEmpty, MoveToActiveBrick)
			{ Shortcut = Keys.A | Keys.Alt };
			new DelegateAction("Edit.OverrideDeleteInActiveBrick", "Override-delete entity in active brick", bricksGroup, canOverrideDeleteInActiveBrick, OverrideDeleteInActiveBrick)
			{ Shortcut = Keys.Delete | Keys.Alt, HideWhenDisabled = true };
			new DelegateAction("Edit.OverrideRestoreInActiveBrick", "Restore override-deleted entity", bricksGroup, canOverrideDeleteRestore, OverrideDeleteRestore)
			{ Shortcut = Keys.Insert | Keys.Alt, HideWhenDisabled = true };

			// EntityTypeResourceActions group
			// This group is populated & dynamically created actions are added later on
			entityTypeResourceGroup = new ActionGroup("Edit.EntityTypeResourceGroup", "Entity Resource Actions", editGroup) {IsSubMenu = true, IsSeparated = true, AllowLocalChanges = true};

			// Debug group
			if (G2Application.Instance.GetApplicationOptionBool("enableDeveloperMode", false))
			{
				ActionGroup debugGroup = new ActionGroup("Edit.DebugGroup", "Debug", "Edit;EditMain") {IsSubMenu = true, IsSeparated = true};
				// The | operator enables the debug actions when either condition holds.
				anySingleEntitySelected = onlySceneNodeSelected | singleSelection;
				new DelegateAction("Edit.ShowEntityInDebugger", "Show Entity tree in debugger", debugGroup, anySingleEntitySelected, DebugEntity);
				new DelegateAction("Edit.ShowEntityDataInDebugger", "Show EntityData tree in debugger", debugGroup, anySingleEntitySelected, DebugEntityData);
			}
		}

		/// <summary>
		/// Adds Edit.Undo and Edit.Redo by name, so it must run after CreateActions has created
		/// them.
		/// </summary>
		private static void CreateToolbars()
		{
			ActionGroup undoGroup = new ActionGroup("Edit.UndoToolbar.UndoGroup", "",
				new ActionGroup("Edit.UndoToolbar", "", "MainToolbar")) {IsSeparated = true};
			undoGroup.AddAction("Edit.Undo");
			undoGroup.AddAction("Edit.Redo");
		}

		private static void ZoomSelected(Action a)
		{
			// The zoom handlers forward straight to the engine view; engine connection is ensured
			// by their conditions.
			MainForm.MainApplicationForm.EngineView.ZoomToSelected();
		}

		private static void ZoomAll(Action a)
		{
			MainForm.MainApplicationForm.EngineView.ZoomAll();
		}

		/// <summary>
		/// The graph-view constraint and the document modifiability check fold into one result. A
		/// refusal does nothing, with no dialog.
		/// </summary>
		private static void ShowInGraphView(Action a)
		{
			if (Scene != null)
			{
				var selection = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>();
				ConstraintResult result = EntityConstraints.CheckModifyShownInGraphViewConstraint(selection, true);
				result = Document.TryEnsureModifiable(result);
				if (result.IsAllowed)
				{
					CoreEntityCommands.ShowInGraph(selection);
				}
			}
		}

		private static void FindInGraphView(Action a)
		{
			domService.FindInGraphView(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().FirstOrDefault());
		}

		private static void RemoveFromGraphView(Action a)
		{
			if (Scene != null)
			{
				// The confirmation must pass before anything else happens.
				DialogQuestion question = new DialogQuestion("Remove entities from Graph View",
				                                             "Removing entities from graph view will also remove all active connection to and from them. Proceed anyway?",
				                                             new[] {"&Remove", DialogQuestion.Cancel}, "&Remove");
				// Ask returns the chosen button's index. Index 0 is "&Remove"; Cancel or any other
				// answer leaves the graph untouched.
				if (0 != Dialog.Ask(question)) return;
				var selection = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>();
				ConstraintResult result = EntityConstraints.CheckModifyShownInGraphViewConstraint(selection, false);
				result = Document.TryEnsureModifiable(result);
				if (result.IsAllowed)
				{
					CoreEntityCommands.RemoveFromGraph(selection);
				}
			}
		}

		/// <summary>
		/// The active selection is serialized to text. Passing true to SetDataObject keeps the data
		/// on the clipboard after the application exits.
		/// </summary>
		private static void CopySelection()
		{
			var copyData = GetCopyDataFromEntities(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>());
			try
			{
				Clipboard.SetDataObject(copyData, true);
			}
			catch (ExternalException ex)
			{
				Dialog.ShowError(string.Format("Copy failed expectantly due to COM error:\n {0}", ex));
			}
		}

		/// <summary>
		/// Joins entity paths with CRLF and no trailing separator. Example: two entities give
		/// "PathA\r\nPathB".
		/// </summary>
		private static void CopySelectionPath()
		{
			var pathString = new StringBuilder();
			int counter = 0;
			foreach (var entity in Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())
			{
				if (counter > 0)
				{
					pathString.Append("\r\n");
				}
				pathString.Append(entity.Path);
				counter++;
			}
			ClipboardUtil.SafeSetText(panelService.MainForm, pathString.ToString());
		}

		private static string GetCopyDataFromEntities(IEnumerable<Entity> entities)
		{
			return EntityCopyPasteData.Create(entities, CopyMethod.Copy, true).ToString();
		}

		/// <summary>
		/// Nothing is removed here. The Cut method travels inside the clipboard data, and paste
		/// later hands it to the paste constraint check and PasteInto.
		/// </summary>
		private static void CutSelection()
		{
			var copyData = GetCutDataFromEntities(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
			try
			{
				Clipboard.SetDataObject(copyData, true);
			}
			catch (ExternalException ex)
			{
				Dialog.ShowError(string.Format("Copy failed expectantly due to COM error:\n {0}", ex));
			}

		}

		private static string GetCutDataFromEntities(IEnumerable<Entity> entities)
		{
			return EntityCopyPasteData.Create(entities, CopyMethod.Cut, true).ToString();
		}

		private static void Paste()
		{
			if (CanPaste())
			{
				TryPasteIntoEntities();
			}
		}

		/// <summary>
		/// The clipboard is read again here, after CanPaste already read it once. Malformed XML or
		/// serialization failures end as a warning, not an exception.
		/// </summary>
		private static void TryPasteIntoEntities()
		{
			string xmlString = (string)ClipboardUtil.SafeGetData(panelService.MainForm, DataFormats.Text);
			if (EntityCopyPasteData.IsValidCopyPasteData(xmlString))
			{
				try
				{
					var pasteData = EntityCopyPasteData.FromString(xmlString);
					// After a successful paste, CopySelection replaces the clipboard with Copy
					// data of the active selection. Any Cut method on the clipboard is therefore
					// gone after one paste. An empty stored set also counts as success here.
					if (PasteEntityCopyPasteData(pasteData))
					{
						CopySelection();
					}
				}
				catch (XmlException)
				{
					Dialog.ShowWarning(string.Format("Cannot paste selection. Clipboard data is invalid."));
				}
				catch (SerializationException)
				{
					Dialog.ShowWarning(string.Format("Cannot paste selection. Clipboard data is invalid."));
				}
			}
		}

		/// <summary>
		/// Stored entities are resolved in the current scene. If every one is found and the
		/// disjoint main selection equals them, the source itself is selected and the copies go
		/// next to it. Otherwise the copies go under each selected entity, or under the context
		/// entity when nothing is selected. Returns false only when the constraint check refuses.
		/// </summary>
		private static bool PasteEntityCopyPasteData(EntityCopyPasteData entityCopyPasteData)
		{
			var selectedEntityData = entityCopyPasteData.GetEntityDataForStoredEntities(Scene);
			if (selectedEntityData.IsNullOrEmpty())
			{
				// Nothing from the data exists in this scene, so no constraint is checked and
				// nothing is pasted.
				return true;
			}

			HashSet<Entity> releventEntities = new HashSet<Entity>();
			bool foundAllEntities = true;

			foreach (EntityData entityData in selectedEntityData)
			{
				Entity entity = Scene.FindEntity(entityData.ID);
				if (entity != null)
				{
					releventEntities.Add(entity);
				}
				else
				{
					foundAllEntities = false;
				}
			}

			bool selectedEntitiesAreCopyPasteSource = false;
			// This set is used both for the comparison below and, in the else branch, directly as
			// the set of target parents.
			HashSet<Entity> entitiesForConstraintTest = Util.CreateDisjointEntitySet(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
			// Example: copy A and B and keep both selected, then paste; the sets match, so
			// duplicates appear beside A and B. With C also selected they differ, and copies go
			// under A, B and C.
			if (foundAllEntities && releventEntities.ContainsSameItems(entitiesForConstraintTest))
			{
				selectedEntitiesAreCopyPasteSource = true;
			}

			HashSet<Entity> targetParents;
			if (selectedEntitiesAreCopyPasteSource)
			{
				targetParents = new HashSet<Entity>();
				foreach (Entity selectedEntity in entitiesForConstraintTest)
				{
					// Each selected source must have a parent, since its parent becomes the paste
					// target.
					Base.G2Debug.Assert(selectedEntity.Parent != null);
					targetParents.Add(selectedEntity.Parent);
				}
			}
			else
			{
				// targetParents is the same set object as entitiesForConstraintTest, so adding the
				// context entity below changes both.
				targetParents = entitiesForConstraintTest;
				if (targetParents.IsEmpty())
				{
					targetParents.Add(Scene.ContextEntity);
				}
			}

			// The entities that would move are checked together with the copy method, so a cut and
			// a copy can be judged differently.
			var entitiesToMove = entityCopyPasteData.GetEntitiesToMove(Scene).ToArray();
			ConstraintResult result = DocumentActions.TryEnsureCanPasteEntities(targetParents, entitiesToMove, entityCopyPasteData.CopyMethod);

			if (!result.IsAllowed)
			{
				Dialog.ShowWarning(result.ErrorText);
				return false;
			}

			// The whole paste, including the new selection, sits between BeginCommand and
			// EndCommand under the name "Paste".
			CommandManager.BeginCommand("Paste");
			List<Entity> newEntities = new List<Entity>();
			if (selectedEntitiesAreCopyPasteSource)
			{
				// A null target is passed when pasting beside the selected source entities.
				newEntities.AddRange(entityCopyPasteData.PasteInto(Scene, null));
			}
			else
			{
				foreach (Entity targetParent in targetParents)
				{
					newEntities.AddRange(entityCopyPasteData.PasteInto(Scene, targetParent));
					// A cut pasted into several parents moves the entities only into the first
					// parent in the set's enumeration order. After each paste, the data is rebuilt
					// as Copy data from newEntities, which holds everything pasted so far.
					// Example: cut X with targets P and Q gives X moved under P and a copy of it
					// under Q.
					if (entityCopyPasteData.CopyMethod == CopyMethod.Cut && !targetParents.IsSingle())
					{
						entityCopyPasteData = EntityCopyPasteData.Create(newEntities, CopyMethod.Copy, true);
					}
				}
			}
			// The pasted entities become the selection inside the same command.
			CoreEntityCommands.SelectEntities(newEntities);
			CommandManager.EndCommand();
			return true;
		}

		private static bool CanPaste()
		{
			// Needs an open document and text on the clipboard, and the text must parse as
			// copy-paste data; otherwise Paste does nothing.
			if (Document != null && ClipboardUtil.SafeQuietContainsText(panelService.MainForm))
			{
				string xmlString = (string)ClipboardUtil.SafeGetData(panelService.MainForm, DataFormats.Text);
				return EntityCopyPasteData.IsValidCopyPasteData(xmlString);
			}
			return false;
		}

		/// <summary>
		/// Clone builds Copy data from the selection itself, so the clipboard is not touched.
		/// Because the stored entities equal the selection, the paste takes the beside-the-source
		/// path, and the boolean result is ignored.
		/// </summary>
		private static void CloneSelection()
		{
			HashSet<Entity> copySelection = Util.CreateDisjointEntitySet(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
			EntityCopyPasteData entityCopyPasteData = EntityCopyPasteData.Create(copySelection, CopyMethod.Copy, true);
			PasteEntityCopyPasteData(entityCopyPasteData);
		}

		private static void CloneSelectionNoChildren()
		{
			HashSet<Entity> copySelection = Util.CreateDisjointEntitySet(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
			// Identical to CloneSelection except for the false third argument to Create.
			EntityCopyPasteData entityCopyPasteData = EntityCopyPasteData.Create(copySelection, CopyMethod.Copy, false);
			PasteEntityCopyPasteData(entityCopyPasteData);
		}

		private static void DeleteSelection()
		{
			// The constraint check and the deletion share one composite command scope. Commit is
			// reached only after the check passed and the delete ran.
			using (CompositeCommandScope ccs = new CompositeCommandScope("Deleting entities"))
			{
				ConstraintResult result = DocumentActions.TryEnsureCanDeleteEntities(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>());

				if (!result.IsAllowed)
				{
					Dialog.ShowError(result.ErrorText);
					return;
				}

				// The selection is copied into a list before deleting, so the command receives a
				// fixed set of entities.
				CoreEntityCommands.DeleteEntities(Scene, Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().ToList());
				ccs.Commit();
			}
		}

		private static void AutoRenameSelection()
		{
			var selection = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>();
			ConstraintResult result = EntityConstraints.CheckChangeEntitiesConstraint(selection);
			// The current document comes from the workspace, the same source the Document property
			// uses.
			result = DisposableSingleton<Workspace.Workspace>.Instance.CurrentDocument.TryEnsureModifiable(result);
			if (!result.IsAllowed)
			{
				Dialog.ShowError(result.ErrorText);
				return;
			}

			// Runs only after both the change constraint and the document's modifiability allow
			// it; otherwise the error text is shown.
			CoreEntityCommands.AutoRenameEntitiesByType(selection);
		}

		private static void SelectNone(Action a)
		{
			CoreEntityCommands.SelectEntities(new Entity[0]);
		}

		/// <summary>
		/// Each root of the active brick is expanded by Util.SubTreeInSameBrick, and Scene
		/// instances are dropped from the result. Scene and ActiveBrick aren't null-checked here;
		/// activeBrickIsNotEmpty gates this action.
		/// </summary>
		private static void SelectEntitiesInActiveBrick(Action a)
		{
			var activeBrickRootEntities = Scene.ActiveBrick.RootEntities;
			var entitiesToSelect = activeBrickRootEntities.SelectMany(Util.SubTreeInSameBrick).Where(e=>!(e is Scene)).ToList();
			CoreEntityCommands.SelectEntities(entitiesToSelect);
		}

		private static void InvertSelection(Action a)
		{
			// A HashSet snapshot gives fast Contains calls, and it keeps the lazy inverse query
			// independent of the selection it is about to replace.
			HashSet<Entity> copySelection = new HashSet<Entity>(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
			CoreEntityCommands.SelectEntities(GetInverseSelection(copySelection));
		}

		private static IEnumerable<Entity> GetInverseSelection(ICollection<Entity> selectedEntities)
		{
			// Starts from SelectableEntities, so hidden and frozen entities never join an inverted
			// selection. Example: with A, hidden B and C, and A selected, the result is just C.
			return SelectableEntities.Where(entity => !selectedEntities.Contains(entity));
		}

		private static void SetAsContextEntity(Action a)
		{
			Entity entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().FirstOrDefault();
			if(entity != null)
			{ 
				CoreEntityCommands.SetContextEntity(entity);
			}
		}

		/// <summary>
		/// The conditions convert to bool here and are evaluated now. If any selected entity is
		/// visible, the whole selection plus children is hidden; a mixed selection is therefore
		/// hidden, not unhidden.
		/// </summary>
		private static void HideUnhideSelected(Action a)
		{	
			if (canHideSelected)
			{
				IEnumerable<Entity> entities = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>();
				entities = entities.ExpandToIncludeChildrenEntities();
				CoreEntityCommands.SetEditorHiddenState(entities, true);				
			}
			else if (canUnhideSelection)
			{
				IEnumerable<Entity> entities = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>();
				entities = entities.ExpandToIncludeChildrenEntities();
				CoreEntityCommands.SetEditorHiddenState(entities, false);
			}
		}

		private static void TogglePrivateTemplate(Action a)
		{
			// Single throws unless exactly one entity is active; singleTemplateRootSelected
			// guarantees that before the action can run.
			Entity entity = Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().Single();

			ConstraintResult result = TemplateFileConstraints.CheckChangeTemplateRootConstraint(entity);
			result = Document.TryEnsureModifiable(result);
			// A refused template-root change returns silently, without a dialog.
			if (!result.IsAllowed)
			{
				return;
			}

			var attributeOverrides = entity.EntityData.AttributeOverrides;
			var newOverrides = new MultiMap<string, string>(attributeOverrides);

			// Only the first PRIVATE value is compared, ignoring case. Example: "TRUE" counts as
			// private, so the toggle removes the key; a missing key or "no" leads to the value
			// "True".
			bool isPrivate = false;
			if (newOverrides.ContainsKey("PRIVATE"))
			{
				var stringValue = newOverrides["PRIVATE"].First();
				isPrivate = string.Compare("true", stringValue, StringComparison.InvariantCultureIgnoreCase) == 0;
			}

			isPrivate = !isPrivate;

			if (isPrivate)
			{
				newOverrides["PRIVATE"].Clear();
				newOverrides["PRIVATE"].Add("True");
			}
			else
			{
				newOverrides.Remove("PRIVATE");
			}

			// The new override map is applied in one command named "Toggle Private Attribute".
			CoreEntityCommands.SetEntityAttributeOverrides("Toggle Private Attribute", entity, newOverrides);
		}

		/// <summary>
		/// Hides every selectable unselected entity except those that are a selected entity or its
		/// ancestor, so the parents of the selection stay visible. Example: P with children S
		/// (selected) and T gives inverse {P, T}; P is an ancestor of S, so only T is hidden.
		/// </summary>
		private static void HideUnselected(Action a)
		{
			var activeSelection = new Set<Entity>(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>());
			var inverseSelection = new Set<Entity>(GetInverseSelection(activeSelection));
			var removeEntities = new Set<Entity>();
			foreach (Entity entity in inverseSelection)
			{
				if (activeSelection.Any(selection => entity.IsSelfOrAncestorOf(selection)))
				{
					removeEntities.Add(entity);
				}
			}
			// Removal happens in a second loop, so the set being enumerated above is never
			// modified during enumeration.
			foreach (Entity entity in removeEntities)
			{
				inverseSelection.Remove(entity);
			}

			CoreEntityCommands.SetEditorHiddenState(inverseSelection, true);
		}

		private static void UnhideAll(Action a)
		{
			// AllEntities depends on the view: with the graph view active, only the context
			// entity's children that are shown in the graph are unhidden.
			CoreEntityCommands.SetEditorHiddenState(AllEntities, false);
		}

		private static void UnhideByName(Action a)
		{
			HideStateActions.UnhideByName(Document);
		}

		private static void FreezeSelected(Action a)
		{
			// Switches the frozen state of the active selection instead of setting a fixed value.
			CoreEntityCommands.SwitchEditorFrozenState(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>());
		}

		/// <summary>
		/// If anything is frozen, the candidates are the frozen entities outside the expanded
		/// selection; otherwise they are the selectable unselected ones. Pruning then drops
		/// ancestors of the selection and any child whose parent is also a candidate not above the
		/// selection. Example: unfrozen P with child Q and a selected S gives {P, Q}, then Q is
		/// dropped and only P switches.
		/// </summary>
		private static void FreezeUnselected(Action a)
		{
			var selectedEntities = new Set<Entity>(Singleton<SelectionManager>.Instance.GetActiveSelection<Entity>().ExpandToIncludeChildrenEntities());
			var frozenEntities = new Set<Entity>(FrozenEntities);
			var entitiesToFreezeOrUnfreeze = new Set<Entity>();
			// frozenEntities only supplies the emptiness test; the loop below queries
			// FrozenEntities again.
			if (!frozenEntities.IsEmpty)
			{
				foreach (var entity in FrozenEntities.Where(entity => !selectedEntities.Contains(entity)))
				{
					entitiesToFreezeOrUnfreeze.Add(entity);
				}
			}
			else
			{
				entitiesToFreezeOrUnfreeze.AddRange(GetInverseSelection(selectedEntities));
			}
			var removeEntities = new List<Entity>();
			foreach (Entity entity in entitiesToFreezeOrUnfreeze)
			{
				if (ContainsUnder(entity, selectedEntities))
				{
					removeEntities.Add(entity);
				}
				else if (entitiesToFreezeOrUnfreeze.Contains(entity.Parent) && !ContainsUnder(entity.Parent, selectedEntities))
				{
					removeEntities.Add(entity);
				}
			}
			foreach (Entity entity in removeEntities)
			{
				entitiesToFreezeOrUnfreeze.Remove(entity);
			}

			CoreEntityCommands.SwitchEditorFrozenState(entitiesToFreezeOrUnfreeze);
		}

		private static bool ContainsUnder(Entity parent, IEnumerable<Entity> entities)
		{
			// True when parent is the same as, or an ancestor of, any entity in the set.
			return entities.Any(parent.IsSelfOrAncestorOf);
		}

		private static void UnfreezeAll(Action a)
		{
			// Uses the same view-dependent AllEntities as UnhideAll.
			CoreEntityCommands.SetEditorFrozenState(AllEntities, false);
		}

		private static void UnfreezeByName(Action a)
		{
			FrozenStateActions.UnfreezeByName(Document);
		}

		private static void InsertEditorGroup(Action a)
		{
			// Creates an EditorGroup entity in the active scope under the undo name "Insert
			// EditorGroup".
			EntityActions.CreateEntityInActiveScope("Insert EditorGroup",
				EntityActions.EDITOR_GROUP_TYPE_RESOURCE, "EditorGroup", true);
		}

		/// <summary>
		/// The include-file and brick handlers pass the current document to their action classes,
		/// which read the selection themselves.
		/// </summary>
		private static void CreateIncludeFile(Action a)
		{
			IncludeFileActions.CreateIncludeFileAtSelection(Document);
		}

		private static void OpenIncludeFile(Action a)
		{
			IncludeFileActions.OpenIncludeFileAtSelection(Document);
		}

		private static void MergeIncludeFile(Action a)
		{
			IncludeFileActions.MergeIncludeFileAtSelection(Document);
		}

		private static void MakeIncludeFileNonSticky(Action a)
		{
			IncludeFileActions.MakeIncludeFileNonStickyAtSelection(Document);
		}

		private static void MoveToActiveBrick(Action a)
		{
			BrickFileActions.MoveSelectedEntitiesToActiveBrick(Document);
		}

		private static void OverrideDeleteInActiveBrick(Action a)
		{
			BrickFileActions.OverrideDeleteSelectedEntitiesInActiveBrick(Document);
		}

		private static void OverrideDeleteRestore(Action a)
		{
			BrickFileActions.OverrideDeleteRestoreSelectedEntities(Document);
		}

		/// <summary>
		/// Each reference ID is resolved in the current scene, and IDs that resolve to null are
		/// dropped by ExceptNull before the list is filled.
		/// </summary>
		private static void FindReferencesFromSelection(Action a)
		{
			IEnumerable<EntityReferenceInfo> references;
			// The wait cursor stays up until the using block ends, around both the reference
			// search and the filling of the list.
			using (WaitCursor.Show())
			{
				references = Util.GetAllEntityReferencesFrom(Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
				AddEntitiesToAnEntityList((from entityRefInfo in references
				                          from entity in entityRefInfo.GetEntityReferences().Select(r => Scene.FindEntity(r))
				                          select entity).ExceptNull());
			}
		}

		private static void FindReferencesToSelection(Action a)
		{
			IEnumerable<EntityReferenceInfo> references;
			using (WaitCursor.Show())
			{
				// Searches the whole scene for references to the main selection and lists each
				// referring FromEntity.
				references = Util.GetAllEntityReferencesTo(Document.SceneEntity, Singleton<SelectionManager>.Instance.GetMainSelection<Entity>());
				AddEntitiesToAnEntityList(from entityRefInfo in references
				                          select entityRefInfo.FromEntity);
			}
		}

		private static void DebugEntity(Action a)
		{
			// With nothing in the main selection, the scene root is shown instead.
			if (Scene != null)
			{
				Entity entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().FirstOrDefault();
				if (entity != null)
				{
					entity.ShowGraphInDebugger();
				}
				else
				{
					((Entity)Scene).ShowGraphInDebugger();
				}
			}
		}

		private static void DebugEntityData(Action a)
		{
			if (Scene != null)
			{
				var entity = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>().FirstOrDefault();
				if (entity != null)
				{
					entity.EntityData.ShowGraphInDebugger();
				}
				else
				{
					Scene.EntityData.ShowGraphInDebugger();
				}
			}
		}

		/// <summary>
		/// The Highlight list is cleared first, so each search replaces earlier results, and then
		/// its window is activated.
		/// </summary>
		private static void AddEntitiesToAnEntityList(IEnumerable<Entity> entities)
		{
			Singleton<EntityListManager>.Instance.Clear((int) EntityListType.Highlight);
			Singleton<EntityListManager>.Instance.AddEntities((int) EntityListType.Highlight, entities);
			Singleton<EntityListWindowManager>.Instance.ActivateWindow((int) EntityListType.Highlight);
		}
		
		#region Private Evaluation Functions
		/// <summary>
		/// Read on every access, so handlers always follow the document that is current at the
		/// time.
		/// </summary>
		private static EntityDocument Document
		{
			get { return DisposableSingleton<Workspace.Workspace>.Instance.CurrentDocument; }
		}

		private static Scene Scene
		{
			// CurrentDocument isn't null-checked here, so the Scene != null tests in handlers only
			// cover a document without a scene.
			get { return DisposableSingleton<Workspace.Workspace>.Instance.CurrentDocument.SceneEntity; }
		}

		/// <summary>
		/// With the graph view active, only the context entity's direct children shown in the graph
		/// count; otherwise it is the whole tree except the scene root. Inverting, hiding, freezing
		/// and unhiding all use this.
		/// </summary>
		private static IEnumerable<Entity> AllEntities
		{
			get
			{
				if (MainForm.MainApplicationForm.GraphView.IsActive)
				{
					return Scene.ContextEntity.Children.Where(entity => entity.ShownInGraph);
				}
				return Scene.AllEntitiesRecursive.Where(entity => entity != Scene);
			}
		}

		private static IEnumerable<Entity> SelectableEntities
		{
			get
			{
				// Excludes frozen and hidden entities; selection inversion and hiding use this.
				return AllEntities.Where(entity => !entity.IsFrozen && !entity.IsHidden);
			}
		}

		private static IEnumerable<Entity> FrozenEntities
		{
			get { return AllEntities.Where(entity => entity.IsFrozen); }
		}

		/// <summary>
		/// Entities without a type resource are skipped. Duplicates are not removed: two selected
		/// entities of the same type yield the same IDs twice.
		/// </summary>
		private static IEnumerable<ResourceID> GetSelectedTypeResourceIDs()
		{
			foreach (Entity entity in Singleton<SelectionManager>.Instance.GetMainSelection<Entity>())
			{
				if (entity.TypeResource != null)
				{
					foreach (ResourceID typeResID in AspectUtil.GetTypeList(entity.TypeResource, false))
					{
						yield return typeResID;
					}
				}
			}
		}
		
		#endregion
	}
}
