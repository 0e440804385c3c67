/*
 * Builds and wires the editor's engine-view commands. Initialize stores the owning EngineView,
 * creates the enablement conditions, then builds the toolbar, context-menu and keyboard-shortcut
 * action groups, whose handlers pass checked states and tags back to that view. Mode actions carry
 * an EditMode tag and view-direction actions a StandardViews tag, and handlers cast Tag back to
 * pick their target. Four shortcuts are swapped whenever the camera-control option changes, so the
 * event subscription made in Initialize must be undone by Uninitialize. ApplyEngineViewSettings
 * syncs toolbar state from engine settings under a scope flag that stops handlers writing those
 * values back to the view.
 */
using System;
using ClipboardUtil = RENNOTIX.Tools.G2Utility.ClipboardUtil;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.ActionBindings;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Action = RENNOTIX.Tools.ActionSystem.Action;
using StandardViews = RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.StandardViews;
using AxisConstraints = RENNOTIX.ToolsBase.Model.Engine.EngineControlCommands.AxisConstraints;


namespace RENNOTIX.Tools.Editor.Views.Engine
{
	/// <summary>
	/// All state lives in static fields, so every handler acts on whichever EngineView was last
	/// passed to Initialize.
	/// </summary>
	static class EngineViewActions
	{
		/// <summary>
		///     Initialize what views has to be initialized for all group in EngineViewActions.
		/// </summary>
		public static void Initialize(EngineView owner)
		{
			// Stored first because the builders called next bind handlers to this instance, for
			// example engineView.CycleManipulators and new SnappingCondition(engineView).
			engineView = owner;

			// Conditions must exist before actions, because BuildToolbar passes
			// StandardManipulatorsEnabled, CustomManipulatorsEnabled and SelectionNotEmpty as
			// enablement conditions; if created later they would still be null there.
			CreateConditions();
			CreateActions();

			EngineUserOptions.Instance.CameraControlType.ValueChanged += EngineUserOptions_CameraControlType_ValueChanged;
			// Runs after CreateActions because it writes Shortcut on manipulateAction, moveAction,
			// rotateAction and snapToggleAction, which are assigned in BuildToolbar; it also
			// overrides the default keys set there with those of the current scheme.
			UpdateKeyboardShortcuts();
		}

		public static void Uninitialize()
		{
			// Only detaches the option handler; the action groups built in Initialize are left in
			// place.
			EngineUserOptions.Instance.CameraControlType.ValueChanged -= EngineUserOptions_CameraControlType_ValueChanged;
		}

		private static void EngineUserOptions_CameraControlType_ValueChanged(CameraControlType newValue, CameraControlType oldValue)
		{
			UpdateKeyboardShortcuts();
		}

		/// <summary>
		/// Maps the camera-control scheme to shortcuts for the four scheme-dependent actions. Under
		/// G2 the keys equal the defaults set in BuildToolbar (B, X, C, R); under Legacy
		/// manipulate, move, rotate and snap become Q, W, R and S. An unknown value raises a debug
		/// failure and leaves the current shortcuts unchanged.
		/// </summary>
		private static void UpdateKeyboardShortcuts()
		{
			switch (EngineUserOptions.Instance.CameraControlType.Value)
			{
				case CameraControlType.G2:
					manipulateAction.Shortcut = Keys.B;
					moveAction.Shortcut = Keys.X;
					rotateAction.Shortcut = Keys.C;
					snapToggleAction.Shortcut = Keys.R;
					break;
				case CameraControlType.Legacy:
					manipulateAction.Shortcut = Keys.Q;
					moveAction.Shortcut = Keys.W;
					rotateAction.Shortcut = Keys.R;
					snapToggleAction.Shortcut = Keys.S;
					break;
				default:
					G2Debug.Fail("Unknown camera control scheme {0}", EngineUserOptions.Instance.CameraControlType);
					break;
			}
		}

		/// <summary>
		/// Root group; ToolbarActions, ContextActions and the shortcut group are all created as its
		/// children in CreateActions.
		/// </summary>
		public static ActionGroup Actions { get; private set; }

