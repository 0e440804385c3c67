/*
 * Hosts the editor's engine viewport as a dockable tool window. It connects the active engine to
 * an embedded panel, places that panel below two toolbars and an optional reconnect banner, and
 * forwards toolbar, keyboard and drag-and-drop input to the engine controller list. Engine events
 * come back through handlers that update action check states, the frame colour, the selection and
 * the document, and some are raised again as this view's own events. SetDocument swaps the
 * per-document and per-scene subscriptions and stops play before doing so. Manipulator
 * availability is recomputed from the main selection and edit constraints, and settings are stored
 * both per user and per scene.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Xceed.DockingWindows;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Favorites;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;

using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.Conditions;

using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.EntityCommands;

using KeyboardFocusTracker = RENNOTIX.ToolsBase.Controls.KeyboardFocusTracker;
using HelpTopic = RENNOTIX.Tools.G2Utility.WikiHelp.HelpTopic;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Apps.Editor.Model.UserOptions;
using Action = RENNOTIX.Tools.ActionSystem.Action;
using Progress = RENNOTIX.Base.Model.Progress.Progress;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
/// <summary>
/// Implements IMessageFilter so it can swallow the system-menu key while focused. As a keyboard
/// shortcut scope it only reports key-down events, which are routed to the engine view actions.
/// </summary>
internal class EngineView : ToolWindow, IEntityCreator, IUserCustomizable, IKeyboardShortcutScope, IMessageFilter, IHasHelpTopics
{
	/// <summary>
	/// Raised with null event arguments at the end of LoadSettings, after the passive engine list
	/// has been replaced and its unnamed entries patched.
	/// </summary>
	public event EventHandler PassiveEnginesSettingsChanged;

	/// <summary>
	/// These events are raised again from engine controller property changes picked up by
	/// changeList, passing the current value from engineControllerList or its Snapping object.
	/// </summary>
	public event AxisUpdateHandler AxisEnabledUpdated;
	public event CrossingSelectionChangedHandler CrossingSelectionEnabledChanged;
	public event AngleSnappingEnabledChangedHandler AngleSnappingEnabledChanged;
	public event AngleSnappingIncrementChangedHandler AngleSnappingIncrementChanged;
	public event MoveSnappingEnabledChangedHandler MoveSnappingEnabledChanged;
	public event RelatedPropertyChangesHandler PropertyChangesBeginning;
	public event RelatedPropertyChangesHandler PropertyChangesEnded;
	public event EditModeChangedHandler EditModeChanged;

	private System.ComponentModel.IContainer components;
	private EnginePanel enginePanel;
	private EngineViewToolbar engineToolbar;
	/// <summary>
	/// Banner shown while the active engine is disconnected; when it is visible,
	/// GetEnginePanelBounds moves the engine panel down by the banner's height.
	/// </summary>
	private Panel reconnectPanel;
	private Label label1;
	private Button btnReconnect;
	private ToolStripEx actionsToolbar;

	/// <summary>
	/// Colour of the 2-pixel frame painted in OnPaint. UpdateBackColor sets it to maroon while the
	/// active engine is disconnected, to the default colour while the engine has focus, and to the
	/// inactive grey otherwise.
	/// </summary>
	private Color frameColor = defaultFrameColor;

	/// <summary>
	/// Persisted under "EngineView/InterceptPinConnections"; each change is pushed to the current
	/// resync manager by interceptPinConnections_Changed.
	/// </summary>
	private readonly SimpleCondition interceptPinConnections = new SimpleCondition(null);
	public SimpleCondition InterceptPinConnections { get { return interceptPinConnections; } }

	/// <summary>
	/// Starting value for the snap-increment combo box, 5 by default; LoadSettings replaces it when
	/// the setting exists.
	/// </summary>
	private float snapAngleIncrement = 5;
	/// <summary>
	/// Initial text of the movie-capture FPS box, 15 by default and replaced by LoadSettings when
	/// the setting exists.
	/// </summary>
	private int movieCpatureDesiredFPS = 15;

	/// <summary>
	/// Null until LoadSettings runs, so LoadSettings must come before
	/// ConnectActiveAndAutoConnectedPassiveEngines or SaveSettings, which read its engine list.
	/// </summary>
	private PassiveEnginesSettings settings;
	public PassiveEnginesSettings PassiveEnginesSettings { get { return settings; } }

	private readonly ViewportController viewportController;
	private readonly EngineControllerList engineControllerList;
	/// <summary>
	/// Handed to the active engine in the constructor; SetDocument keeps its Scene in step with the
	/// current document.
	/// </summary>
	private readonly ManipulatorProvider manipulatorProvider = new ManipulatorProvider();

	/// <summary>
	/// Null until SetDocument is called; CurrentScene returns null while it is unset.
	/// </summary>
	private EntityDocument document;
	
	/// <summary>
	/// Held for the whole disconnect-and-connect sequence in ReconnectActiveEngine. It blocks
	/// re-entry, and OnEngineConnectionChanged reads it so the NotConnected event caused by the
	/// deliberate disconnect does not bring up the reconnect banner.
	/// </summary>
	private readonly ScopeFlag isReconnecting = new ScopeFlag();

	/// <summary>
	/// Maps each attached entity file to the root entities it had when it was attached.
	/// DetachEntityFile therefore clears read-only flags for those same roots even after the file's
	/// RootEntities have changed.
	/// </summary>
	private readonly MultiMap<EntityFile, Entity> entityFiles = new MultiMap<EntityFile, Entity>();

	/// <summary>
	/// Subscriptions to engine controller properties built by CreateChangeHandlerList. StopScene
	/// briefly removes and re-adds its PlayMode entry.
	/// </summary>
	private readonly PropertyChangeHandlerList changeList;
	/// <summary>
	/// Holds the document's MainResource subscription; it is added and removed together with the
	/// other document handlers.
	/// </summary>
	private readonly PropertyChangeHandlerList changeHandlers = new PropertyChangeHandlerList();
	private readonly IUserSettingsService userSettingsService;
	private readonly IMaterialEditorService materialEditorService;
	private readonly IGBufferPickingService gbufferPickingService;

	/// <summary>
	/// Assigned only after the ReadyForUserOptions handler is attached. The handler reads this
	/// field when it runs, so an earlier invocation would register null.
	/// </summary>
	private readonly EngineViewUserOptions userOptions;

	/// <summary>
	/// Current viewport sizing mode. The plain UpdateEnginePanelBounds overload and OnResize lay
	/// out the panel from it.
	/// </summary>
	private ViewportSize enginePanelSize;
	/// <summary>
	/// Holds the panel's client size from before SetEnginePanelSizeOverride; it is non-null exactly
	/// while an override is active.
	/// </summary>
	private Size? oldEnginePanelSize;

	/// <summary>
	/// Condition on a single main-selection entity with property-change notification; its evaluator
	/// re-runs EvaluateManipulatorStates and always reports true.
	/// </summary>
	private readonly SelectionCondition selectionEntityModified;

	/// <summary>
	/// Compared against the lowercased protocol name of each dropped resource ID in
	/// ValidateEntityTypeProtocols.
	/// </summary>
	static readonly string[] allowedEntityTypeProtocols = new string[] { "assembly", "modules" };
	static readonly Color defaultFrameColor = Color.Chocolate;
	static readonly Color defaultFrameInactiveColor = Color.Gray;
	/// <summary>
	/// Focus changes go through this object rather than calling UpdateBackColor directly; its
	/// Invoked event is wired to UpdateBackColor in the constructor.
	/// </summary>
	private FloodProtectedDelegate colorUpdateLimiter;

	/// <summary>
	/// The combo box and the two FPS items are created only when the actions toolbar is registered,
	/// and stay null before that; SaveSettings checks for this.
	/// </summary>
	private ToolStripComboBox snapAngleIncrementCombo;
	private ToolStripTextBox movieCaptureDesiredFPSTextBox;
	private ToolStripLabel movieCaptureDesiredFPSLabel;

	/// <summary>
	/// Releases what the constructor hooked up. The message filter is removed because Application
	/// keeps a reference to every registered filter, and the engine is disconnected before it is
	/// detached from the panel and before its provider and handlers are cleared.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			Application.RemoveMessageFilter(this);
			DisposableUtil.DisposeAndNull(ref colorUpdateLimiter);
			engineControllerList.Connection.Disconnect();
			engineControllerList.DisconnectActiveEngineFromControl();
			changeList.Clear();
			EngineViewActions.Uninitialize();
			KeyboardFocusTracker.OverridingKeyboardFocus -= KeyboardFocusTracker_OverridingKeyboardFocus;
			engineControllerList.ActiveEngine.ManipulatorProvider = null;
			engineControllerList.ActiveEngine.EditModeChanged -= OnEditModeChanged;
			engineControllerList.Connection.ActiveEngineConnectionChanged -= OnEngineConnectionChanged;
			engineControllerList.PropertyChangesBeginning -= OnPropertyChangesBeginning;
			engineControllerList.PropertyChangesEnded -= OnPropertyChangesEnded;
			userSettingsService.SceneSettingsSaving -= userSettingsService_SceneSettingsSaving;
			userSettingsService.SceneSettingsLoaded -= userSettingsService_SceneSettingsLoaded;

			if (components != null)
				components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the child controls. The engine panel gets no Dock or Anchor, so its position always
	/// comes from GetEnginePanelBounds through the UpdateEnginePanelBounds overloads; the reconnect
	/// banner starts hidden.
	/// </summary>
	private void InitializeComponent()
	{
		this.label1 = new Label();
		this.btnReconnect = new Button();
		this.reconnectPanel = new Panel();
		this.actionsToolbar = new ToolStripEx();
		this.enginePanel = new EnginePanel();
		this.reconnectPanel.SuspendLayout();
		this.SuspendLayout();
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		this.label1.ForeColor = Color.White;
		this.label1.Location = new Point(12, 9);
		this.label1.Name = "label1";
		this.label1.Size = new Size(160, 13);
		this.label1.TabIndex = 2;
		this.label1.Text = "Engine needs to reconnect";
		this.label1.TextAlign = ContentAlignment.MiddleCenter;
		// 
		// btnReconnect
		// 
		this.btnReconnect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.btnReconnect.BackColor = SystemColors.ButtonFace;
		this.btnReconnect.ForeColor = Color.Black;
		this.btnReconnect.FlatAppearance.BorderColor = SystemColors.ButtonFace;
		this.btnReconnect.FlatAppearance.BorderSize = 0;
		this.btnReconnect.FlatStyle = FlatStyle.Flat;
		this.btnReconnect.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
		this.btnReconnect.Location = new Point(908, 4);
		this.btnReconnect.Name = "btnReconnect";
		this.btnReconnect.Size = new Size(75, 23);
		this.btnReconnect.TabIndex = 3;
		this.btnReconnect.Text = "Reconnect";
		this.btnReconnect.UseVisualStyleBackColor = true;
		this.btnReconnect.Click += new EventHandler(this.btnReconnect_Click);
		// 
		// reconnectPanel
		// 
		this.reconnectPanel.BackColor = Color.Maroon;
		this.reconnectPanel.Controls.Add(this.label1);
		this.reconnectPanel.Controls.Add(this.btnReconnect);
		this.reconnectPanel.Dock = DockStyle.Top;
		this.reconnectPanel.Location = new Point(0, 25);
		this.reconnectPanel.Name = "reconnectPanel";
		this.reconnectPanel.Size = new Size(995, 32);
		this.reconnectPanel.TabIndex = 4;
		this.reconnectPanel.Visible = false;
		// 
		// actionsToolbar
		// 
		this.actionsToolbar.Location = new Point(0, 0);
		this.actionsToolbar.Name = "actionsToolbar";
		this.actionsToolbar.Size = new Size(995, 25);
		this.actionsToolbar.TabIndex = 5;
		this.actionsToolbar.Text = "toolStrip1";
		this.actionsToolbar.ClickThrough = true;
		// 
		// enginePanel
		// 
		this.enginePanel.BackColor = Color.Gray;
		this.enginePanel.Engine = null;
		this.enginePanel.Location = new Point(159, 104);
		this.enginePanel.Name = "enginePanel";
		this.enginePanel.Size = new Size(524, 316);
		this.enginePanel.TabIndex = 0;
		this.enginePanel.Resize += new EventHandler(this.enginePanel_Resize);
		// 
		// EngineView
		// 
		this.AllowDrop = true;
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.BackColor = Color.Gray;
		this.Controls.Add(this.enginePanel);
		this.Controls.Add(this.reconnectPanel);
		this.Controls.Add(this.actionsToolbar);
		this.Name = "EngineView";
		this.Size = new Size(995, 458);
		this.Text = "EngineView";
		this.reconnectPanel.ResumeLayout(false);
		this.reconnectPanel.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}


	#region Editor Manipulator Integration

	/// <summary>
	/// Construction order matters. The controls must exist before the engine is attached to
	/// enginePanel, changeList can only be built once engineControllerList is assigned, and actions
	/// and settings are set up before the first layout, which shows the reconnect banner until a
	/// connection succeeds.
	/// </summary>
	public EngineView(EngineControllerList engineControllerList, ViewportController viewportController) : base()
	{
		// Identifier used by the docking framework for this tool window.
		Key = "DockKey_EngineView";

		InitializeComponent();

		// Fixed help topics for the view itself; HelpTopics returns topics for the current
		// selection instead.
		Tag = new HelpTopic[] {
			new HelpTopic("Camera Controls"),
			new HelpTopic("Engine View"),
			new HelpTopic("Manipulators"),
			new HelpTopic("Measure_Tool"),
			new HelpTopic("Play Stop and Pause the Game"),
			new HelpTopic("Postfilters"),
			new HelpTopic("Viewport Settings"),
		};

		// Redirect the keyboard focus to this view while the engine window holds it:
		RENNOTIX.ToolsBase.Controls.KeyboardFocusTracker.OverridingKeyboardFocus += KeyboardFocusTracker_OverridingKeyboardFocus;

		// The engine toolbar is created here, not in InitializeComponent, and is docked to the top
		// after the other controls have been added.
		engineToolbar = new EngineViewToolbar()
		{
			Location = new Point(0, 0),
			Name = "engineTools",
			TabIndex = 1,
			Dock = DockStyle.Top,
			Text = "Engine Tools",
		};
		this.Controls.Add(engineToolbar);

		this.viewportController = viewportController;
		this.engineControllerList = engineControllerList;

		// The active engine is bound to the panel before it receives the manipulator provider and
		// its event subscriptions.
		engineControllerList.ConnectActiveEngineToControl(enginePanel);
		engineControllerList.ActiveEngine.ManipulatorProvider = manipulatorProvider;

		engineControllerList.ActiveEngine.EditModeChanged += OnEditModeChanged;
		// Passive and active connection changes share one handler, which uses engine.IsActive to
		// tell them apart.
		engineControllerList.Connection.PassiveEngineConnectionChanged += OnEngineConnectionChanged;
		engineControllerList.Connection.ActiveEngineConnectionChanged += OnEngineConnectionChanged;
		engineControllerList.PropertyChangesBeginning += OnPropertyChangesBeginning;
		engineControllerList.PropertyChangesEnded += OnPropertyChangesEnded;

		engineControllerList.DragDrop += OnDragDrop;
		engineControllerList.ResourcePicked += OnResourcePicked;
		engineControllerList.GBufferPicked += OnGBufferPicked;

		// CreateChangeHandlerList reads engineControllerList and its Snapping object, so it must
		// run after the field is assigned.
		changeList = CreateChangeHandlerList();

		engineControllerList.Selection.CloneSelection += OnCloneSelection;
		engineControllerList.RequestSceneReset += OnRequestSceneReset;

		userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
		userSettingsService.SceneSettingsSaving += userSettingsService_SceneSettingsSaving;
		userSettingsService.SceneSettingsLoaded += userSettingsService_SceneSettingsLoaded;

		// Registers the user options under the "EngineView." prefix whenever the options manager
		// is ready.
		DisposableSingleton<UserOptionsManager>.Instance.ReadyForUserOptions += 
			(registry) =>
			{
				registry.AddProperties("EngineView.", userOptions);
			};

		engineToolbar.Initialize(this);

		var domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
		domService.EditorStateChanged += domService_EditorStateChanged;

		materialEditorService = ServiceManager.Instance.GetServiceInstance<IMaterialEditorService>();
		gbufferPickingService = ServiceManager.Instance.GetServiceInstance<IGBufferPickingService>();

		// Created before any focus change can reach OnEngineFocusedChanged, which invokes it.
		colorUpdateLimiter = new FloodProtectedDelegate();
		colorUpdateLimiter.Invoked += UpdateBackColor;

		interceptPinConnections.Changed += interceptPinConnections_Changed;

		// Registers actions and the actions toolbar; InitActionsToolbar adds the snap and FPS
		// controls when the toolbar is registered.
		InitializeActions();
		ApplyEngineViewSettings();
		// Applies the scene-specific controller settings and restores the stored selection for the
		// scene currently open in the DOM service.
		LoadSceneSpecificSettings(domService.CurrentScene);
		UpdateTitle();

		this.userOptions = new EngineViewUserOptions(this);

		Application.AddMessageFilter(this);

		Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnMainSelectionChanged;

		// The lambda's return value is always true; its purpose is the call to
		// EvaluateManipulatorStates.
		this.selectionEntityModified = new SelectionCondition(null,
			"Main", SelectionCardinalityConstraint.Single,
			SelectionContentChangeMask.NotifyProperty,
			(scene) =>
			{
				EvaluateManipulatorStates();
				return true;
			});

		UpdateEnginePanelBounds(true);
	}

	/// <summary>
	/// Temporarily forces the panel to a given size; calls must be paired with
	/// ClearEnginePanelSizeOverride, and a second override without clearing trips the assert.
	/// </summary>
	public void SetEnginePanelSizeOverride(Size enginePanelSizeOverride)
	{
		G2Debug.Assert(!oldEnginePanelSize.HasValue, "An override is already set.");
		// The client size before the override is stored so ClearEnginePanelSizeOverride can put it
		// back.
		oldEnginePanelSize = enginePanel.ClientSize;
		UpdateEnginePanelBounds(enginePanelSizeOverride);
	}

	/// <summary>
	/// Restores the saved size as a fixed size; the next OnResize or SetEnginePanelSize lays the
	/// panel out from enginePanelSize again.
	/// </summary>
	public void ClearEnginePanelSizeOverride()
	{
		G2Debug.Assert(oldEnginePanelSize.HasValue, "No override set.");
		UpdateEnginePanelBounds(oldEnginePanelSize.Value);
		oldEnginePanelSize = null;
	}

	/// <summary>
	/// Records the new sizing mode. For a fixed size while the window state is Normal, it resizes
	/// the floating window until the maximum panel space equals the target. For any other case it
	/// only re-lays out the panel inside the current window.
	/// </summary>
	public void SetEnginePanelSize(ViewportSize newEnginePanelSize)
	{
		enginePanelSize = newEnginePanelSize;

		if (!ViewportSizeUtil.IsFixed(newEnginePanelSize) || State != ToolWindowState.Normal)
		{
			UpdateEnginePanelBounds();
			return;
		}

		// Note: This code would ideally make it possible to resize the engine viewport to a fixed size for each and every resolution. However
		// it appears that this the FloatingWindowBounds property is not precise below a certain resolution. In other words: Resizing the window
		// to a once valid size might not give you that size when you do c = FloatingWindowBounds afterwards. That's extremely annoying, not only
		// for this feature; it also causes issues when re-loading the editor window's layout.

		Size targetSize = ViewportSizeUtil.GetFixedSize(newEnginePanelSize);

		// Each pass grows or shrinks the floating window by the remaining difference. Example:
		// target 1280x720 with 1270x700 of panel space grows the window by 10x20; if that lands
		// exactly, the loop ends after one pass without a warning.
		const int maxIterations = 10;
		for (int i = 0; i < maxIterations; i++)
		{
			Size engineViewSize = GetMaxEnginePanelSize();
			Rectangle c = FloatingWindowBounds;
			FloatingWindowBounds = new Rectangle(c.Location, c.Size + (targetSize - engineViewSize));

			// Success is measured on the recomputed panel space, not on the bounds that were just
			// assigned.
			if (GetMaxEnginePanelSize() == targetSize)
			{
				if (i > 0)
					TraceSink.TraceWarning(GetType().Name, string.Format("Required {0} iterations to reach target size {1}x{2}.", i + 1, targetSize.Width, targetSize.Height));

				return;
			}
		}

		// Reached only when ten passes did not hit the target; the dialog reports the target, the
		// space reached and the panel's actual client size.
		Size actualFinalSize = GetMaxEnginePanelSize();
		Dialog.ShowWarning(FindForm(), string.Format("Unable to resize engine view to {0}x{1}; current size is {2}x{3}. Viewport size is {4}x{5}.",
			targetSize.Width, targetSize.Height,
			actualFinalSize.Width, actualFinalSize.Height,
			enginePanel.ClientSize.Width, enginePanel.ClientSize.Height));
	}

	/// <summary>
	/// Creates entities from dropped resource IDs and moves them so the first spatial one sits
	/// where the camera looks through the drop point. It returns an empty collection when the
	/// constraint check, the modifiability check, the ID extraction or the protocol check refuses.
	/// </summary>
	public IEnumerable<Entity> AddEntitiesWithOffset(DragEventArgs args, Entity parent, bool exposeInGraph)
	{
		/* The drag and drop coordinates are in the client space of the engine view. It should be noted that
		 * this space differs from the entity panel's client space: The engine panel's client space are down
		 * to the engine panel's child window and hence it allows for accurate mouse coordinates when comparet
		 * to the other relative coordinates in the engine context-menu.
		 */
		G2Debug.Assert(!InvokeRequired);

		// Uses the engine-aware create constraint, which also receives the active engine's
		// connection, and then lets the document try to make the parent modifiable.
		var result = EngineViewConstraints.CheckCreateEntityInEngineConstraint(parent, ((EngineController)engineControllerList.ActiveEngine).Connection, null);
		result = document.TryEnsureModifiable(result);
		if (!result.IsAllowed)
		{
			Dialog.ShowError(string.Format("Cannot create entity:\n{0}", result.ErrorText));
			return new List<Entity>();
		}
			 
		IEnumerable<ResourceID> ids = ResourceClipboardUtil.GetResourceIDsFromDataObject(args.Data);
		if (ids.IsEmpty())
			return new List<Entity>();

		// ValidateEntityTypeProtocols shows its own warning, so nothing more is reported here.
		if (!ValidateEntityTypeProtocols(ids)) return new Entity[] { };

		Point dragCoords = new Point(args.X, args.Y);

		IList<Entity> result2;

		// All creation and movement is grouped in one composite command, which commits only on the
		// normal path.
		using (var command = new CompositeCommandScope("Add Entities With Offset"))
		{
			// Only the first dropped ID is recorded as recently used.
			Singleton<FavoritesManager>.Instance.AddToRecent(ids.First());

			result2 = AuxillaryEntityCommands.CreateEntitiesFromResourceIDs(ids, parent, exposeInGraph);

			// Placement is driven by the first created entity; if that one is not spatial, every
			// entity keeps the transform it was created with.
			if (result2.Count > 0 && result2[0].IsSpatial)
			{
				// Brings the engine up to date with the newly created entities before asking it
				// for a placement relative to the camera.
				DisposableSingleton<Workspace.Workspace>.Instance.CurrentResyncManager.Resynchronize();

				Vector3 beforeWorld = ((Matrix43)result2[0].GetPropertyValue("m_mTransform")).Trans;

				// Find position in the engine window from where the camera is looking at the point to find depth and direction.
				Matrix43 afterWorld = engineControllerList.Camera.GetEntityInFrontOfCameraTransformOffset(result2[0], dragCoords.X, dragCoords.Y);

				// A zero matrix is how the camera query signals that it found no placement; the
				// drop is then abandoned with a warning.
				if (afterWorld.VeryCloseTo(Matrix43.Zero))
				{
					Dialog.ShowWarning(this, "It was not possible to place the entity in front of the camera," +
						" perhaps because there is currently no valid render destination.\n\nPlease select a valid camera and try again.");
					return new Entity[0];
				}

				// Every spatial entity is shifted by the same vector, which keeps their relative
				// layout. Example: first entity at (0,0,0) and placement at (5,2,-3) shifts each
				// spatial entity by (5,2,-3).
				Vector3 offset = afterWorld.Trans - beforeWorld;

				foreach (Entity c in result2.Where(entity => entity.IsSpatial))
				{
					afterWorld = (Matrix43)c.GetPropertyValue("m_mTransform");
					afterWorld.Trans = afterWorld.Trans + offset;
					c.SetPropertyValue("m_mTransform", afterWorld);
				}
			}

			command.Commit();
		}

		return result2;
	}

	/// <summary>
	/// Variant without a drop point: after the ID and protocol checks it records the first ID as
	/// recent and places the entities in front of the camera with error dialogs enabled.
	/// </summary>
	public IEnumerable<Entity> AddEntities(IDataObject data, Entity parent, bool exposeInGraph)
	{
		var ids = ResourceClipboardUtil.GetResourceIDsFromDataObject(data);
		if (ids.IsEmpty() || !ValidateEntityTypeProtocols(ids))
		{
			return new Entity[] { };
		}
		else
		{
			Singleton<FavoritesManager>.Instance.AddToRecent(ids.First());

			return AddEntitiesFromIDs(ids, parent, exposeInGraph, true);
		}
	}

	/// <summary>
	/// Uses the general create constraint rather than the engine one; failures show a dialog only
	/// when showDialog is true and return an empty list.
	/// </summary>
	public IEnumerable<Entity> AddEntitiesFromIDs(IEnumerable<ResourceID> ids,
			Entity parent, bool exposeInGraph, bool showDialog = false)
	{
		var result = EntityConstraints.CheckCreateEntityConstraint(parent, null);
		result = document.TryEnsureModifiable(result);
		if (!result.IsAllowed)
		{
			if (showDialog)
				Dialog.ShowError(result.ErrorText);
			return new List<Entity>();
		}

		// BeginCommand and EndCommand group creation and the camera move into one undoable step.
		CommandManager.BeginCommand("Add Entities");

		IList<Entity> result2 = AuxillaryEntityCommands.CreateEntitiesFromResourceIDs(ids, parent, exposeInGraph);

		MoveEntitiesToCamera(result2);

		CommandManager.EndCommand();

		return result2;
	}

	/// <summary>
	/// Moves a group of entities as a block so its centre lands 10 units in front of the default
	/// editor camera. The centre is the average translation of the entities that have a transform.
	/// </summary>
	public void MoveEntitiesToCamera(IList<Entity> entities)
	{
		int count = 0;
		Vector3 averagePos = new Vector3();
		// Find the middle of the group of entities
		foreach (Entity e in entities)
		{
			if (e.GetPropertyValue("m_mTransform") != null)
			{
				Matrix43 tform = (Matrix43)e.GetPropertyValue("m_mTransform");
				averagePos += tform.Trans;
				++count;
			}
		}
		// Math.Max keeps the divisor at least 1, so an empty list or one with no transforms leaves
		// the centre at the origin. Example: entities at (0,0,0) and (4,0,0) give a centre of
		// (2,0,0).
		averagePos *= (1.0f / Math.Max(count, 1));

		// Get the camera transform, and a focus point in the center a bit in front of it
		Matrix43 camTransform = engineControllerList.Camera.DefaultCameraWorldTransform;
		// The target point is 10 units along the negative Z axis of the camera transform. Example:
		// camera at (0,0,20) with Z axis (0,0,1) gives (0,0,10), so the offset for the pair above
		// is (-2,0,10).
		Vector3 camCenter = camTransform.Trans - camTransform.ZAxis * 10;

		// Compute offsets and transform for each entity so it moves to the desired spot
		using (var command = new CompositeCommandScope("Move Entities to Camera"))
		{
			foreach (Entity e in entities)
			{
				// An entity with no transform value starts from identity, so it ends up exactly at
				// the offset translation.
				Matrix43 oldWorldTransform = Matrix43.Identity;
				if (e.GetPropertyValue("m_mTransform") != null)
				{
					oldWorldTransform = (Matrix43)e.GetPropertyValue("m_mTransform");
				}


				Matrix43 offsetTransform = Matrix43.Identity;
				offsetTransform.Trans = camCenter - averagePos;
				if (e.TransformParent != null)
				{
					// The transformation offset has to be specified in the parent's coordinate system, so 
					// take that into account.
					Matrix43 parentTransform = (Matrix43)e.TransformParent.GetInitialPropertyValue("m_mTransform");
					// A world-space offset has to be expressed in the parent's space; the parent's
					// initial transform value is used for this.
					offsetTransform = offsetTransform * parentTransform.Inverse;
				}


				Matrix43 newWorldTransform = oldWorldTransform * offsetTransform;
				// Set through CoreEntityCommands so each change is recorded inside the surrounding
				// composite command.
				CoreEntityCommands.SetProperty(e, "m_mTransform", newWorldTransform);
			}
			command.Commit();
		}

	}

	/// <summary>
	/// Same as MoveEntitiesToCamera(IList<Entity> entities) but for a single entity.
	/// </summary>
	public void MoveEntityToCamera(Entity entity)
	{
		MoveEntitiesToCamera(new List<Entity>() { entity });
	}

	/// <summary>
	/// Zoom to fit camera view on all entities in the scene.
	/// </summary>
	public void ZoomAll()
	{
		// Does nothing while the active engine is not connected.
		if (((EngineController)engineControllerList.ActiveEngine).Connection.IsConnected)
		{
			engineControllerList.Camera.MoveCameraToAll();
		}
	}

	/// <summary>
	/// Get the camera entity that is currently selected in the dropdown.
	/// </summary>
	public Entity GetCameraSelectedInDropdown()
	{
		// Resolves the reference shown in the toolbar's camera dropdown against the current scene
		// and returns whatever FindEntity returns.
		Entity camera = CurrentScene.FindEntity(engineControllerList.Camera.EditorCameraDropdown);
		return camera;
	}

	/// <summary>
	/// Forces a repaint after disconnecting, since the engine no longer draws into the panel.
	/// </summary>
	public void DisconnectActiveEngine()
	{
		((EngineController)engineControllerList.ActiveEngine).Connection.Disconnect();

		// When disconnecting a still running engine the content is not redrawn to the display:
		enginePanel.Update();
	}

	/// <summary>
	/// Flips fullscreen on the engine controller list; the panel is only brought to the front and
	/// invalidated when fullscreen is turned on.
	/// </summary>
	public void ToggleFullscreen()
	{
		engineControllerList.FullscreenEnabled = !engineControllerList.FullscreenEnabled;
		if (engineControllerList.FullscreenEnabled)
		{
			// To avoid a user entering full-screen mode but never escaping to the editor we ensure that the engine viewport is in front of the editor window: 
			enginePanel.BringToFront();
			enginePanel.Invalidate();
		}
	}

	public int FullscreenMonitor
	{
		get { return engineControllerList.FullscreenMonitor; }
		set { engineControllerList.FullscreenMonitor = value; }
	}

	public bool FullscreenEnabled
	{
		// Layout events during InitializeComponent can reach this before the constructor assigns
		// engineControllerList, hence the null check.
		get { return engineControllerList != null && engineControllerList.FullscreenEnabled; }
	}

	/// <summary>
	/// True when the parent exposes an interface from the entity, exposes the entity itself, or has
	/// a property alias pointing at it. The entity must have a parent.
	/// </summary>
	public bool HasExposingsToParent(Entity entity)
	{
		Entity parent = entity.Parent;

		if (parent.HasExposedInterfaceFromChild(entity.Ref))
			return true;

		if (parent.ExposedEntities.Any(kv => kv.Value.entityID == entity.ID))
			return true;

		if (parent.PropertyAliases.Any(kv => kv.Value.EntityID == entity.ID))
			return true;

		return false;
	}

	#endregion
	#region Editor Action Methods

	/// <summary>
	/// Repeat count and previous key state are ignored; every key-down is offered to the engine
	/// view actions.
	/// </summary>
	public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
	{
		return HandleShortcutKey(keys);
	}

	/// <summary>
	/// Key-up events are never handled here, matching SupportedEvents, which only lists key-down.
	/// </summary>
	public bool HandleShortcutKeyUp(Keys keys)
	{
		return false;
	}

	public KeyboardShortcutScopeEventType SupportedEvents
	{
		get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
	}

	public bool HandleShortcutKey(Keys keys)
	{
		if (EngineViewActions.Actions.HandleShortcut(keys))
			return true;

		return false;
	}

	/// <summary>
	/// Reads per-view settings under the given prefix; each value keeps its current state when the
	/// setting is missing. The intercept flag comes from the user settings service's own store
	/// under a fixed key, not from the passed settings.
	/// </summary>
	public void LoadSettings(string prefix, IUserSettings userSettings)
	{
		bool interceptValue;
		if (!this.userSettingsService.UserSettings.TryGetSetting("EngineView/InterceptPinConnections", out interceptValue))
			interceptValue = false;

		this.interceptPinConnections.Value = interceptValue;

		float cameraSpeed;
		if (userSettings.TryGetSetting(prefix + "G2CameraSpeed", out cameraSpeed))
			this.engineControllerList.G2CameraSpeed = cameraSpeed;

		float loadedSnapAngleIncrement;
		if (userSettings.TryGetSetting(prefix + SNAP_ANGLE_INCREMENT_SETTING_ID, out loadedSnapAngleIncrement))
			snapAngleIncrement = loadedSnapAngleIncrement;
		int loadedMovieCaptureDesiredFPS;
		if (userSettings.TryGetSetting(prefix + MOVIE_CAPTURE_DESIRED_FPS_SETTING_ID, out loadedMovieCaptureDesiredFPS))
			movieCpatureDesiredFPS = loadedMovieCaptureDesiredFPS;

		// These overloads invoke the callback only when the setting is found.
		userSettings.TryGetSetting(prefix + ROOM_TRAVERSAL_WHILE_STOPPED_SETTING_ID,
			(bool value) =>
			{
				this.engineControllerList.RoomsEnabledWhileStopped = value;
			});
		userSettings.TryGetSetting(prefix + ROOM_TRAVERSAL_WHILE_NOT_STOPPED_SETTING_ID,
			(bool value) =>
			{
				this.engineControllerList.RoomsEnabledWhileNotStopped = value;
			});

		// Looks for the prefixed passive-engine list, then an unprefixed one, and finally starts
		// with an empty default.
		if (!userSettings.TryGetSetting(prefix + "PassiveEngines", out settings) &&
			!userSettings.TryGetSetting("PassiveEngines", out settings))
		{
			settings = new PassiveEnginesSettings();
		}

		// Entries without an id are named "Unnamed".
		foreach (PassiveEngineInfo info in settings.passiveEngineInfos)
		{
			if (info.id == null)
				info.id = "Unnamed";
		}

		if (PassiveEnginesSettingsChanged != null)
			PassiveEnginesSettingsChanged(this, null);
	}

	/// <summary>
	/// Hides the reconnect banner, then connects the active engine unless the application option
	/// StartActiveEngineManually is set. After that it connects every passive engine marked for
	/// auto-connect. Connection failures are traced rather than shown, and one failed passive
	/// engine does not stop the others.
	/// </summary>
	public void ConnectActiveAndAutoConnectedPassiveEngines()
	{
		UpdateEnginePanelBounds(false);

		if (!G2Application.Instance.GetApplicationOptionBool("StartActiveEngineManually", false))
		{
			try
			{
				this.engineControllerList.Connection.ConnectActive();
			}
			catch (EngineConnectionException ex)
			{
				TraceSink.TraceError("editor", "Unable to connect active server:\n{0}", ex);
			}
		}
		else
		{
			TraceSink.TraceInfo("editor", "Application option StartActiveEngineManually = true: Not starting active server (aka. active engine).");
		}

		foreach (PassiveEngineInfo info in settings.passiveEngineInfos)
		{
			if (info.autoConnect)
			{
				try
				{
					this.engineControllerList.Connection.ConnectPassive(info);
				}
				catch (EngineConnectionException ex)
				{
					TraceSink.TraceError("editor", "Unable to connect passive server {0}:\n{1}", info, ex);
				}
			}
		}
	}

	/// <summary>
	/// Writes the per-view settings under the prefix. The intercept flag uses the same fixed key
	/// that LoadSettings reads, and the snap and FPS values are saved only after their toolbar
	/// controls exist.
	/// </summary>
	public void SaveSettings(string prefix, IUserSettings userSettings)
	{
		userSettings.SetUserSetting("EngineView/InterceptPinConnections", this.interceptPinConnections.Value);
		userSettings.SetUserSetting(prefix + "G2CameraSpeed", this.engineControllerList.G2CameraSpeed);
		userSettings.SetUserSetting(prefix + ROOM_TRAVERSAL_WHILE_STOPPED_SETTING_ID, this.engineControllerList.RoomsEnabledWhileStopped);
		userSettings.SetUserSetting(prefix + ROOM_TRAVERSAL_WHILE_NOT_STOPPED_SETTING_ID, this.engineControllerList.RoomsEnabledWhileNotStopped);

		if (snapAngleIncrementCombo != null)
		{
			float incremenAngle;
			// Unparsable combo text is saved as 5.0.
			if (!float.TryParse(snapAngleIncrementCombo.Text, out incremenAngle))
				incremenAngle = 5.0f;

			userSettings.SetUserSetting(prefix + SNAP_ANGLE_INCREMENT_SETTING_ID, incremenAngle);
		}

		if (movieCaptureDesiredFPSTextBox != null)
		{
			// The initial 30 never reaches the settings: TryParse always assigns the out value,
			// and a failed parse is replaced by 15.
			int fps = 30;
			if (!int.TryParse(movieCaptureDesiredFPSTextBox.Text, out fps))
				fps = 15;

			userSettings.SetUserSetting(prefix + MOVIE_CAPTURE_DESIRED_FPS_SETTING_ID, fps);
		}

		// Also snapshots the engine controller settings into the settings service's store under
		// "EngineController".
		RetrieveEngineViewSettings();

		userSettings.SetUserSetting(prefix + "PassiveEngines", settings);
	}

	#endregion

	#region Settings

	private const bool SHOW_RECONNECT = true;
	private const bool HIDE_RECONNECT = false;

	/// <summary>
	/// Setting names appended to the prefix passed to LoadSettings and SaveSettings.
	/// </summary>
	const string ROOM_TRAVERSAL_WHILE_STOPPED_SETTING_ID = "IsRoomTraversalEnabledWhileStopped";
	const string ROOM_TRAVERSAL_WHILE_NOT_STOPPED_SETTING_ID = "IsRoomTraversalEnabledWhileNotStopped";
	const string SNAP_ANGLE_INCREMENT_SETTING_ID = "SnapAngleIncrement";
	const string MOVIE_CAPTURE_DESIRED_FPS_SETTING_ID = "MovieCaptureDesiredFPS";

	#endregion

	#region Engine Control Methods

	/// <summary>
	/// Reads and writes the active engine's edit mode; the setter asserts that a scene is loaded.
	/// </summary>
	internal EditMode EditMode
	{
		private get
		{
			return engineControllerList.ActiveEngine.EditMode;
		}

		set
		{
			G2Debug.Assert(CurrentScene != null, "Cannot set EditMode when scene is null");
			engineControllerList.ActiveEngine.EditMode = value;
		}
	}

	/// <summary>
	/// Swaps the document this view works on. Play is stopped first, and the old scene and document
	/// handlers are removed before the field changes, because CurrentScene is read through
	/// document. The new scene's handlers are added after the engine gets the new main resource and
	/// both camera dropdowns are reset to the default camera. A null value leaves the view with no
	/// scene and no error border.
	/// </summary>
	internal void SetDocument(EntityDocument value)
	{
		using (Progress.Start("EngineView setting document"))
		{
			StopScene();

			// Unplug old event handlers
			if (CurrentScene != null)
				RemoveSceneEventHandlers();

			if (document != null)
				RemoveDocumentHandlers();

			// Set new document
			document = value;

			engineToolbar.Scene = CurrentScene;
			manipulatorProvider.Scene = CurrentScene;

			// Plug in new document and scene event handlers
			if (document != null)
			{
				AddDocumentHandlers();

				engineControllerList.SceneResourceID = document.MainResource;

				engineControllerList.Camera.CameraSelectedInDropdownWhileStopped = EngineHelpers.DefaultCameraRef;
				engineControllerList.Camera.CameraSelectedInDropdownWhileNotStopped = EngineHelpers.DefaultCameraRef;
			}

			if (CurrentScene != null)
				AddSceneEventHandlers();


			// Recomputes manipulator availability for the new scene, or returns immediately when
			// there is none.
			EvaluateManipulatorStates();

			// Tell handlers about current scene status
			SceneIssuesChanged();
		}
	}

	#endregion
	#region Engine Console Methods

	/// <summary>
	/// Space taken by both toolbars; GetEnginePanelBounds uses the same sum as its top offset.
	/// </summary>
	internal int ToolbarHeight
	{
		get { return engineToolbar.Height + actionsToolbar.Height; }
	}

	internal ViewportController ViewportController
	{
		get { return viewportController; }
	}

	internal EngineControllerList Engines
	{
		get { return engineControllerList; }
	}

	#endregion
	#region Engine Action Methods

	internal void ActivateAndFocus()
	{
		Activate();
		Focus();
	}

	internal void ZoomToSelected()
	{
		engineControllerList.ZoomToSelected();
	}

	internal void MoveCameraToEntities(ReadOnlyCollection<EntityReference> entities)
	{
		engineControllerList.MoveCameraToEntities(entities);
	}

	internal void SetCrossingSelection(bool on)
	{
		engineControllerList.CrossingSelectionEnabled = on;
	}

	internal void SetSelectionLocked(bool locked)
	{
		engineControllerList.Selection.SelectionLocked = locked;
	}

	internal void SetGlobalMode(bool global)
	{
		engineControllerList.TransformationMode = global ? TransformationMode.Global : TransformationMode.Local;
	}

	internal void SetAxisConstraints(EngineControlCommands.AxisConstraints constraints)
	{
		engineControllerList.SetAxisConstraints(constraints);
	}

	internal void SetPhysicsManipulateMode(bool on)
	{
		engineControllerList.PhysicsManipulateModeEnabled = on;
	}

	internal void SetMoveSnapping(bool enabled)
	{
		engineControllerList.Snapping.PositionSnappingEnabled = enabled;
	}

	internal bool GetMoveSnapping()
	{
		return engineControllerList.Snapping.PositionSnappingEnabled;
	}

	internal void SetAngleSnapping(bool enabled)
	{
		engineControllerList.Snapping.AngleSnappingEnabled = enabled;
	}

	internal bool GetAngleSnapping()
	{
		return engineControllerList.Snapping.AngleSnappingEnabled;
	}

	internal void SetAngleSnappingIncrement(float value)
	{
		engineControllerList.Snapping.AngleSnappingIncrement = value;
	}

	internal void FocusEditorServerWindow()
	{
		enginePanel.FocusEditorServerWindow();
	}

	/// <summary>
	/// From Stopped it starts playing; from Playing or Paused it stops. In every case keyboard
	/// focus then goes to the engine window.
	/// </summary>
	internal void TogglePlayMode()
	{
		if (Engines.PlayMode == PlayMode.Stopped)
			Engines.PlayMode = PlayMode.Playing;
		else
			this.PlayMode = PlayMode.Stopped;

		FocusEditorServerWindow();
	}

	/// <summary>
	/// Switches between Playing and Paused only.
	/// </summary>
	internal void TogglePause()
	{
		// Pause toggle not valid if stopped:
		if (Engines.PlayMode == PlayMode.Stopped)
			return;

		Engines.PlayMode = Engines.PlayMode == PlayMode.Playing ? PlayMode.Paused : PlayMode.Playing;
		FocusEditorServerWindow();
	}

	/// <summary>
	/// Hides the banner, then disconnects the active engine if it is connected and connects it
	/// again, all inside the isReconnecting scope. Calls made while a reconnect is running return
	/// immediately.
	/// </summary>
	internal void ReconnectActiveEngine()
	{
		G2Debug.Assert(!InvokeRequired);

		if (isReconnecting)
			return;

		if (reconnectPanel.Visible)
			UpdateEnginePanelBounds(false);

		using (isReconnecting.Set())
		{
			if (((EngineController)engineControllerList.ActiveEngine).Connection.IsConnected)
				DisconnectActiveEngine();

			ConnectActiveEngine();
		}
	}

	internal void CycleCameraSelectedInDropdown()
	{
		engineToolbar.CycleCameraSelectedInDropdown();
	}

	internal void CycleActivePostfilter()
	{
		engineToolbar.CycleActivePostfilter();
	}

	internal void CycleEditorFocus()
	{
		engineToolbar.CycleEditorFocus();
	}

	internal void ToggleDebug9()
	{
		engineToolbar.ToggleDebug9(false);
	}

	internal void ToggleClothBindPose()
	{
		engineToolbar.ToggleClothBindPose();
	}

	internal void CycleManipulators()
	{
		engineControllerList.ActiveEngine.CycleManipulators();
	}

	internal void CyclePlaneAxisConstraints()
	{
		engineControllerList.CyclePlaneAxisConstraints();
	}

	internal void ToggleRoomsEnabled()
	{
		engineControllerList.RoomsEnabled = !engineControllerList.RoomsEnabled;
		engineToolbar.UpdateGUIFromDataModel();
	}

	internal void SetOrthogonalView()
	{
		engineControllerList.Camera.CameraProjectionTypePerspective = false;
		engineToolbar.UpdateGUIFromDataModel();
	}

	internal void SetPerspectiveView()
	{
		engineControllerList.Camera.CameraProjectionTypePerspective = true;
		engineToolbar.UpdateGUIFromDataModel();
	}

	/// <summary>
	/// Applies the movie-capture state to the engine. The FPS text is parsed (15 if unparsable),
	/// clamped to 15..3000 and written back, and the box is locked while capture is on. Without the
	/// box the limit is 30. The fixed time step is 1/fps scaled by min(fps/30, 1); for example 60
	/// gives 1/60 s, while 15 gives 1/15 × 0.5 = 1/30 s.
	/// </summary>
	internal void OnMovieCaptureModeEnabledChanged(bool isEnabled)
	{
		int desiredFPSLimit = 30;
		if (movieCaptureDesiredFPSTextBox != null)
		{
			movieCaptureDesiredFPSTextBox.Enabled = !isEnabled;

			int rv;
			if (!Int32.TryParse(movieCaptureDesiredFPSTextBox.Text, out rv))
				rv = 15;

			desiredFPSLimit = G2Math.Clamp(rv, 15, 3000);
			movieCaptureDesiredFPSTextBox.Text = desiredFPSLimit.ToString("0");
		}

		float fixedTimeStepFactor = Math.Min((float)desiredFPSLimit / 30.0f, 1.0f); // <-- 30.0f is the true max FPS that we want to record at

		// The numeric debug variables are sent whether capture is being enabled or disabled; only
		// the two enable flags follow isEnabled.
		engineControllerList.SetDebugVariable("MaxFPS", desiredFPSLimit);
		engineControllerList.SetDebugVariable("FixedGameTimeStepSeconds", 1.0f / desiredFPSLimit * fixedTimeStepFactor);
		engineControllerList.SetDebugVariable("EnableFPSLimiter", isEnabled ? 1 : 0);
		engineControllerList.SetDebugVariable("EnableFixedGameTimeStep", isEnabled ? 1 : 0);
	}

	/// <summary>
	/// Unchecks the movie-capture action and sends the disabled state to the engine; it is called
	/// when the active engine disconnects, a passive engine changes connection, or play stops.
	/// </summary>
	private void DisableMovieCaptureMode()
	{
		var movieCaptureModeAction = Singleton<ActionManager>.Instance.GetAction("EngineView.EnableMovieCaptureMode");
		G2Debug.Ensure(movieCaptureModeAction != null);
		movieCaptureModeAction.Checked = false;

		OnMovieCaptureModeEnabledChanged(false);
	}

	/// <summary>
	/// Resource IDs allow a copy, files from the shell allow a link, and anything else is refused.
	/// </summary>
	internal void ValidateDrag(DragEventArgs args)
	{
		if (args.Data.GetDataPresent(typeof(ResourceID)) || args.Data.GetDataPresent(typeof(List<ResourceID>)))
		{
			args.Effect = DragDropEffects.Copy;
		}
		else if (args.Data.GetDataPresent(DataFormats.FileDrop))
		{
			args.Effect = DragDropEffects.Link;
		}
		else
		{
			args.Effect = DragDropEffects.None;
		}

		return;
	}

	/// <summary>
	/// Handles a reset requested by the engine: stops play, resets all documents and then confirms
	/// completion to the engine, all inside a progress log.
	/// </summary>
	private void OnRequestSceneReset(IEngineController engine)
	{
		using (ProgressLogWindow.ShowIfHidden(this))
		using (Progress.Start("Resetting scene on request from engine"))
		{
			// This is the same use case as Action_ResetEngine.
			StopScene();
			DisposableSingleton<Workspace.Workspace>.Instance.ResetAllDocuments();

			engineControllerList.Scene.RequestSceneResetComplete();
		}
	}

	/// <summary>
	/// Play is stopped before the progress window opens; the reset itself runs inside it.
	/// </summary>
	internal void Action_ResetEngine()
	{
		StopScene();
		using (ProgressLogWindow.ShowIfHidden(this))
		using (Progress.Start("Resetting scene"))
		{
			DisposableSingleton<Workspace.Workspace>.Instance.ResetAllDocuments();
		}
	}

	internal void Action_RestartLevel()
	{
		engineControllerList.RestartLevel();
	}
	#endregion
	#region Direct-Manipulation and Control Methods

	/// <summary>
	/// Draws a frame around the area below the engine toolbar: a 7-pixel red pen while the scene
	/// has errors, otherwise a 2-pixel pen in frameColor.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);

		Graphics g = e.Graphics;

		using (Pen p = this.drawErrorBorder ? new Pen(Color.Red, 7.0f) : new Pen(frameColor, 2.0f))
		{
			Rectangle r = new Rectangle(new Point(ClientRectangle.Location.X + 1, engineToolbar.Bottom + 2),
										new Size(ClientRectangle.Size.Width - 2, ClientRectangle.Size.Height - engineToolbar.Bottom - 3));
			g.DrawRectangle(p, r);
		}
	}

	protected override void OnResize(EventArgs e)
	{
		G2Debug.Assert(!InvokeRequired);	//avoid deadlocks...

		// Resize events can arrive during InitializeComponent, before the constructor assigns
		// engineControllerList.
		if (engineControllerList == null)
			return;

		UpdateEnginePanelBounds();
	}

	protected override void OnDragEnter(DragEventArgs args)
	{
		base.OnDragEnter(args);
		ValidateDrag(args);
	}

	#endregion
	#region Internal Methods

	/// <summary>
	/// Hides the banner before connecting. On failure it shows the messages of the exception chain
	/// and brings the banner back.
	/// </summary>
	private void ConnectActiveEngine()
	{
		try
		{
			UpdateEnginePanelBounds(false);

			engineControllerList.Connection.ConnectActive();
		}
		catch (EngineConnectionException ex)
		{
			Dialog.ShowError(string.Format("Engine connection failed:\n{0}", ExceptionFormatter.GetMessagesAsLines(ex)));
			UpdateEnginePanelBounds(true);
		}
	}

	private Scene CurrentScene
	{
		get { return document == null ? null : document.SceneEntity; }
	}

	private PlayMode PlayMode
	{
		get { return engineControllerList.PlayMode; }

		set { engineControllerList.PlayMode = value; }
	}

	/// <summary>
	/// Creates the actions, registers the actions toolbar and sends it to the back of the control
	/// order, then prepares the panel's context menu.
	/// </summary>
	private void InitializeActions()
	{
		EngineViewActions.Initialize(this);

		EngineViewActions.ToolbarActions.RegisterToolStrip(actionsToolbar, InitActionsToolbar);
		actionsToolbar.SendToBack();

		enginePanel.InitializeContextMenu();
		enginePanel.ContextMenuStrip.Opening += contextMenu_Opening;
	}

	/// <summary>
	/// DismissContextMenuAfterRButtonUp works as a one-shot flag: it cancels exactly one opening
	/// and is cleared straight away.
	/// </summary>
	private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
	{
		e.Cancel = engineControllerList.DismissContextMenuAfterRButtonUp;
		if (e.Cancel)
		{
			engineControllerList.DismissContextMenuAfterRButtonUp = false;
		}
	}

	/// <summary>
	/// Callback run by the toolbar registration to add the custom snap and FPS controls.
	/// </summary>
	private void InitActionsToolbar(ToolStrip toolStrip)
	{
		InsertSnapAngleIncrementIntoToolbar(toolStrip);
		InsertDesiredFPSIntoToolbar(toolStrip);
	}

	/// <summary>
	/// Adds the snap-increment combo after the snap toggle. Selecting preset "5" raises
	/// SelectedIndexChanged, and the text is then replaced with the stored increment in "0.0"
	/// format, such as "5.0". Setting Text from code does not raise TextUpdate, so the stored value
	/// is finally pushed to the snapping settings explicitly.
	/// </summary>
	private void InsertSnapAngleIncrementIntoToolbar(ToolStrip toolbar)
	{
		snapAngleIncrementCombo = new ToolStripComboBox
		{
			AutoSize = false,
			Size = new Size(60, 23),
			ToolTipText = "Angle Snapping Increment Angle. Pick one from the list or type a custom angle.",
		};
		snapAngleIncrementCombo.SelectedIndexChanged += snapAngleIncrement_SelectedIndexChanged;
		snapAngleIncrementCombo.TextUpdate += snapAngleIncrement_TextUpdate;
		snapAngleIncrementCombo.Items.AddRange(new String[] { "1", "5", "10", "22.5", "45" });
		snapAngleIncrementCombo.SelectedIndex = 1;
		snapAngleIncrementCombo.Text = snapAngleIncrement.ToString("0.0");

		toolbar.Items.Insert(FindActionToolStriptItemIndex("EngineView.SnapToggle", toolbar) + 1, snapAngleIncrementCombo);

		SetAngleSnappingIncrement(snapAngleIncrement);
	}

	/// <summary>
	/// Adds text box for desired FPS limit used while Movie Capture Mode is enabled. The FPS will be
	/// locked in order synchronize the game time to the movie capture video frames.
	/// </summary>
	private void InsertDesiredFPSIntoToolbar(ToolStrip toolbar)
	{
		movieCaptureDesiredFPSTextBox = new ToolStripTextBox
		{
			AutoSize = false,
			Size = new Size(45, 23),
			TextAlign = ContentAlignment.MiddleRight,
			ToolTipText = "Desired Engine Render Frame Rate during Movie Capturing",
			Text = movieCpatureDesiredFPS.ToString("0"),
		};

		movieCaptureDesiredFPSLabel = new ToolStripLabel
		{
			AutoSize = false,
			Text = "FPS",
		};

		int ix = FindActionToolStriptItemIndex("EngineView.EnableMovieCaptureMode", toolbar);

		// Insert this addition behind the "Enable movie capture mode" icon
		actionsToolbar.Items.Insert(++ix, movieCaptureDesiredFPSTextBox);
		actionsToolbar.Items.Insert(++ix, movieCaptureDesiredFPSLabel);
	}

	/// <summary>
	/// Looks up the toolbar item bound to the named action and returns its position in the strip.
	/// </summary>
	private int FindActionToolStriptItemIndex(string actionIdentifier, ToolStrip toolstrip)
	{
		G2Debug.Require(!string.IsNullOrEmpty(actionIdentifier));
		G2Debug.Require(toolstrip != null);

		Action action = Singleton<ActionManager>.Instance.GetAction(actionIdentifier);
		ToolStripItem item = Action.FindToolStripItem(toolstrip, action);
		return toolstrip.Items.IndexOf(item);
	}

	/// <summary>
	/// Runs as the user types. A parsable value is applied at once; anything else selects the first
	/// preset, and that selection change applies 1.
	/// </summary>
	private void snapAngleIncrement_TextUpdate(object sender, EventArgs e)
	{
		float incremenAngle;
		if (float.TryParse(snapAngleIncrementCombo.Text, out incremenAngle))
		{
			SetAngleSnappingIncrement(incremenAngle);
		}
		else
		{
			snapAngleIncrementCombo.SelectedIndex = 0;
		}
	}

	/// <summary>
	/// Presets always parse; the fallback to the first preset mirrors the typed-text handler.
	/// </summary>
	private void snapAngleIncrement_SelectedIndexChanged(object sender, EventArgs e)
	{
		float incremenAngle;
		if (float.TryParse(snapAngleIncrementCombo.SelectedItem.ToString(), out incremenAngle))
		{
			SetAngleSnappingIncrement(incremenAngle);
		}
		else
		{
			snapAngleIncrementCombo.SelectedIndex = 0;
		}
	}

	/// <summary>
	/// Only the "SelectionLocked" editor state is mirrored into the engine's selection; other
	/// states are ignored.
	/// </summary>
	private void domService_EditorStateChanged(string state, object newValue)
	{
		if (state == "SelectionLocked")
		{
			G2Debug.Assert(newValue is bool);
			engineControllerList.Selection.SelectionLocked = (bool)newValue;
		}
	}

	private void engine_OnSceneSynchronizedComplete(IEngineController engine)
	{
		// when a new scene is synchronized, re-apply the active viewport...
		viewportController.ReApplyActiveViewport();
	}

	private void OnPropertyChangesBeginning()
	{
		RaisePropertyChangesBeginning();
	}

	private void RaisePropertyChangesBeginning()
	{
		if (PropertyChangesBeginning != null)
			PropertyChangesBeginning();
	}

	private void OnPropertyChangesEnded()
	{
		RaisePropertyChangesEnded();
	}

	private void RaisePropertyChangesEnded()
	{
		if (PropertyChangesEnded != null)
			PropertyChangesEnded();
	}

	/// <summary>
	/// Copies a property change made in the engine onto the editor entity as a command. Unknown
	/// entities and a missing scene are ignored. The command runs inside the scope returned by
	/// IgnoreSetEntityPropertyForActiveEngine for the same entity, property and value, and that
	/// scope is disposed as soon as the command returns.
	/// </summary>
	private void engine_OnEntityPropertyChanged(object sender, EntityPropertyChangedEventArgs args)
	{
		Scene scene = this.CurrentScene;
		if (scene == null)
			return;

		Entity entity = scene.FindEntity(args.Entity);
		if (entity == null)
			return;

		using (this.engineControllerList.Scene.IgnoreSetEntityPropertyForActiveEngine(entity.Ref, args.PropertyName, args.Value))
		{
			CoreEntityCommands.SetProperty(entity, args.PropertyName, args.Value);
		}
	}

	/// <summary>
	/// The three axis properties share one handler so it always reports all three flags together;
	/// the snapping properties are watched on the Snapping object.
	/// </summary>
	private PropertyChangeHandlerList CreateChangeHandlerList()
	{
		var list = new PropertyChangeHandlerList();

		list.Add(engineControllerList, "Focused", OnEngineFocusedChanged);
		list.Add(engineControllerList, "PlayMode", OnPlayModeChanged);

		list.Add(engineControllerList, "XAxisEnabled", OnAxisEnabledChanged);
		list.Add(engineControllerList, "YAxisEnabled", OnAxisEnabledChanged);
		list.Add(engineControllerList, "ZAxisEnabled", OnAxisEnabledChanged);

		list.Add(engineControllerList, "PhysicsManipulateModeEnabled", OnPhysicsManipulateModeEnabledChanged);

		list.Add(engineControllerList, "CrossingSelectionEnabled", OnCrossingSelectionEnabledChanged);

		list.Add(engineControllerList.Snapping, "AngleSnappingEnabled", OnAngleSnappingEnabledChanged);
		list.Add(engineControllerList.Snapping, "AngleSnappingIncrement", OnAngleSnappingIncrementChanged);
		list.Add(engineControllerList.Snapping, "PositionSnappingEnabled", OnMoveSnappingEnabledChanged);


		return list;
	}

	/// <summary>
	/// Goes through the flood-protected delegate instead of recolouring directly.
	/// </summary>
	private void OnEngineFocusedChanged(object sender, PropertyChangedEventArgs e)
	{
		colorUpdateLimiter.Invoke();
	}

	/// <summary>
	/// Any change to a passive engine, or the active engine dropping its connection, turns off
	/// movie capture. For the active engine it also re-lays out the panel, showing the banner on
	/// disconnect unless a reconnect is running, and recolours the frame. Any engine that becomes
	/// connected gets every resync manager's content plus the current scope path.
	/// </summary>
	private void OnEngineConnectionChanged(EngineController engine, EngineConnectionStatus status)
	{
		if (!engine.IsActive || status == EngineConnectionStatus.NotConnected)
		{
			DisableMovieCaptureMode();
		}

		if (engine.IsActive)
		{
			if (status == EngineConnectionStatus.NotConnected)
				UpdateEnginePanelBounds(!this.isReconnecting);
			else
				UpdateEnginePanelBounds(false);

			UpdateBackColor();
		}

		if (status == EngineConnectionStatus.Connected)
		{
			// A using statement on null skips disposal, so the progress window is only involved
			// when the scene has children.
			IDisposable disposable = null;
			if (CurrentScene != null && CurrentScene.HasChildren)
				disposable = ProgressLogWindow.ShowIfHidden(this);

			using (disposable)
			using (var command = Operation.StartUserOperation("Synchronizing scene in new engine"))
			using (Progress.Start("Synchronizing scene in new engine"))
			{
				foreach (var resyncManager in DisposableSingleton<Workspace.Workspace>.Instance.AllResyncManagers)
					resyncManager.SynchronizeEngine(engine);

				engine.Scene.SetCurrentScope(DisposableSingleton<Workspace.Workspace>.Instance.CurrentScopePath);
			}
		}
	}

	/// <summary>
	/// Update the color of the border depending on whether the engine has focus.
	/// </summary>
	private void UpdateBackColor()
	{
		if (!((EngineController)engineControllerList.ActiveEngine).Connection.IsConnected)
		{
			frameColor = Color.Maroon;
		}
		else
		{
			frameColor = engineControllerList.Focused ? defaultFrameColor : defaultFrameInactiveColor;
		}

		Invalidate();
	}

	private void OnAngleSnappingEnabledChanged(object sender, PropertyChangedEventArgs args)
	{
		RaiseAngleSnappingEnabledChanged();
	}

	private void RaiseAngleSnappingEnabledChanged()
	{
		if (AngleSnappingEnabledChanged != null)
			AngleSnappingEnabledChanged(engineControllerList.Snapping.AngleSnappingEnabled);
	}

	/// <summary>
	/// Keeps the combo in step with changes made elsewhere. The text is rewritten only if it parses
	/// and differs by more than 0.01, so a value being typed that already matches is left alone.
	/// Example: text "5.0" with a new increment of 22.5 becomes "22.5".
	/// </summary>
	private void OnAngleSnappingIncrementChanged(object sender, PropertyChangedEventArgs args)
	{
		float incremenAngle;

		if (float.TryParse(snapAngleIncrementCombo.Text, out incremenAngle))
		{
			if (!G2Math.ApproximatelyEqual(incremenAngle, engineControllerList.Snapping.AngleSnappingIncrement, 0.01f))
			{
				snapAngleIncrementCombo.Text = engineControllerList.Snapping.AngleSnappingIncrement.ToString("0.0");
			}
		}

		RaiseAngleSnappingIncrementChanged();
	}

	private void RaiseAngleSnappingIncrementChanged()
	{
		if (AngleSnappingIncrementChanged != null)
			AngleSnappingIncrementChanged(engineControllerList.Snapping.AngleSnappingIncrement);
	}

	private void OnMoveSnappingEnabledChanged(object sender, PropertyChangedEventArgs args)
	{
		RaiseMoveSnappingEnabledChanged();
	}

	private void RaiseMoveSnappingEnabledChanged()
	{
		if (MoveSnappingEnabledChanged != null)
			MoveSnappingEnabledChanged(engineControllerList.Snapping.PositionSnappingEnabled);
	}

	private void OnCrossingSelectionEnabledChanged(object sender, PropertyChangedEventArgs args)
	{
		EngineViewActions.CrossingSelectionAction.Checked = engineControllerList.CrossingSelectionEnabled;

		RaiseCrossingSelectionEnabledChanged();
	}

	private void RaiseCrossingSelectionEnabledChanged()
	{
		if (CrossingSelectionEnabledChanged != null)
			CrossingSelectionEnabledChanged(engineControllerList.CrossingSelectionEnabled);
	}

	/// <summary>
	/// May be raised off the UI thread and is then re-posted through BeginInvoke. It does nothing
	/// unless at least one engine is connected. When play stops, all documents are reset and movie
	/// capture is turned off.
	/// </summary>
	private void OnPlayModeChanged(object sender, PropertyChangedEventArgs args)
	{
		if (InvokeRequired)
		{
			BeginInvoke(new RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc<object, PropertyChangedEventArgs>(OnPlayModeChanged), sender, args);
			return;
		}

		// The play mode does only make sense if we have a connected engine:
		IEnumerable<EngineController> engines = engineControllerList.Engines;
		if (!engines.Any(engine => engine.Connection.IsConnected))
			return;

		if (engineControllerList.PlayMode == PlayMode.Stopped)
		{
			using (ProgressLogWindow.ShowIfHidden(this))
			using (Progress.Start("Resetting scene"))
			{
				DisposableSingleton<Workspace.Workspace>.Instance.ResetAllDocuments();
			}

			// Cancel movie capturing afterwards:
			DisableMovieCaptureMode();
		}
	}

	/// <summary>
	/// Checks the action matching the new mode and raises EditModeChanged.
	/// </summary>
	private void OnEditModeChanged()
	{
		Action editModeAction = EngineViewActions.GetEditModeAction(EditMode);

		editModeAction.Checked = true;

		RaiseEditModeChanged(EditMode);
	}

	private void OnAxisEnabledChanged(object sender, PropertyChangedEventArgs e)
	{
		EngineViewActions.AxisXAction.Checked = engineControllerList.XAxisEnabled;
		EngineViewActions.AxisYAction.Checked = engineControllerList.YAxisEnabled;
		EngineViewActions.AxisZAction.Checked = engineControllerList.ZAxisEnabled;

		RaiseAxisEnabledChanged(engineControllerList.XAxisEnabled, engineControllerList.YAxisEnabled, engineControllerList.ZAxisEnabled);
	}

	private void OnPhysicsManipulateModeEnabledChanged(object sender, PropertyChangedEventArgs e)
	{
		EngineViewActions.PhysicsManipulateModeEnabledAction.Checked = engineControllerList.PhysicsManipulateModeEnabled;
	}

	private void RaiseAxisEnabledChanged(bool xAxisEnabled, bool yAxisEnabled, bool zAxisEnabled)
	{
		if (AxisEnabledUpdated != null)
			AxisEnabledUpdated(xAxisEnabled, yAxisEnabled, zAxisEnabled);
	}

	/// <summary>
	/// The keys are copied with ToArray because DetachEntityFile removes entries from the map
	/// during the loop.
	/// </summary>
	private void RemoveDocumentHandlers()
	{
		foreach (EntityFile file in entityFiles.Keys.ToArray())
			DetachEntityFile(file);

		document.EntityFileAdded -= OnEntityFileAdded;
		document.EntityFileRemoved -= OnEntityFileRemoved;

		changeHandlers.Remove(document);
	}

	/// <summary>
	/// Attaches every file already in the document, then follows later additions and removals and
	/// changes to MainResource.
	/// </summary>
	private void AddDocumentHandlers()
	{
		foreach (EntityFile file in document.AllFiles)
			AttachEntityFile(file);

		document.EntityFileAdded += OnEntityFileAdded;
		document.EntityFileRemoved += OnEntityFileRemoved;

		changeHandlers.Add(document, "MainResource", OnMainResourceChanged);
	}

	private void OnEntityFileAdded(EntityDocument sender, EntityFile file)
	{
		AttachEntityFile(file);
	}

	private void OnEntityFileRemoved(EntityDocument sender, EntityFile file)
	{
		DetachEntityFile(file);
	}

	private void OnActiveBrickChanged(BrickFile oldActiveBrick, BrickFile newActiveBrick)
	{
		EvaluateManipulatorStates();
	}

	/// <summary>
	/// Only overrides of the transform property can change whether manipulators are allowed.
	/// </summary>
	private void OnPropertyOverrideChanged(Scene.PropertyOverrideChange change, BrickFile brickFile, PropertyOverride propertyOverride)
	{
		if (propertyOverride.PropertyName == TRANSFORM_PROPERTY_NAME)
			EvaluateManipulatorStates();
	}

	/// <summary>
	/// The optional parameters let this method be called directly and also serve as the
	/// CollectionChanged handler. The error border is on while the scene has at least one issue of
	/// ERROR severity.
	/// </summary>
	private void SceneIssuesChanged(object sender = null, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs = null)
	{
		// Refresh the border color whenever the scene issues change.

		if (CurrentScene != null)
		{
			DrawErrorBorder = CurrentScene.SceneIssues.GetCount(IssueSeverity.ERROR) > 0;
		}
		else
		{
			DrawErrorBorder = false;
		}
	}



	private void OnMainResourceChanged(object sender, PropertyChangedEventArgs args)
	{
		engineControllerList.SceneResourceID = document.MainResource;
	}

	/// <summary>
	/// A change to the root list or to the read-only state is handled by detaching and reattaching.
	/// Detaching clears flags on the stored old roots; reattaching snapshots the new roots and
	/// applies the current flag.
	/// </summary>
	private void OnEntityFilePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		var file = sender as EntityFile;

		if (e.PropertyName == "RootEntities" || e.PropertyName == "IsReadOnly")
		{
			DetachEntityFile(file);
			AttachEntityFile(file);
		}
	}

	/// <summary>
	/// Each file may be attached only once. Its roots are snapshotted, and read-only flags are sent
	/// only while the active engine is connected, using the current scope path.
	/// </summary>
	private void AttachEntityFile(EntityFile file)
	{
		G2Debug.Assert(!this.entityFiles.ContainsKey(file));

		var rootEntities = file.RootEntities.ToArray();
		this.entityFiles.AddRange(file, rootEntities);

		file.PropertyChanged += OnEntityFilePropertyChanged;

		if (((EngineController)this.engineControllerList.ActiveEngine).Connection.IsConnected)
		{
			foreach (Entity rootEntity in rootEntities)
				this.engineControllerList.Scene.SetEntityReadOnlyFlag(DisposableSingleton<Workspace.Workspace>.Instance.CurrentScopePath, rootEntity.ID, file.IsReadOnly);
		}
	}

	/// <summary>
	/// Unsubscribes and forgets the file; the flags are removed only while the active engine is
	/// connected.
	/// </summary>
	private void DetachEntityFile(EntityFile file)
	{
		G2Debug.Assert(this.entityFiles.HasKey(file));

		var roots = this.entityFiles[file];
		file.PropertyChanged -= OnEntityFilePropertyChanged;
		this.entityFiles.Remove(file);

		if (((EngineController)this.engineControllerList.ActiveEngine).Connection.IsConnected)
		{
			foreach (Entity rootEntity in roots)
				this.engineControllerList.Scene.RemoveEntityReadOnlyFlag(DisposableSingleton<Workspace.Workspace>.Instance.CurrentScopePath, rootEntity.ID);
		}
	}

	/// <summary>
	/// Must mirror AddSceneEventHandlers and run while document still points at the old scene.
	/// </summary>
	private void RemoveSceneEventHandlers()
	{
		CurrentScene.ActiveBrickChanged -= OnActiveBrickChanged;
		CurrentScene.PropertyOverrideChanged -= OnPropertyOverrideChanged;


		CurrentScene.SceneIssues.Issues.CollectionChanged -= SceneIssuesChanged;

		engineControllerList.Selection.ObjectPicked -= engine_OnObjectPicked;
		engineControllerList.Scene.EntityPropertyChanged -= engine_OnEntityPropertyChanged;
		engineControllerList.Scene.TryMakeModifiable -= engine_TryMakeModifiable;
		engineControllerList.SceneSynchronizedComplete -= engine_OnSceneSynchronizedComplete;

		engineToolbar.RemoveSceneHandlers();
	}

	private void AddSceneEventHandlers()
	{
		CurrentScene.ActiveBrickChanged += OnActiveBrickChanged;
		CurrentScene.PropertyOverrideChanged += OnPropertyOverrideChanged;

		CurrentScene.SceneIssues.Issues.CollectionChanged += SceneIssuesChanged;

		engineControllerList.Selection.ObjectPicked += engine_OnObjectPicked;
		engineControllerList.Scene.EntityPropertyChanged += engine_OnEntityPropertyChanged;
		engineControllerList.Scene.TryMakeModifiable += engine_TryMakeModifiable;
		engineControllerList.SceneSynchronizedComplete += engine_OnSceneSynchronizedComplete;

		engineToolbar.AddSceneEventHandlers();
	}

	/// <summary>
	/// Resolves the engine's references in the current scene, skips any it cannot find, and asks
	/// the document to make the collected checkouts modifiable.
	/// </summary>
	private void engine_TryMakeModifiable(List<EntityReference> entityReferences)
	{
		Scene scene = CurrentScene;

		if (scene == null)
			return;

		IEnumerable<Entity> entities = entityReferences.Select(scene.FindEntity).ExceptNull();
		var result = EntityConstraints.CollectEntitiesCheckouts(entities);
		result = document.TryEnsureModifiable(result);
	}

	/// <summary>
	/// Turns an engine pick into a selection change. From each picked list only the first reference
	/// that resolves counts, and it is skipped if it is the scene or already chosen. The modifiers
	/// then choose how to combine the picks with the engine's current selection, or whether to
	/// switch the active brick instead.
	/// </summary>
	private void engine_OnObjectPicked(List<List<EntityReference>> selection, int modifiers)
	{
		List<Entity> entitiesToSelect = new List<Entity>();

		foreach (var list in selection)
		{
			foreach (var entityRef in list)
			{
				Entity entity = CurrentScene.FindEntity(entityRef);
				if (entity != null)
				{
					if (entity is Scene || entitiesToSelect.Contains(entity))
						break;

					entitiesToSelect.Add(entity);
					break;
				}
			}
		}

		// Bits 1 and 4 together remove the picked entities from the current selection. Example:
		// selection {A,B} with pick {B} becomes {A}.
		if (IsModifierSet(modifiers, 1) && IsModifierSet(modifiers, 4))
		{
			List<Entity> newSelection = new List<Entity>();
			foreach (Entity enginesSelectedEntity in this.EngineControllerSelectedEntities)
			{
				if (!entitiesToSelect.Contains(enginesSelectedEntity))
				{
					newSelection.Add(enginesSelectedEntity);
				}
			}
			entitiesToSelect = newSelection;
		}
		else if(IsModifierSet(modifiers, 5))
		{
			foreach (var enginesSelectedEntity in EngineControllerSelectedEntities)
			{
				if (entitiesToSelect.Contains(enginesSelectedEntity))
				{
					if (IsModifierSet(modifiers, 1))
					{
						entitiesToSelect.Remove(enginesSelectedEntity);
					}
				}
				else
				{
					entitiesToSelect.Add(enginesSelectedEntity);
				}
			}
		}
		else if (IsModifierSet(modifiers, 2))
		{
			if (entitiesToSelect.Count > 0)
			{
				BrickFile newActiveBrick = entitiesToSelect.First().ContainingBrickFile;
				if (CurrentScene.ActiveBrick != newActiveBrick &&
					entitiesToSelect.Skip(1).Select(e => e.ContainingBrickFile).All(b => b == newActiveBrick))
				{
					DocumentCommands.ChangeActiveBrick(CurrentScene, newActiveBrick);
				}
			}
			return;
		}

		// Frozen entities are left out of the final selection.
		CoreEntityCommands.SelectEntitiesOmitFrozen(entitiesToSelect);
	}
	/// <summary>
	/// Evaluated lazily on each enumeration; references missing from the current scene are dropped.
	/// </summary>
	private IEnumerable<Entity> EngineControllerSelectedEntities
	{
		get
		{
			ReadOnlyCollection<EntityReference> engineSelection = engineControllerList.Selection.Selected;
			return engineSelection.Select(
				eref =>
				{
					return CurrentScene.FindEntity(eref);
				}).ExceptNull();
		}
	}

	#region Private Modifier Methods

	/// <summary>
	/// True when any bit of the mask is set. Example: modifiers 4 with mask 5 gives true.
	/// </summary>
	private static bool IsModifierSet(int modifiers, int modifierToQueryFor)
	{
		return (modifiers & modifierToQueryFor) != 0;
	}

	#endregion
	#region Misc Event Methods

	/// <summary>
	/// Runs the matching clone action, then resynchronizes so the engine receives the clones.
	/// </summary>
	private void OnCloneSelection(bool cloneChildren)
	{
		if (cloneChildren)
		{
			Singleton<ActionManager>.Instance.ExecuteAction("Edit.Clone");
		}
		else
		{
			Singleton<ActionManager>.Instance.ExecuteAction("Edit.CloneNoChild");
		}

		DisposableSingleton<Workspace.Workspace>.Instance.CurrentResyncManager.Resynchronize();
	}

	#endregion

	/// <summary>
	/// Removes the PlayMode subscription while stopping so that OnPlayModeChanged does not reset
	/// all documents; callers handle resetting or document swapping themselves.
	/// </summary>
	private void StopScene()
	{
		changeList.Remove(engineControllerList, "PlayMode");
		Engines.PlayMode = PlayMode.Stopped;
		changeList.Add(engineControllerList, "PlayMode", OnPlayModeChanged);
	}

	private void RaiseEditModeChanged(EditMode editMode)
	{
		if (EditModeChanged != null)
			EditModeChanged(editMode);
	}

	/// <summary>
	/// Converts the drop point to the engine panel's client space only when the engine draws into
	/// the embedded panel; in offscreen and fullscreen modes the coordinates are passed on
	/// unchanged. Any exception is sent to the crash handler.
	/// </summary>
	private void OnDragDrop(object sender, DragEventArgs args)
	{
		G2Debug.Assert(!InvokeRequired);

		try
		{
			using (WaitCursor.Show())
			{
				Point pos = new Point(args.X, args.Y);

				if (!enginePanel.UseOffscreenEngineWindow &&
					!FullscreenEnabled)
				{
					// Convert the drag coordinates to the engine panel's client space:
					pos = enginePanel.PointToClient(pos);
				}

				DragEventArgs offsetDragEventArgs = new DragEventArgs(args.Data, args.KeyState, pos.X, pos.Y, args.AllowedEffect, args.Effect);
				// Drops are always created under the scene's context entity and exposed in the
				// graph.
				AddEntitiesWithOffset(offsetDragEventArgs, document.SceneEntity.ContextEntity, true);
				FocusEditorServerWindow();
			}
		}
		catch (Exception ex)
		{
			CrashHandler.CrashOnException(ex);
		}
	}

	/// <summary>
	/// A material instance (extension "mi", case-insensitive) opens in the material editor; for a
	/// derived resource the editor opens its "mi" source instead. Other resources are ignored.
	/// </summary>
	private void OnResourcePicked(ResourceID id)
	{
		if (id.Extension.ToLowerInvariant() == "mi")
		{
			materialEditorService.EditMaterialInstance(id);
		}
		else if (id.IsDerived && id.SourceResourceID.Extension.ToLowerInvariant() == "mi")
		{
			materialEditorService.EditMaterialInstance(id.SourceResourceID);
		}
	}

	private void OnGBufferPicked(GBufferSample sample)
	{
		gbufferPickingService.SetGBufferSample(sample);
	}

	/// <summary>
	/// Re-lays out from the stored sizing mode and keeps the banner's current visibility.
	/// </summary>
	private void UpdateEnginePanelBounds()
	{
		enginePanel.Bounds = GetEnginePanelBounds(enginePanelSize, reconnectPanel.Visible);
	}

	/// <summary>
	/// Centres an explicit size and keeps the banner's current visibility.
	/// </summary>
	private void UpdateEnginePanelBounds(Size newFixedEnginePanelSize)
	{
		enginePanel.Bounds = GetEnginePanelBounds(newFixedEnginePanelSize, null, reconnectPanel.Visible);
	}

	/// <summary>
	/// The only overload that changes the banner's visibility as well as the layout.
	/// </summary>
	private void UpdateEnginePanelBounds(bool showReconnect)
	{
		enginePanel.Bounds = GetEnginePanelBounds(enginePanelSize, showReconnect);
		reconnectPanel.Visible = showReconnect;
	}

	/// <summary>
	/// Full space available in the window with no aspect constraint and no banner;
	/// SetEnginePanelSize compares this against its target.
	/// </summary>
	private Size GetMaxEnginePanelSize()
	{
		return GetEnginePanelBounds(ViewportSize.User, false).Size;
	}

	/// <summary>
	/// Fixed modes become an explicit size, User_16_9 keeps a 16:9 ratio, and User fills the space.
	/// Any other value trips the debug failure and yields an empty rectangle.
	/// </summary>
	private Rectangle GetEnginePanelBounds(ViewportSize newEnginePanelSize, bool allowSpaceForReconnect)
	{
		if (ViewportSizeUtil.IsFixed(newEnginePanelSize))
			return GetEnginePanelBounds(ViewportSizeUtil.GetFixedSize(newEnginePanelSize), null, allowSpaceForReconnect);

		switch (newEnginePanelSize)
		{
			case ViewportSize.User_16_9:
				return GetEnginePanelBounds(null, 16.0 / 9.0, allowSpaceForReconnect);
			case ViewportSize.User:
				return GetEnginePanelBounds(null, null, allowSpaceForReconnect);
			default:
				G2Debug.Fail("Unknown user size {0}", newEnginePanelSize);
				return new Rectangle();
		}
	}

	/// <summary>
	/// Starts from the client area minus 3-pixel padding on the left, right and bottom and both
	/// toolbar heights at the top, minus the banner when space is reserved for it. The chosen size
	/// is centred in that space. Example: 995x458 client with two 25-pixel toolbars gives space at
	/// (3,53) of 989x402; a fixed 640x360 panel lands at (177,74).
	/// </summary>
	private Rectangle GetEnginePanelBounds(Size? fixedSize, double? aspectRatio, bool allowSpaceForReconnect)
	{
		G2Debug.Assert(!InvokeRequired);	//avoid deadlocks...

		Rectangle bounds = new Rectangle();

		const int paddingLeftRightBottom = 3;

		var size = ClientSize;
		bounds.X = paddingLeftRightBottom;
		bounds.Y = engineToolbar.Height + actionsToolbar.Height + paddingLeftRightBottom;
		bounds.Width = size.Width - bounds.Left - paddingLeftRightBottom;
		bounds.Height = size.Height - bounds.Top - paddingLeftRightBottom;

		if (allowSpaceForReconnect)
		{
			bounds.Y += reconnectPanel.Height;
			bounds.Height -= reconnectPanel.Height;
		}

		Size panelSize;
		if (!fixedSize.HasValue)
		{
			if (aspectRatio.HasValue)
				panelSize = GetAspectConstrainedSize(bounds.Size, aspectRatio.Value);
			else
				panelSize = bounds.Size;
		}
		else
		{
			G2Debug.Assert(!aspectRatio.HasValue);
			panelSize = fixedSize.Value;
		}

		// Align a fixed-size panel in the center of the allocated space.
		var res = new Rectangle(bounds.X + (bounds.Width - panelSize.Width) / 2, bounds.Y + (bounds.Height - panelSize.Height) / 2, panelSize.Width, panelSize.Height);

		return res;
	}

	/// <summary>
	/// Fits the largest rectangle of the given ratio inside the available size. Example at 16:9:
	/// 800x600 is width-limited and gives 800x450, while 989x402 is height-limited and gives
	/// 714x402.
	/// </summary>
	private static Size GetAspectConstrainedSize(Size availableSize, Double aspectRatio)
	{
		if ((availableSize.Width / aspectRatio) <= availableSize.Height)
			return new Size(availableSize.Width, (int)(availableSize.Width / aspectRatio));

		return new Size((int)(availableSize.Height * aspectRatio), availableSize.Height);
	}

	#endregion

	#region Settings Saving/Loading

	/// <summary>
	/// Snapshots the engine controllers' state into the service's store under "EngineController".
	/// </summary>
	private void RetrieveEngineViewSettings()
	{
		var settings = new EngineControllerSettings();
		settings.RetrieveFromEngineControllers(this.Engines);
		userSettingsService.UserSettings.SetUserSetting("EngineController", settings);
	}

	private void UpdateActionsFromSettings(EngineControllerSettings storedSettings)
	{
		EngineViewActions.ApplyEngineViewSettings(storedSettings);
	}

	/// <summary>
	/// Applies stored controller settings, or defaults when none exist, and then updates the
	/// actions' check states to match.
	/// </summary>
	private void ApplyEngineViewSettings()
	{
		EngineControllerSettings storedSettings;

		if (userSettingsService.UserSettings.TryGetSetting("EngineController", out storedSettings))
		{
			storedSettings.ApplyToEngineControllers(this.Engines);
			UpdateActionsFromSettings(storedSettings);
		}
		else
		{
			ApplyDefaultEngineViewSettings();
		}
	}

	private void ApplyDefaultEngineViewSettings()
	{
		EngineControllerSettings storedSettings = new EngineControllerSettings();
		storedSettings.ApplyToEngineControllers(this.Engines);

		UpdateActionsFromSettings(storedSettings);
	}

	/// <summary>
	/// Scene-bound counterpart of RetrieveEngineViewSettings, stored under "EngineController/Scene"
	/// with SetSceneSetting.
	/// </summary>
	private void RetrieveSceneSpecificEngineViewSettings()
	{
		var settings = new SceneSpecificEngineControllerSettings();
		settings.RetrieveFromEngineControllers(this.Engines);
		userSettingsService.UserSettings.SetSceneSetting("EngineController/Scene", settings);
	}

	private void ApplySceneSpecificEngineViewSettings()
	{
		SceneSpecificEngineControllerSettings storedSettings;
		if (userSettingsService.UserSettings.TryGetSetting("EngineController/Scene", out storedSettings))
			storedSettings.ApplyToEngineControllers(this.Engines);
		else
			ApplyDefaultSceneSpecificEngineViewSettings();
	}

	private void ApplyDefaultSceneSpecificEngineViewSettings()
	{
		var settings = new SceneSpecificEngineControllerSettings();
		settings.ApplyToEngineControllers(this.Engines);
	}

	#endregion

	/// <summary>
	/// Only in offscreen or fullscreen mode; with the embedded panel the focus reported by the
	/// tracker is left as it is.
	/// </summary>
	private void KeyboardFocusTracker_OverridingKeyboardFocus(OverridingKeyboardFocusEventArgs e)
	{
		if (enginePanel.UseOffscreenEngineWindow || FullscreenEnabled)
		{
			if (enginePanel.EngineWindowHasFocus)
				e.ActualKeyboardFocus = this;
		}
	}

	private void btnReconnect_Click(object sender, EventArgs e)
	{
		ReconnectActiveEngine();
	}

	private void userSettingsService_SceneSettingsSaving()
	{
		SaveSceneSpecificSettings();
	}

	/// <summary>
	/// Applied only while a scene is loaded.
	/// </summary>
	private void userSettingsService_SceneSettingsLoaded()
	{
		if (CurrentScene != null)
			LoadSceneSpecificSettings(CurrentScene);
	}

	/// <summary>
	/// Saves the scene-specific controller state and the IDs of the engine's current selection.
	/// </summary>
	private void SaveSceneSpecificSettings()
	{
		RetrieveSceneSpecificEngineViewSettings();

		var selectedIDs = new List<EntityID>(Engines.Selection.Selected.Select(r => r.entityID));
		userSettingsService.UserSettings.SetSceneSetting("EngineView/Selection", selectedIDs);
	}

	/// <summary>
	/// Restores the scene-specific controller state; when a stored selection exists, it selects the
	/// stored IDs still found in the scene, replacing the current selection.
	/// </summary>
	private void LoadSceneSpecificSettings(Scene scene)
	{
		ApplySceneSpecificEngineViewSettings();

		List<EntityID> selectedIDs;
		if (userSettingsService.UserSettings.TryGetSetting("EngineView/Selection", out selectedIDs))
		{
			var entities = new List<Entity>();
			foreach (EntityID id in selectedIDs)
			{
				Entity entity = scene.FindEntity(id);
				if (entity != null)
					entities.Add(entity);
			}

			CoreEntityCommands.SelectEntities(entities);
		}
	}

	private void interceptPinConnections_Changed(Condition sender)
	{
		DisposableSingleton<Workspace.Workspace>.Instance.CurrentResyncManager.SetConnectionsIntercepted(interceptPinConnections.Value);
	}

	private void enginePanel_Resize(object sender, EventArgs e)
	{
		UpdateTitle();
	}

	/// <summary>
	/// Shows the panel's client size, for example "Engine (1280x720)"; the panel's Resize event
	/// keeps it current.
	/// </summary>
	private void UpdateTitle()
	{
		this.Text = string.Format("Engine ({0}x{1})", enginePanel.ClientSize.Width, enginePanel.ClientSize.Height);
	}

	/// <summary>
	/// Collects every ID whose lowercased protocol is not allowed and reports them in one warning.
	/// For example "Assembly" passes because of the lowercasing.
	/// </summary>
	private static bool ValidateEntityTypeProtocols(IEnumerable<ResourceID> ids)
	{
		var invalidIDs = new List<ResourceID>();
		foreach (ResourceID id in ids)
		{
			if (!allowedEntityTypeProtocols.Contains(id.ProtocolName.ToLowerInvariant()))
				invalidIDs.Add(id);
		}

		if (invalidIDs.Count > 0)
		{
			Dialog.ShowWarning(string.Format("The follow resource IDs have protocols that are not allowed as entity types:\n{0}\nAllowed protocols are {1}.",
				StringUtil.Join("\n", (System.Collections.IEnumerable)invalidIDs),
				StringUtil.Join(", ", (System.Collections.IEnumerable)allowedEntityTypeProtocols)));
			return false;
		}

		return true;
	}

	/// <summary>
	/// Scope guard that turns manipulator evaluation off. The previous flag is saved, so nested
	/// guards restore correctly, and disposing runs one evaluation with the restored flag.
	/// </summary>
	public class DisableManipulatorEvaluation : IDisposable
	{
		private readonly EngineView engineView;
		private readonly bool oldManipulatorEvaluation;

		public DisableManipulatorEvaluation(EngineView engineView)
		{
			this.engineView = engineView;
			this.oldManipulatorEvaluation = engineView.enableManipulatorEvaluation;
			engineView.enableManipulatorEvaluation = false;
		}

		public void Dispose()
		{
			engineView.enableManipulatorEvaluation = oldManipulatorEvaluation;
			engineView.EvaluateManipulatorStates();
		}
	}

	/// <summary>
	/// Non-null only while exactly one entity is selected; set by UpdateManipulatorSelectionInfo.
	/// </summary>
	private ManipulatorUtil.ManipulatorSelectionInfo currentManipulatorSelectionInfo;
	/// <summary>
	/// Last evaluated results; EvaluateManipulatorStates pushes them to the actions only when a
	/// value flips, and both start out false.
	/// </summary>
	private bool standardManipulatorsEnabled;
	private bool customManipulatorsEnabled;

	/// <summary>
	/// Each read creates and activates a new guard, so it is meant to be used in a using statement.
	/// </summary>
	public DisableManipulatorEvaluation DisableManipulatorEvaluationGuard
	{
		get
		{
			return new DisableManipulatorEvaluation(this);
		}
	}

	private const string TRANSFORM_PROPERTY_NAME = "m_mTransform";

	/// <summary>
	/// Ignores selection changes that involve no entities, refreshes the manipulator info and
	/// subscriptions, and zooms to the selection when the AutoZoomSelection option is on.
	/// </summary>
	private void OnMainSelectionChanged(IEnumerable<Type> changedSelectionTypes)
	{
		if (!changedSelectionTypes.Contains(typeof(Entity)))
			return;

		UpdateManipulatorSelectionInfo();

		// this is the appropriate time to check if we should AutoZoom the EngineView
		if (Singleton<EngineUserOptions>.Instance.AutoZoomSelection)
			ZoomToSelected();
	}

	private void UpdateManipulatorSelectionInfo()
	{
		IReadOnlyCollection<Entity> selectedEntities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();

		this.currentManipulatorSelectionInfo = selectedEntities.IsSingle()
			? ManipulatorUtil.GetManipulatorSelectionInfo(selectedEntities.First())
			: null;

		UpdatePropertyChangeSubscriptions(selectedEntities);
	}

	private readonly HashSet<Entity> propertyChangeSubscribedEntities = new HashSet<Entity>();

	/// <summary>
	/// Without manipulator info every subscription is dropped. Otherwise the subscribed set is
	/// brought in line with the selection through DiffList's added and removed entries.
	/// </summary>
	private void UpdatePropertyChangeSubscriptions(IEnumerable<Entity> selectedEntities)
	{
		if (this.currentManipulatorSelectionInfo == null)
		{
			foreach (Entity oldSubscribedEntity in this.propertyChangeSubscribedEntities)
				oldSubscribedEntity.EntityPropertyChanged -= selectedEntity_PropertyChanged;

			this.propertyChangeSubscribedEntities.Clear();
		}
		else
		{
			var diff = new DiffList<Entity>(selectedEntities, this.propertyChangeSubscribedEntities);

			foreach (Entity newSubscriptionEntity in diff.Added)
			{
				this.propertyChangeSubscribedEntities.Add(newSubscriptionEntity);
				newSubscriptionEntity.EntityPropertyChanged += this.selectedEntity_PropertyChanged;
			}

			foreach (Entity oldSubscribedEntity in diff.Removed)
			{
				this.propertyChangeSubscribedEntities.Remove(oldSubscribedEntity);
				oldSubscribedEntity.EntityPropertyChanged -= selectedEntity_PropertyChanged;
			}
		}
	}

	/// <summary>
	/// Only a change to the property named by the manipulator info matters; the active engine then
	/// refreshes its manipulator entity type and availability is recomputed.
	/// </summary>
	private void selectedEntity_PropertyChanged(Entity entity, string propertyName, object previousValue)
	{
		if (this.currentManipulatorSelectionInfo == null)
			return;

		if (propertyName == this.currentManipulatorSelectionInfo.Property)
		{
			this.engineControllerList.ActiveEngine.UpdateManipulatorEntityType();
			EvaluateManipulatorStates();
		}
	}

	/// <summary>
	/// Cleared by DisableManipulatorEvaluation guards; while false, EvaluateManipulatorStates
	/// returns immediately.
	/// </summary>
	private bool enableManipulatorEvaluation = true;

	/// <summary>
	/// Standard manipulators are allowed when the selection's transform may change; when they
	/// become disallowed outside Manipulate mode, the edit mode falls back to Select. Custom
	/// manipulators are allowed when the properties used by the selection's manipulator entity
	/// types may change; when they become disallowed during Manipulate mode, it also falls back to
	/// Select.
	/// </summary>
	private void EvaluateManipulatorStates()
	{
		if (!this.enableManipulatorEvaluation)
			return;

		if (CurrentScene == null)
			return;

		bool editingManipulatorProperties = EditMode == EditMode.Manipulate;

		// Evaluate standard manipulators:
		{
			var selectedEntities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
			var newConsequences = EntityConstraints.CheckChangePropertiesConstraint(selectedEntities, new string[] { TRANSFORM_PROPERTY_NAME });

			if (newConsequences.IsAllowed != this.standardManipulatorsEnabled)
			{
				this.standardManipulatorsEnabled = newConsequences.IsAllowed;
				EngineViewActions.StandardManipulatorsEnabled.Value = this.standardManipulatorsEnabled;

				if (!this.standardManipulatorsEnabled && !editingManipulatorProperties)
					this.EditMode = EditMode.Select;
			}
		}

		// Evaluate custom manipulators:
		{
			var selectedEntities = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();
			IEnumerable<ResourceID> entityTypes = ManipulatorUtil.GetManipulatorEntityTypesFromSelection(selectedEntities, EditMode.Manipulate);
			HashSet<string> properties = entityTypes.SelectMany(ManipulatorUtil.GetPropertyNamesFromManipulatorEntityType).ToHashSet();
			var newConsequences = EntityConstraints.CheckChangePropertiesConstraint(selectedEntities, properties);

			if (newConsequences.IsAllowed != this.customManipulatorsEnabled)
			{
				this.customManipulatorsEnabled = newConsequences.IsAllowed;
				EngineViewActions.CustomManipulatorsEnabled.Value = this.customManipulatorsEnabled;

				if (!this.customManipulatorsEnabled)
				{
					if (editingManipulatorProperties)
						this.EditMode = EditMode.Select;
				}
			}
		}
	}

	/// <summary>
	/// Win32 system-command code for opening the window menu from the keyboard.
	/// </summary>
	private const int SC_KEYMENU = 0xF100;

	/// <summary>
	/// Runs for every message in the application. It only returns true for WM_SYSCOMMAND with
	/// SC_KEYMENU while this view contains focus, which stops the menu key from activating the
	/// window menu.
	/// </summary>
	public bool PreFilterMessage(ref Message m)
	{
		// Swallow the system menu key command while the engine view has focus, since keyboard
		// focus is forwarded to the engine view's child window, which doesn't support message pre-filters.
		if (ContainsFocus)
		{
			const int WM_SYSCOMMAND = 0x0112;
			if (m.Msg == WM_SYSCOMMAND)
			{
				if (m.WParam.ToInt32() == (int)SC_KEYMENU)
				{
					m.Result = IntPtr.Zero;
					// handled
					return true;
				}
			}
		}

		// not handled
		return false;
	}

	/// <summary>
	/// Topics come from the current main selection rather than the fixed list stored in Tag.
	/// </summary>
	public IEnumerable<RENNOTIX.Tools.G2Utility.WikiHelp.HelpTopic> HelpTopics
	{
		get
		{
			return RENNOTIX.Tools.Editor.Model.HelpTopicUtils.GetHelpTopicsForEntities(Singleton<SelectionManager>.Instance.GetMainSelection<RENNOTIX.Tools.Editor.Model.Entity>());
		}
	}

	bool drawErrorBorder = false;

	/// <summary>
	/// The setter repaints only when the value actually changes.
	/// </summary>
	private bool DrawErrorBorder
	{
		get
		{
			return drawErrorBorder;
		}
		set
		{
			if (drawErrorBorder != value)
			{
				drawErrorBorder = value;
				Invalidate();
			}
		}
	}
}
}