		/// <summary>
		///     Toolbar of EngineView.
		/// </summary>
		public static ActionGroup ToolbarActions { get; private set; }

		/// <summary>
		///     Put action in EngineViewControl ContextMenus.
		/// </summary>		
		public static ActionGroup ContextActions { get; private set; }


		/// <summary>
		/// The checked states of these three actions are read together by AxisConstraintChanged to
		/// build the axis mask; X and Y start checked, Z unchecked.
		/// </summary>
		public static DelegateAction AxisXAction { get; private set; }
		public static DelegateAction AxisYAction { get; private set; }
		public static DelegateAction AxisZAction { get; private set; }
		public static DelegateAction PhysicsManipulateModeEnabledAction { get; private set; }
		
		public static Action CrossingSelectionAction { get; private set; }
		

		/// <summary>
		/// Searches the mode group in order for the action whose Tag equals mode; the type check
		/// skips actions without an EditMode tag. If none matches it raises a debug failure and
		/// returns null, so callers must handle null. For example, EditMode.Measure returns the
		/// Measure Tool action created in BuildToolbar.
		/// </summary>
		public static Action GetEditModeAction(EditMode mode)
		{
			foreach (Action item in modeGroup.Actions)
				if ((item.Tag != null) && (item.Tag is EditMode) && ((EditMode) item.Tag == mode))
					return item;
			G2Debug.Fail("Action not found for EditMode {0}", mode);
			return null;
		}

		/// <summary>
		/// Both start true; StandardManipulatorsEnabled gates the move, rotate and align tools,
		/// while CustomManipulatorsEnabled gates the manipulate tool together with
		/// SelectionNotEmpty.
		/// </summary>
		public static SimpleCondition StandardManipulatorsEnabled { get; private set; }
		public static SimpleCondition CustomManipulatorsEnabled { get; private set; }
		public static Condition SelectionNotEmpty { get; private set; }

		/// <summary>
		/// Pushes engine settings into toolbar state. While the scope flag is set, SwitchWordLocal
		/// and ToggleSnapping skip calling the view, so the values read from settings are not
		/// written straight back to it.
		/// </summary>
		public static void ApplyEngineViewSettings(EngineControllerSettings settings)
		{
			using (updatingFromSettings.Set())
			{
				// One toggle stands for both kinds of snapping, so it shows checked only when both
				// are on; angle snapping on with position snapping off gives unchecked.
				snapToggleAction.Checked = settings.AngleSnappingEnabled && settings.PositionSnappingEnabled;
				worldLocalAction.Checked = settings.TransformationMode == TransformationMode.Global;
				// Called directly to refresh the World/Local caption for the new checked state;
				// the flag set above keeps it from calling SetGlobalMode.
				SwitchWordLocal(worldLocalAction);
			}
		}
		#region Actions Section

		static void CreateActions()
		{
			Actions = new ActionGroup("EngineView");
			// Both child groups are parented to Actions, with an empty second argument.
			ToolbarActions = new ActionGroup("EngineView.Toolbar", "", Actions);
			ContextActions = new ActionGroup("EngineView.ContextMenu", "", Actions);

			BuildToolbar();
			BuildContextMenu();
			// The shortcut group points at target actions by name, such as EngineView.MoveTool,
			// which BuildToolbar creates.
			CreateShortcutActions();

		}

		static void CreateConditions()
		{
			StandardManipulatorsEnabled = new SimpleCondition(null, true);
			CustomManipulatorsEnabled = new SimpleCondition(null, true);
			// Fetched by name from the global ActionManager instead of being created here.
			SelectionNotEmpty = ActionManager.Instance.GetCondition("SelectionNotEmpty");
		}

		static void CreateShortcutActions()
		{
			keyActions = new ActionGroup("EngineView.Shortcuts", "", Actions);

			// Each ShortcutAction binds one more key to an action registered under another name,
			// for example Delete to "Edit.Delete" and M to the move tool.
			new ShortcutAction("EngineView.Delete", Keys.Delete, "Edit.Delete", keyActions);
			new ShortcutAction("EngineView.MoveTool2", Keys.M, "EngineView.MoveTool", keyActions);
			new ShortcutAction("EngineView.LockSelection", Keys.Space, "Edit.LockSelection", keyActions);
			new ShortcutAction("EngineView.FindInGraphView", Keys.G, "Edit.FindInGraphView", keyActions);

			DelegateAction action1 = new DelegateAction("EngineView.CycleManipulators", "Cycle available Manipulators", keyActions, null, engineView.CycleManipulators);
			action1.Shortcut = Keys.Tab;

			// Wrapped in a lambda that ignores the action argument, unlike the other handlers,
			// which are passed as method groups.
			DelegateAction action2 = new DelegateAction("EngineView.CyclePlaneAxisConstraints", "Cycle PlaneAxis Constraints", keyActions, null,
				(act) => engineView.CyclePlaneAxisConstraints());
			action2.Shortcut = Keys.F8;

			DelegateAction action3 = new DelegateAction("EngineView.ViewOrthogonal", "Set to Orthogonal", keyActions, null, engineView.SetOrthogonalView);
			action3.Shortcut = Keys.O;

			DelegateAction action4 = new DelegateAction("EngineView.ViewPerspective", "Set to Perspective", keyActions, null, engineView.SetPerspectiveView);
			action4.Shortcut = Keys.P;

            var roomsAction = new DelegateAction("EngineView.ToggleRoomsEnabled", "Toggle rooms enabled", keyActions, null, engineView.ToggleRoomsEnabled);
            // Modifiers are combined with the key by bitwise OR; Control+R here is a different
            // chord from the plain R used by the snap toggle under the G2 scheme.
            roomsAction.Shortcut = Keys.R | Keys.Control;

			var fullscreenAction = new DelegateAction("EngineView.ToggleFullscreen", "Toggle fullscreen", keyActions, null, engineView.ToggleFullscreen);
			fullscreenAction.Shortcut = Keys.F12 | Keys.Shift;
		}

		static void BuildToolbar()
		{
            // Radio group of the six edit-mode actions below. Each one is tagged with its EditMode
            // so that ActivateTool and GetEditModeAction can recover it; Select starts checked.
            modeGroup = new ActionGroup("EngineView.ModeGroup", "Modes", ToolbarActions);
			modeGroup.IsSeparated = true;
			modeGroup.IsRadioGroup = true;
			DelegateAction selectTool = new DelegateAction("EngineView.SelectTool", "Select Tool", modeGroup, null, ActivateTool);
			selectTool.Image = EditorActionImages.ToolSelect;
			selectTool.Tag = EditMode.Select;
			selectTool.IsCheckable = true;
			selectTool.Checked = true;

			DelegateAction moveTool = new DelegateAction("EngineView.MoveTool", "Move Tool", modeGroup, StandardManipulatorsEnabled, ActivateTool);
			moveTool.Image = EditorActionImages.ToolMove;
			moveTool.Tag = EditMode.Move;
			moveTool.IsCheckable = true;
			moveTool.Shortcut = Keys.X;
			// Kept in a field so that UpdateKeyboardShortcuts can replace the X shortcut when the
			// scheme changes; the rotate, manipulate and snap actions are kept the same way.
			moveAction = moveTool;

			DelegateAction rotateTool = new DelegateAction("EngineView.RotateTool", "Rotate Tool", modeGroup, StandardManipulatorsEnabled, ActivateTool);
			rotateTool.Image = EditorActionImages.ToolRotate;
			rotateTool.Tag = EditMode.Rotate;
			rotateTool.IsCheckable = true;
			rotateTool.Shortcut = Keys.C;
			rotateTool.Description = "Hold J to select a vertex to rotate around";
			rotateAction = rotateTool;

			DelegateAction alignTool = new DelegateAction("EngineView.AlignTool", "Align Tool", modeGroup, StandardManipulatorsEnabled, ActivateTool);
			alignTool.Image = EditorActionImages.ToolAlign;
			alignTool.Tag = EditMode.Align;
			alignTool.IsCheckable = true;
			alignTool.Shortcut = Keys.V;
			alignTool.Description = "Easily position and align object to surfaces and other objects\nHold Alt key to align to surface normal\nHold Ctrl key to align to pivots";

			// Manipulate is enabled only when the selection is not empty and custom manipulators
			// are allowed.
			Condition cond = CompoundCondition.AND(SelectionNotEmpty, CustomManipulatorsEnabled);
			DelegateAction manipulateTool = new DelegateAction("EngineView.ManipulateTool", "Manipulate Tool", modeGroup, cond, ActivateTool);
			manipulateTool.Image = EditorActionImages.ToolManipulate;
			manipulateTool.Tag = EditMode.Manipulate;
			manipulateTool.IsCheckable = true;
			manipulateTool.Shortcut = Keys.B;
			manipulateTool.Description = "Provides custom manipulators for a number of different entities";
			manipulateAction = manipulateTool;

			DelegateAction measureTool = new DelegateAction("EngineView.MeasureTool", "Measure Tool", modeGroup, null, ActivateTool);
			measureTool.Image = EditorActionImages.Ruler;
			measureTool.Tag = EditMode.Measure;
			measureTool.IsCheckable = true;
			measureTool.Shortcut = Keys.M;
			measureTool.Description = "Measurement tool\nHold Shift key to measure along surface normal";


			ActionGroup physicsToolsGroup = new ActionGroup("EngineView.PhysicsToolsGroup", "", ToolbarActions);
			// The handler receives the action and passes its checked state to the view as the
			// physics manipulate mode on/off.
			DelegateAction physicsToolsAction = new DelegateAction("EngineView.PhysicsManipulateMode", "Physics Tool", physicsToolsGroup, true,
				null, SwitchPhysicsManipulateMode);
			physicsToolsAction.Image = EditorActionImages.ToolPhysics;
			physicsToolsAction.Description = "Enables manipulation of physic objects and identification of collision\nPress 1 to activate drag and throw\nPress 2 to push\nPress 3 to pull\nPress 4 to apply impulse\nPress 5 to simulate gunshots\nPress 6 for identifying collision";
			physicsToolsAction.Checked = false;
			physicsToolsAction.Shortcut = Keys.N;
			PhysicsManipulateModeEnabledAction = physicsToolsAction;

			ActionGroup systemGroup = new ActionGroup("EngineView.System", "", ToolbarActions);
			systemGroup.IsSeparated = true;
			DelegateAction worldLocal = new DelegateAction("EngineView.WorldLocal", "World", systemGroup, true,
				null, SwitchWordLocal);
			worldLocal.Description = "Toggles World and Local Transformation";
			worldLocal.Checked = true;
			worldLocalAction = worldLocal;

			ActionGroup axisGroup = new ActionGroup("EngineView.AxisConstraintsGroup", "", ToolbarActions);
			axisGroup.IsSeparated = true;
			// All three axis actions share AxisConstraintChanged, which rebuilds the whole mask
			// from their checked states instead of toggling a single bit.
			DelegateAction X = new DelegateAction("EngineView.AxisX", "X", axisGroup, null, AxisConstraintChanged);
			X.IsCheckable = true;
			X.Checked = true;
			X.Description = "Toggles X Transform Axis";
			X.Shortcut = Keys.F5;
			AxisXAction = X;

			DelegateAction Y = new DelegateAction("EngineView.AxisY", "Y", axisGroup, null, AxisConstraintChanged);
			Y.IsCheckable = true;
			Y.Checked = true;
			Y.Description = "Toggles Y Transform Axis";
			Y.Shortcut = Keys.F6;
			AxisYAction = Y;

			DelegateAction Z = new DelegateAction("EngineView.AxisZ", "Z", axisGroup, null, AxisConstraintChanged);
			Z.IsCheckable = true;
			Z.Checked = false;
			Z.Description = "Toggles Z Transform Axis";
			Z.Shortcut = Keys.F7;
			AxisZAction = Z;

			ActionGroup selGroup = new ActionGroup("EngineView.TBSelectionGroup", "", ToolbarActions);
			selGroup.IsSeparated = true;
			// Adds the existing "Edit.LockSelection" action by name, next to the
			// crossing-selection toggle.
			selGroup.AddAction("Edit.LockSelection");
			DelegateAction crossingSelection = new DelegateAction("EngineView.CrossingSelection", "Crossing Selection", selGroup, true, null, SwitchCrossingSelection);
			crossingSelection.Description = "Toggles Window / Crossing Selection Modes";
			crossingSelection.Image = EditorActionImages.Crossing;
			crossingSelection.Checked = true;
			CrossingSelectionAction = crossingSelection;

			ActionGroup snapGroup = new ActionGroup("EngineView.SnapGroup", "Snap", ToolbarActions);
			snapGroup.IsSeparated = true;
			DelegateAction snapToggle = new DelegateAction("EngineView.SnapToggle", "Snapping", snapGroup, true, null, ToggleSnapping);
			snapToggle.Checked = false;
			snapToggle.Image = EditorActionImages.Snap;
			snapToggle.Description = "Toggles snapping. Both position and angle";
			snapToggle.Shortcut = Keys.R;
			snapToggle.IsUserOperationStackIgnored = true;
			// Besides its handler, the checked state is also bound to a SnappingCondition over the
			// view.
			snapToggle.CheckedCondition = new SnappingCondition(engineView);
			snapToggleAction = snapToggle;

			DelegateAction snapSettings = new DelegateAction("EngineView.SnapSettings", "Snap Settings", snapGroup, null,
				MainForm.MainApplicationForm.ShowSnapSettingsView);
			snapSettings.Image = EditorActionImages.SnapSettings;

			// The toolbar group is attached to the global "Main" group, and the view menu and
			// Engine menu to the "Engine" group below, so these actions also appear in shared
			// menus outside the engine view.
			ActionManager.Instance.GetGroup("Main").InsertAction(ToolbarActions);

			ActionGroup viewGroup = new ActionGroup("EngineView.ViewMenu", "");
			viewGroup.IsSeparated = true;
			ActionManager.Instance.GetGroup("Engine").AddAction(viewGroup, true);

			// The play, pause and cycle actions in this menu are enabled only while
			// EngineConnectedCondition holds.
			DelegateAction togglePlayMode = new DelegateAction("EngineView.TogglePlayMode", "Toggle Play/Stop Mode", viewGroup,
				EngineConnectedCondition.Instance, engineView.TogglePlayMode);
			togglePlayMode.Shortcut = Keys.F12;

			new DelegateAction("EngineView.TogglePause", "Toggle Pause Mode", viewGroup,
				EngineConnectedCondition.Instance, engineView.TogglePause);


			DelegateAction cycleActiveViewport = new DelegateAction("EngineView.CycleActiveViewport", "Cycle Active Viewport", viewGroup,
				EngineConnectedCondition.Instance, MainForm.MainApplicationForm.ViewportController.CycleActiveViewport);
			cycleActiveViewport.Shortcut = Keys.LButton | Keys.Space | Keys.ShiftKey | Keys.Control;

			DelegateAction cycleActiveCamera = new DelegateAction("EngineView.CycleActiveCamera", "Cycle Active Camera", viewGroup,
				EngineConnectedCondition.Instance, engineView.CycleCameraSelectedInDropdown);
			cycleActiveCamera.Shortcut = Keys.RButton | Keys.Space | Keys.ShiftKey | Keys.Control;

			DelegateAction cycleActivePostfilter = new DelegateAction("EngineView.CycleActivePostfilter", "Cycle Active Postfilter", viewGroup,
				EngineConnectedCondition.Instance, engineView.CycleActivePostfilter);
			cycleActivePostfilter.Shortcut = Keys.LButton | Keys.RButton | Keys.Space | Keys.ShiftKey | Keys.Control;

			DelegateAction cycleEditorFocus = new DelegateAction("EngineView.CycleEditorFocus", "Cycle Editor Focus", viewGroup,
				EngineConnectedCondition.Instance, engineView.CycleEditorFocus);
			cycleEditorFocus.Shortcut = Keys.MButton | Keys.Space | Keys.ShiftKey | Keys.Control;

			DelegateAction toggleDebug9 = new DelegateAction("EngineView.ToggleDebug9", "Toggle Debug9", viewGroup,
				EngineConnectedCondition.Instance, engineView.ToggleDebug9);
			toggleDebug9.Shortcut = Keys.LButton | Keys.MButton | Keys.Space | Keys.ShiftKey | Keys.Control;

			ActionGroup eyeGroup = new ActionGroup("EngineView.ActiveCameraPositionGroup", "Active Camera Position", viewGroup);
			eyeGroup.IsSubMenu = true;
			eyeGroup.Image = EditorActionImages.Eye;

            // The six view-direction actions share SetOrthogonalView; each one's Tag holds the
            // StandardViews value that the handler passes on.
            DelegateAction viewTop = new DelegateAction("EngineView.ViewTop", "Set to Top", eyeGroup, EngineConnectedCondition.Instance, SetOrthogonalView);
			viewTop.Shortcut = Keys.T;
            viewTop.Tag = StandardViews.Top;

            DelegateAction viewLeft = new DelegateAction("EngineView.ViewLeft", "Set to Left", eyeGroup, EngineConnectedCondition.Instance, SetOrthogonalView);
			viewLeft.Shortcut = Keys.L;
            viewLeft.Tag = StandardViews.Left;

            DelegateAction viewRight = new DelegateAction("EngineView.ViewRight", "Set to Right", eyeGroup, EngineConnectedCondition.Instance, SetOrthogonalView);
			viewRight.Shortcut = Keys.I;
            viewRight.Tag = StandardViews.Right;

            DelegateAction viewBottom = new DelegateAction("EngineView.ViewBottom", "Set to Bottom", eyeGroup, EngineConnectedCondition.Instance, SetOrthogonalView);
			viewBottom.Shortcut = Keys.B;
            viewBottom.Tag = StandardViews.Bottom;

            DelegateAction viewFront = new DelegateAction("EngineView.ViewFront", "Set to Front", eyeGroup, EngineConnectedCondition.Instance, SetOrthogonalView);
			viewFront.Shortcut = Keys.F;
            viewFront.Tag = StandardViews.Front;

            DelegateAction viewBack = new DelegateAction("EngineView.ViewBack", "Set to Back", eyeGroup, EngineConnectedCondition.Instance, SetOrthogonalView);
			viewBack.Shortcut = Keys.K;
            viewBack.Tag = StandardViews.Back;

			ActionGroup viewPasteGroup = new ActionGroup("EngineView.ViewCopyPaste", "Copy/Paste", eyeGroup);
			viewPasteGroup.IsSeparated = true;

			// Copy and Paste exchange the camera transform as text through the Matrix43 type
			// converter.
			DelegateAction copyActiveCameraPosition = new DelegateAction("EngineView.CopyActiveCameraPosition", "Copy", viewPasteGroup, EngineConnectedCondition.Instance,
				CopyActiveCameraPosition);

			DelegateAction pasteActiveCameraPosition = new DelegateAction("EngineView.PasteActiveCameraPosition", "Paste", viewPasteGroup, EngineConnectedCondition.Instance,
				PasteActiveCameraPosition);

			ActionGroup movieCaptureGroup = new ActionGroup("EngineView.MovieCapture", "Movie Capturing", ToolbarActions);
			movieCaptureGroup.IsSeparated = true;

			// Enabled only while the editor's play mode is not stopped; its checked state goes to
			// OnMovieCaptureModeEnabledChanged.
			DelegateAction captureAction = new DelegateAction("EngineView.EnableMovieCaptureMode", "Enable Movie Capture Mode",
				movieCaptureGroup, EditorPlayModeNotStoppedCondition.Instance, ToggleMovieCaptureMode);
			captureAction.IsCheckable = true;
			captureAction.Description = "Instructs the engine to render only a certain number of frames per second and slows down game time so that no simulation step remains unrendered";
			captureAction.Image = EditorActionImages.Camera;

			ActionGroup engineMenu = new ActionGroup("EngineView.Engine", "Engine");
			engineMenu.IsSeparated = true;
			engineMenu.Image = EditorActionImages.Engine;
			engineMenu.ToolbarText = "Engine";

			DelegateAction reconnectEngine = new DelegateAction("EngineView.ReconnectEngine", "Reconnect Engine", engineMenu,
				null, engineView.ReconnectActiveEngine);
			reconnectEngine.Shortcut = Keys.F11;
			reconnectEngine.Image = EditorActionImages.Connect;

			DelegateAction disconnectEngine = new DelegateAction("EngineView.DisconnectEngine", "Disconnect Engine", engineMenu,
				EngineConnectedCondition.Instance, engineView.DisconnectActiveEngine);
			disconnectEngine.Shortcut = Keys.F11 | Keys.Shift;
			disconnectEngine.Image = EditorActionImages.Cancel;

			DelegateAction resetEngine = new DelegateAction("EngineView.ResetEngine", "Reset Engine", engineMenu,
				EngineConnectedCondition.Instance, engineView.Action_ResetEngine);
			resetEngine.Image = EditorActionImages.Reset;

			DelegateAction restartLevel = new DelegateAction("EngineView.RestartLevel", "Restart Level", engineMenu,
				EditorPlayModeNotStoppedCondition.Instance, engineView.Action_RestartLevel);
			restartLevel.Shortcut = Keys.F22;

			DelegateAction interceptPinConnons = new DelegateAction("EngineView.InterceptPinConnections", "Enable Signal Log", "", true, Condition.True, null);
			interceptPinConnons.Image = EditorActionImages.Log;
			interceptPinConnons.Description = "Must be enabled to recieve any pin signals in the log.";
			// The checked state follows the view's InterceptPinConnections condition; no handler
			// is bound to this action.
			interceptPinConnons.CheckedCondition = engineView.InterceptPinConnections;
			ActionGroup engineGroup = ActionManager.Instance.GetGroup("Engine");
			// engineMenu is inserted into the "Engine" group here, after all of its items have
			// been created.
			engineGroup.InsertAction(engineMenu);
		}

		static void BuildContextMenu()
		{
			// The context menu reuses groups registered elsewhere, added by name and shown in this
			// order.
			ContextActions.AddAction("Edit.CopyGroup");
			ContextActions.AddAction("Edit.RenameGroup");
			ContextActions.AddAction("Edit.FavoritesGroup");
			ContextActions.AddAction("Edit.SelectionGroup");
			ContextActions.AddAction("Edit.FindReferencesGroup");
			ContextActions.AddAction("Edit.HideGroup");
			ContextActions.AddAction("Edit.FreezeGroup");
			ContextActions.AddAction("Edit.GraphViewGroup");
			ContextActions.AddAction("Edit.ZoomGroup");
			ContextActions.AddAction("Edit.EntityTypeResourceGroup");
		}
		static void ActivateTool(Action a)
		{
			// The Tag cast holds for all six mode actions, because each one was given an EditMode
			// Tag in BuildToolbar.
			engineView.EditMode = (EditMode) a.Tag;
		}

		static void SwitchWordLocal(Action a)
		{
            // The caption shows the current mode: checked means World and unchecked means Local.
            a.DisplayName = a.Checked ? "World" : "Local";
			if (!updatingFromSettings)
				engineView.SetGlobalMode(a.Checked);
		}

		/// <summary>
		/// Example: X and Y checked with Z unchecked gives X | Y, the starting state; all three
		/// unchecked gives None.
		/// </summary>
		static void AxisConstraintChanged()
		{
			AxisConstraints constrain = AxisConstraints.None;
			constrain |= AxisXAction.Checked ? AxisConstraints.X : AxisConstraints.None;
			constrain |= AxisYAction.Checked ? AxisConstraints.Y : AxisConstraints.None;
			constrain |= AxisZAction.Checked ? AxisConstraints.Z : AxisConstraints.None;
			engineView.SetAxisConstraints(constrain);
		}

		static void SwitchPhysicsManipulateMode(Action a)
		{
			engineView.SetPhysicsManipulateMode(a.Checked);
		}

		static void SwitchCrossingSelection(Action a)
		{
			engineView.SetCrossingSelection(a.Checked);
		}

		/// <summary>
		/// Move and angle snapping both follow the one toggle; both calls are skipped while
		/// settings are being applied.
		/// </summary>
		static void ToggleSnapping(Action a)
		{
			if (!updatingFromSettings)
			{
				engineView.SetMoveSnapping(a.Checked);
				engineView.SetAngleSnapping(a.Checked);
			}
		}

		static void SetOrthogonalView(Action a)
		{
            // Goes through the engine collection, not through EngineView.SetOrthogonalView, which
            // is the handler bound to O; for example, Tag Top switches the view to top.
            engineView.Engines.ChangeToStandardOrthogonalView((StandardViews)a.Tag);
		}

		static void CopyActiveCameraPosition()
		{
			IEngineService es = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			// Looks up the engine service on every call and reads the main camera world transform
			// of the active engine.
			Matrix43 xAxis = es.ActiveEngine.Camera.MainActiveCameraWorldTransform;

			// Don't copy identity matrix, because so we can
			// paste it again
			if (xAxis.VeryCloseTo(Matrix43.Identity))
			{
				Dialog.ShowError("Cannot copy active camera position.");
				return;
			}

			// ConvertToString produces text that PasteActiveCameraPosition parses back with the
			// same converter.
			TypeConverter converter = TypeConverters.GetTypeConverter(typeof(Matrix43));
			ClipboardUtil.SafeSetText(engineView, converter.ConvertToString(xAxis));
		}

		static void PasteActiveCameraPosition()
		{
			TypeConverter converter = TypeConverters.GetTypeConverter(typeof(Matrix43));

			// Reads the clipboard quietly; a null result (no text) ends the paste without a
			// message.
			string clipboardText = ClipboardUtil.SafeQuietGetText(engineView, null);
			if (clipboardText == null)
				return;

			// Only use first line of text. Lua string does for instance contain "\n{ok...".
			clipboardText = clipboardText.Split('\n').FirstOrDefault();
			if (clipboardText == null)
				return;

			Matrix43 xAxis;
			try
			{
				// Only FormatException is caught; any other converter exception propagates to the
				// caller.
				xAxis = (Matrix43) converter.ConvertFromString(clipboardText);
			}
			catch (FormatException e)
			{
				// Example: a 250-character line is cut to its first 200 characters plus "...", so
				// 203 characters appear in the warning.
				const int maxTextChars = 200;
				if (clipboardText.Length > maxTextChars)
				{
					clipboardText = clipboardText.Substring(0, maxTextChars);
					clipboardText += "...";
				}

				Dialog.ShowWarning(string.Format("Error pasting camera position. The following text is not a valid camera position:\n{0}", clipboardText));
				return;
			}

			IEngineService es = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			// Assigning the parsed matrix moves the main active camera of the active engine.
			es.ActiveEngine.Camera.MainActiveCameraWorldTransform = xAxis;
		}

		static void ToggleMovieCaptureMode(Action a)
		{
			engineView.OnMovieCaptureModeEnabledChanged(a.Checked);
		}
		#endregion

		/// <summary>
		/// Shared by every handler; null until Initialize runs.
		/// </summary>
		static EngineView engineView = null;

		static ActionSystem.Action manipulateAction;
		static ActionSystem.Action moveAction;
		static ActionSystem.Action rotateAction;

		static ActionGroup keyActions;
		static ActionGroup modeGroup;
		static ActionSystem.Action snapToggleAction;
		static ActionSystem.Action worldLocalAction;

		
		/// <summary>
		/// Set for the scope of the using block in ApplyEngineViewSettings, and read by
		/// SwitchWordLocal and ToggleSnapping.
		/// </summary>
		static readonly RENNOTIX.Tools.G2Utility.ScopeFlag updatingFromSettings = new RENNOTIX.Tools.G2Utility.ScopeFlag();
		
	}    
}
