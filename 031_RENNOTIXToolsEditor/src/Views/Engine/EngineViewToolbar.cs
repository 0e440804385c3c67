/*
 * A toolbar control that shows and edits the state of a connected engine: play and pause, game
 * speed, exposure, time of day, the type-in transform, viewports, cameras, postfilters, editor
 * focus and several debug toggles. Initialize must run once before anything else; it binds to the
 * EngineView, subscribes to engine property and viewport events, builds the popup tracks and fills
 * the lists. After that, every engine or scene change ends in UpdateGUIFromDataModel, which
 * rebuilds the control state from the model inside the updating scope. User actions flow the other
 * way: handlers write straight into the engine properties, usually into a separate stopped or
 * not-stopped variant, and the engine's change notifications then refresh the toolbar.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using PlayMode=RENNOTIX.ToolsBase.Model.EngineInterface.PlayMode;
using EntityInfo=RENNOTIX.ToolsBase.Model.Engine.EntityInfo;
using EngineControllerList=RENNOTIX.ToolsBase.Model.Engine.EngineControllerList;
using EngineHelpers=RENNOTIX.ToolsBase.Model.Engine.EngineHelpers;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
  internal sealed class EngineViewToolbar : UserControl
  {
    /// <summary>
    /// Each filter tracks the scene entities matching one contract name; its Changed event triggers
    /// a repopulate of the matching combo box and a full refresh.
    /// </summary>
    private readonly ContractEntityFilter cameraFilter           = new ContractEntityFilter("Camera");
    private readonly ContractEntityFilter postfilterControllerFilter = new ContractEntityFilter("PostfilterController");
    private readonly ContractEntityFilter editorFocusFilter = new ContractEntityFilter("EditorFocus");
    
    /// <summary>
    /// Index of the "&lt;use camera setup&gt;" entry in toolPostfilterList; stays -1 until
    /// RepopulatePostfilterList runs, then becomes 1 because it is the second item added after
    /// Clear.
    /// </summary>
    private int indexOfUseCameraSetup = -1;

    // Indicates that GUI is being updated and shouldn't make changes to engine.
    private readonly ScopeFlag updating = new ScopeFlag();

	  private IContainer components;
	  private ToolStripEx engineTools;
	  private ToolStripButton toolTogglePlayMode;
	  private ToolStripButton toolTogglePause;
	  private ToolStripLabel toolGamespeedLabel;
    private ToolStripTextBox toolGamespeedMultiplier;
    private ToolStripSeparator toolStripSeparator1;
	  private ToolStripButton toolSetOffset;
	  private ToolStripTextBox toolTransformX;
    private ToolStripTextBox toolTransformY;
    private ToolStripTextBox toolTransformZ;
    private ToolStripComboBox toolEditorFocusList;
    private ToolStripComboBox toolPostfilterList;
    private ToolStripComboBox toolCameraList;
	  private ToolStripButton toolCameraProjection;
	  private ToolStripButton toolGameOutput;
    private ToolStripButton toolRoomsEnabled;
    private ToolStripSeparator toolStripSeparator7;
    private ToolStripButton toolGameMouseInput;
	  private ToolStripButton toolDisconnectEngine;
	  private ToolStripSeparator toolStripSeparator2;
	  private ToolStripComboBox toolViewportList;
    private ToolStripSeparator toolStripSeparator8;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripButton toolGameKeyboardInput;
    private ToolStripButton toolStripButtonFullscreen;
    private ToolStripButton buttonOpenViewportSettings;
    private ToolStripButton buttonToggleMicroprofilers;
    private ToolStripButton buttonToggleDebug9;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripLabel toolExposureLabel;
    private ToolStripTextBox toolExposureMultiplier;
    private ToolStripSeparator toolStripSeparatorTimeOfDay;
    private ToolStripButton toolTimeOfDayButton;
    private ToolStripLabel toolTimeOfDayLabel;
    private ToolStripButton buttonToggleClothBindPose;
    private GameSpeedMultiplierTrack gameSpeedMultiplierTrack;
    private ExposureMultiplierTrack exposureMultiplierTrack;
    private TimeOfDayTrack timeOfDayTrack;

    /// <summary>
    /// Used to interface back to <see cref="EngineView"/> e.g. when changing the current viewport.
    /// </summary>
    private EngineView engineView;

    /// <summary>
    /// Handles modification of engine properties when working in GUI.
    /// </summary>
    private PropertyChangeHandlerList changeList;

    /// <summary>
    /// Supplies the X/Y/Z text, the Modifiable flag and OffsetMode for the type-in boxes, and
    /// raises PropertyChanged while AddSceneEventHandlers is in effect.
    /// </summary>
    private TransformTypeInBinder typeInBinder;

    /// <summary>
    /// Updates "toolViewportList" when the list of viewports or the active one changes.
    /// </summary>
    private ComboBoxUpdater viewportListUpdater;

    /// <summary>
    /// Same caching as viewportListUpdater for the camera, postfilter and editor focus lists; all
    /// four are created in Initialize before any repopulate, since repopulating calls Synchronize
    /// on them.
    /// </summary>
    private ComboBoxUpdater cameraListUpdater;
    private ComboBoxUpdater postfilterListUpdater;
    private ComboBoxUpdater editorFocusListUpdater;

    /// <summary>
    /// Set through the Scene property, which also passes it on to the binder and the three filters;
    /// AddSceneEntities reads it to resolve entity names.
    /// </summary>
    private Scene scene;

    // Caching of combo-boxes
    // Handles updating items in combobox, while keeping the items in sync with the cached values.
    private sealed class ComboBoxUpdater
    {
      /// <summary>
      /// The wrapped combo box; the updater subscribes to its SelectedIndexChanged for its whole
      /// lifetime.
      /// </summary>
      readonly ToolStripComboBox comboBox;
      /// <summary>
      /// Last index this updater believes is selected; compared in the setter so a refresh that
      /// finds the same value does not touch the combo box.
      /// </summary>
      int cachedSelectedIndex;


      /// <summary>
      /// Reads the current selection as the starting cache and listens for selection changes made
      /// by anything else, such as the user or the Cycle methods.
      /// </summary>
      public ComboBoxUpdater(ToolStripComboBox comboBox)
      {
        this.comboBox = comboBox;

        // Initialize cache.
        cachedSelectedIndex = comboBox.SelectedIndex;
        comboBox.SelectedIndexChanged += comboBox_SelectedIndexChanged;
      }

      /// <summary>
      /// Fires both for user selection and for writes made by the SelectedIndex setter; in both
      /// cases the cache ends up equal to the control.
      /// </summary>
      void comboBox_SelectedIndexChanged(object sender, EventArgs e)
      {
        // Something else than us changed the combobox.
        // Synchronize the cache with the gui.
        cachedSelectedIndex = comboBox.SelectedIndex;
      }


      /// <summary>
      /// Adjust combo box to selected index. To be called from server window.
      /// </summary>
      public int SelectedIndex
      {
        set
        {
          // Skipping an equal value keeps periodic refreshes from re-raising SelectedIndexChanged,
          // whose toolbar handlers write the selection back into the engine.
          if (value != cachedSelectedIndex)
          {
            // Raises SelectedIndexChanged synchronously, so the toolbar's own handler for this
            // list runs before the cache is assigned below.
            comboBox.SelectedIndex = value;
            cachedSelectedIndex = value;
          }
        }
        get
        {
          return cachedSelectedIndex;
        }
      }


      /// <summary>
      /// Re-sync it manually after working on comboBox.Items.
      /// </summary>
      public void Synchronize()
      {
        // After Items is cleared or refilled the control's selection can move without the cache
        // seeing it; reading it back here keeps the setter's equality check from skipping a write
        // that is needed.
        cachedSelectedIndex = comboBox.SelectedIndex;
      }
    }


    /// <summary>
    /// Filter events are hooked here, before Initialize, so list refreshes follow scene changes
    /// from the start; the matching unsubscriptions are in Dispose.
    /// </summary>
    public EngineViewToolbar()
    {
      InitializeComponent();

	    cameraFilter.Changed           += OnCameraListChanged;
      postfilterControllerFilter.Changed += OnPostfilterListChanged;
	    editorFocusFilter.Changed          += OnEditorFocusListChanged;
    }


    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Dispose reads typeInBinder, changeList and engineView, so it expects Initialize to have
        // run first.
        typeInBinder.Unregister();
        changeList.Clear();
	      cameraFilter.Changed           -= OnCameraListChanged;
        postfilterControllerFilter.Changed -= OnPostfilterListChanged;
        editorFocusFilter.Changed          -= OnEditorFocusListChanged;

        // These four unsubscriptions mirror the ones added in Initialize so the viewport
        // controller no longer calls into this control.
        ViewportController viewportController = engineView.ViewportController;
        viewportController.ViewportApplied         -= OnViewportsChanged;
        viewportController.ViewportAdded           -= OnViewportsChanged;
        viewportController.ViewportRemoved         -= OnViewportsChanged;
        viewportController.ViewportPropertyChanged -= OnViewportsChanged;

        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }


    public void Initialize(EngineView engineView)
    {
      this.engineView = engineView;

      // Seeds the list directly; RepopulateViewportList later clears and refills it the same way.
      toolViewportList.Items.AddRange(engineView.ViewportController.Viewports);

      if (toolViewportList.Items.Count > 0 && engineView.ViewportController.ActiveViewport != null)
      {
		    toolViewportList.SelectedItem = engineView.ViewportController.ActiveViewport;
	    }


      typeInBinder = new TransformTypeInBinder(engineView.Engines, toolSetOffset);

	    // Subscribes to engine property changes; the list is cleared again in Dispose.
	    changeList = CreateChangeHandlerList();

      ViewportController viewportController = engineView.ViewportController;
      viewportController.ViewportApplied         += OnViewportsChanged;
      viewportController.ViewportAdded           += OnViewportsChanged;
      viewportController.ViewportRemoved         += OnViewportsChanged;
      viewportController.ViewportPropertyChanged += OnViewportsChanged;

      gameSpeedMultiplierTrack = new GameSpeedMultiplierTrack(engineView);
      exposureMultiplierTrack = new ExposureMultiplierTrack(engineView);
      timeOfDayTrack = new TimeOfDayTrack(engineView);
      // Closing the time-of-day popup asks the engine to rebuild box reflections, see
      // OnClosedTimeOfDaySlider.
      timeOfDayTrack.Deactivate += OnClosedTimeOfDaySlider;

      // Initialize toolbar list updaters.
      viewportListUpdater = new ComboBoxUpdater(toolViewportList);
      cameraListUpdater = new ComboBoxUpdater(toolCameraList);
      postfilterListUpdater = new ComboBoxUpdater(toolPostfilterList);
      editorFocusListUpdater = new ComboBoxUpdater(toolEditorFocusList);

      // The lists are filled only after their updaters exist, and the refresh comes last so the
      // filled lists can be matched against engine values.
      RepopulateCameraList();
      RepopulatePostfilterList();
      RepopulateViewportList();
      RepopulateEditorFocusList();

      UpdateGUIFromDataModel();
    }


    public Scene Scene
    {
      get
      {
        return scene;
      }
      // Must be assigned after Initialize, because it passes the scene on to typeInBinder, which
      // Initialize creates.
      set
      {
        scene = value;
        typeInBinder.Scene = scene;
        cameraFilter.Scene = scene;
        postfilterControllerFilter.Scene = scene;
        editorFocusFilter.Scene = scene;
      }
    }


    /// <summary>
    /// Pairs with AddSceneEventHandlers; each Add adds one more subscription, so a second Add
    /// without a Remove would make each binder change refresh the toolbar twice.
    /// </summary>
    public void RemoveSceneHandlers()
    {
      typeInBinder.PropertyChanged -= typeInBinder_OnPropertyChanged;
    }


    public void AddSceneEventHandlers()
    {
      typeInBinder.PropertyChanged += typeInBinder_OnPropertyChanged;
    }


    /// <summary>
    /// Updates GUI from data model.
    /// </summary>
    public void UpdateGUIFromDataModel()
    {
      // While the flag is set, selection handlers fired by the writes below still update the
      // engine but skip FocusEditorServerWindow.
      using (updating.Set())
      {
        bool engineConnected = engineView.Engines.ActiveEngine.Connection.IsConnected;
        bool notStopped = engineView.Engines.PlayMode != PlayMode.Stopped;

        // Play mode.
        toolTogglePlayMode.Enabled = engineConnected;
	      // Text, tooltip and image are swapped only when the checked state actually flips, so
	      // repeated refreshes leave the button untouched.
	      if (toolTogglePlayMode.Checked != notStopped)
	      {
          toolTogglePlayMode.Checked = notStopped;
          toolTogglePlayMode.Text    = notStopped ? "Stop" : "Play";
          toolTogglePlayMode.ToolTipText = notStopped ? "Press to stop" : "Press to play";
		      toolTogglePlayMode.Image   = notStopped ? Properties.Resources.control_stop_blue : Properties.Resources.control_play_blue;
	      }
        
        toolTogglePause.Enabled = engineView.Engines.PlayMode != PlayMode.Stopped && engineConnected;
        toolTogglePause.Checked = engineView.Engines.PlayMode == PlayMode.Paused && engineConnected;

        toolGamespeedMultiplier.Enabled = engineConnected;
        toolGamespeedMultiplier.Text = engineView.Engines.EditorGameTimeMultiplier.ToString();

        toolExposureMultiplier.Enabled = engineConnected;
        toolExposureMultiplier.Text = engineView.Engines.EditorExposureMultiplier.ToString();
        exposureMultiplierTrack.UpdateTrackbar();

        toolTimeOfDayButton.Enabled = engineConnected;
        toolTimeOfDayButton.Checked = engineView.Engines.EditorOverrideTimeOfDay;
        toolTimeOfDayLabel.Enabled = engineConnected && toolTimeOfDayButton.Checked;
        // EditorTimeOfDay is read as fractional hours: 13.75 gives hours 13 and minutes (0.75 *
        // 60) = 45, shown as "13:45"; a value of 24.5 becomes one day and 0:30, which hh shows as
        // "00:30".
        toolTimeOfDayLabel.Text = new TimeSpan((int) engineView.Engines.EditorTimeOfDay, (int) ((engineView.Engines.EditorTimeOfDay - Math.Floor(engineView.Engines.EditorTimeOfDay)) * 60), 0).ToString(@"hh\:mm");
        timeOfDayTrack.UpdateTrackbar();


        // Position of entities.
        {
          // The position boxes and the Offset button are usable only when the binder reports its
          // target as modifiable and an engine is connected.
          bool enabled = typeInBinder.Modifiable && engineConnected;
          toolSetOffset.Enabled       = enabled;
          toolTransformX.Enabled      = enabled;
          toolTransformY.Enabled      = enabled;
          toolTransformZ.Enabled      = enabled;

          toolTransformX.Text = typeInBinder.XValueString;
          // Keeping the text selected in a focused box lets the user type over the refreshed value
          // at once.
          if (toolTransformX.Focused)
          {
            toolTransformX.SelectAll();
          }

          toolTransformY.Text = typeInBinder.YValueString;
          if (toolTransformY.Focused)
          {
            toolTransformY.SelectAll();
          }

          toolTransformZ.Text = typeInBinder.ZValueString;
          if (toolTransformZ.Focused)
          {
            toolTransformZ.SelectAll();
          }
        }


        /////////////////////////////////////////////////////////////////////////////
        // Disconnection button
        toolDisconnectEngine.Enabled  = engineConnected;


        /////////////////////////////////////////////////////////////////////////////
        // Viewport Settings drop-down list
        toolViewportList.Enabled = engineConnected;

        // If viewport exists in list
        if (toolViewportList.Items.Count > 0 && engineView.ViewportController.ActiveViewport != null)
        {
          // Get index of current viewport from server (used to know what to display on combo-box in GUI)
	        int viewportIndex = toolViewportList.Items.IndexOf(engineView.ViewportController.ActiveViewport);

	        // Set selected viewport list index (combo box = drop-down box)
          viewportListUpdater.SelectedIndex = viewportIndex;
        }
        else
        {
          // -1 clears the selection when there is no active viewport or no viewports at all.
          viewportListUpdater.SelectedIndex = -1;
        }        


        /////////////////////////////////////////////////////////////////////////////
        toolGameMouseInput.Enabled = engineConnected && notStopped;
        toolGameMouseInput.Checked = engineView.Engines.GameMouseInputEnabled;

        toolGameKeyboardInput.Enabled = engineConnected && notStopped;
        toolGameKeyboardInput.Checked = engineView.Engines.GameKeyboardInputEnabled;

        toolGameOutput.Enabled = engineConnected && notStopped;
        toolGameOutput.Checked = engineView.Engines.GameOutputEnabled;

        toolRoomsEnabled.Enabled = engineConnected;
        toolRoomsEnabled.Checked = engineView.Engines.RoomsEnabled;

        buttonToggleMicroprofilers.Enabled = engineConnected;
        buttonToggleMicroprofilers.Checked = (engineView.Engines.MicroprofileForce != 0);

        buttonToggleDebug9.Enabled = engineConnected;
        buttonToggleDebug9.Checked = (engineView.Engines.Debug9Enabled != 0);

        buttonToggleClothBindPose.Enabled = engineConnected;
        buttonToggleClothBindPose.Checked = engineView.Engines.ClothBindPoseEnabled;

        /////////////////////////////////////////////////////////////////////////////
        toolCameraProjection.Enabled = engineConnected && !engineView.Engines.GameOutputEnabled;        
        // Checked means orthographic; a disabled button always shows unchecked, whatever the
        // camera's projection.
        toolCameraProjection.Checked = toolCameraProjection.Enabled && !engineView.Engines.Camera.CameraProjectionTypePerspective;

        // Camera Drop-down
        toolCameraList.Enabled = engineConnected && !engineView.Engines.GameOutputEnabled && toolCameraList.Items.Count > 0;
        if (toolCameraList.Enabled)
        {
          int index = FindCameraIndex(engineView.Engines.Camera.EditorCameraDropdown);
          if (index == -1)
          {
            // A camera that is not in the list falls back to index 0, the "Default Camera" entry
            // that RepopulateCameraList always adds first.
            index = 0;
          }
          
          cameraListUpdater.SelectedIndex = index;
        }
        else
        {
          cameraListUpdater.SelectedIndex = -1;
        }

        toolPostfilterList.Enabled = engineConnected && !engineView.Engines.GameOutputEnabled && toolCameraList.Items.Count > 0;
        if (toolPostfilterList.Enabled)
        {
          int index = FindPostFilterIndex(engineView.Engines.ActivePostfilter);

          if (!engineView.Engines.OverridePostfilter)
          {
            index = this.indexOfUseCameraSetup;
          }
          
          if (index == -1)
          {
            index = 0;
          }
          
          postfilterListUpdater.SelectedIndex = index;
        }
        else
        {
          postfilterListUpdater.SelectedIndex = -1;
        }

        toolEditorFocusList.Enabled = engineConnected;
        editorFocusListUpdater.SelectedIndex = FindEditorFocusIndex(engineView.Engines.ActiveEditorFocus);
      }
    }


    /// <summary>
    /// Each entry routes one named property's change on the engine list, its active connection or
    /// its camera to OnEnginePropertyChanged, which refreshes the whole toolbar.
    /// </summary>
    private PropertyChangeHandlerList CreateChangeHandlerList()
    {
      EngineControllerList engines = engineView.Engines;

      PropertyChangeHandlerList list = new PropertyChangeHandlerList();
      list.Add(engines, "EditorGameTimeMultiplier", OnEnginePropertyChanged);
      list.Add(engines, "EditorExposureMultiplier", OnEnginePropertyChanged);
      list.Add(engines, "EditorOverrideTimeOfDay", OnEnginePropertyChanged);
      list.Add(engines, "EditorTimeOfDay", OnEnginePropertyChanged);
      list.Add(engines, "PlayMode", OnEnginePropertyChanged);
      list.Add(engines.ActiveEngine.Connection, "IsConnected", OnEnginePropertyChanged);
      list.Add(engines.Camera, "EditorCameraDropdown", OnEnginePropertyChanged);
      list.Add(engines, "ActivePostfilter", OnEnginePropertyChanged);
      list.Add(engines, "OverridePostfilter", OnEnginePropertyChanged);
      list.Add(engines, "GameMouseInputEnabled", OnEnginePropertyChanged);
      list.Add(engines, "GameKeyboardInputEnabled", OnEnginePropertyChanged);
      list.Add(engines, "GameOutputEnabled", OnEnginePropertyChanged);
      list.Add(engines, "RoomsEnabled", OnEnginePropertyChanged);
      list.Add(engines.Camera, "CameraProjectionTypePerspective", OnEnginePropertyChanged);
      return list;
    }


    /// <summary>
    /// Linear search by reference equality over the list's EntityInfo items; returns -1 when
    /// nothing matches and leaves the fallback to the caller.
    /// </summary>
    private int FindCameraIndex(EntityModel.EntityReference entityRef)
    {
      for (int i = 0; i < toolCameraList.Items.Count; ++i)
      {
        EntityInfo info = toolCameraList.Items[i] as EntityInfo;
        if (info.EntityReference == entityRef)
        {
          return i;
        }
      }
      return -1;
    }


    private int FindPostFilterIndex(EntityModel.EntityReference entityRef)
    {
      for (int i = 0; i < toolPostfilterList.Items.Count; ++i)
      {
        EntityInfo info = toolPostfilterList.Items[i] as EntityInfo;
        if (info.EntityReference == entityRef)
        {
          return i;
        }
      }
      return -1;
    }


    private int FindEditorFocusIndex(EntityModel.EntityReference entityRef)
    {
      for (int i = 0; i < toolEditorFocusList.Items.Count; ++i)
      {
        EntityInfo info = toolEditorFocusList.Items[i] as EntityInfo;
        if (info.EntityReference == entityRef)
        {
          return i;
        }
      }
      if (toolEditorFocusList.Items.Count > 0)
      {
        return 0;
      }
      return -1;
    }


    /////////////////////////////////////////////////////////////////////////////
    // Event handlers

    private void disconnectEngineToolStripButton1_Click(object sender, EventArgs e)
    {
	    engineView.DisconnectActiveEngine();
    }


    /// <summary>
    /// Binder changes can arrive off the UI thread; BeginInvoke queues the same method on the UI
    /// thread and returns, and the queued call then refreshes.
    /// </summary>
    private void typeInBinder_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new GenericDelegates.VoidFunc<object, System.ComponentModel.PropertyChangedEventArgs>(typeInBinder_OnPropertyChanged), sender, e);
        return;
      }

      UpdateGUIFromDataModel();
    }


    /// <summary>
    /// Same UI-thread marshalling as typeInBinder_OnPropertyChanged, used for every property
    /// registered in CreateChangeHandlerList.
    /// </summary>
    private void OnEnginePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new GenericDelegates.VoidFunc<object, System.ComponentModel.PropertyChangedEventArgs>(OnEnginePropertyChanged), sender, args);
        return;
      }
      UpdateGUIFromDataModel();
    }


    /////////////////////////////////////////////////////////////////////////////
    private void RepopulateCameraList()
    {
      toolCameraList.Items.Clear();
      // The fixed first entry guarantees the list is never empty, which the camera fallback to
      // index 0 and CycleCameraSelectedInDropdown rely on.
      toolCameraList.Items.Add(new EntityInfo(EngineHelpers.DefaultCameraRef, "Default Camera"));

      AddSceneEntities(toolCameraList, cameraFilter);
      
      ResizeComboBox(toolCameraList);
      
      cameraListUpdater.Synchronize();
    }


    /// <summary>
    /// Adds the filter's entities to the list. Entities no longer found in the scene are left out.
    /// Exposed entities are shown as "Owner.Exposed".
    /// </summary>
    private void AddSceneEntities(ToolStripComboBox list, ContractEntityFilter filter)
    {
      foreach (var entityRef in filter.Entities)
      {
        // References whose entity cannot be found in the scene are dropped silently, so the list
        // can hold fewer items than the filter.
        var entity = scene.FindEntity(entityRef.entityID);
        if (entity != null)
        {
          var entityName = entity.Name;
          if (!string.IsNullOrEmpty(entityRef.exposedEntity))
          {
            // For example an entity named "Ship" with exposed entity "Cam" is listed as
            // "Ship.Cam".
            entityName = entityName + "." + entityRef.exposedEntity;
          }
          list.Items.Add(new EntityInfo(entityRef, entityName));
        }
      }
    }


    /// <summary>
    /// Rebuilds and refreshes on the UI thread; filter changes may be raised from another thread.
    /// </summary>
    private void OnCameraListChanged()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new GenericDelegates.VoidFunc(OnCameraListChanged));
        return;
      }
      RepopulateCameraList();
      UpdateGUIFromDataModel();
    }


    /////////////////////////////////////////////////////////////////////////////
    private void RepopulatePostfilterList()
    {
      toolPostfilterList.Items.Clear();
      toolPostfilterList.Items.Add(new EntityInfo(new EntityModel.EntityReference(), "<none>"));
      indexOfUseCameraSetup = toolPostfilterList.Items.Add(new EntityInfo(new EntityModel.EntityReference(), "<use camera setup>"));

      AddSceneEntities(toolPostfilterList, postfilterControllerFilter);

      ResizeComboBox(toolPostfilterList);

      postfilterListUpdater.Synchronize();
    }


    private void OnPostfilterListChanged()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new GenericDelegates.VoidFunc(OnPostfilterListChanged));
        return;
      }

      RepopulatePostfilterList();
      UpdateGUIFromDataModel();
    }


    /////////////////////////////////////////////////////////////////////////////
    private void RepopulateEditorFocusList()
    {
      toolEditorFocusList.Items.Clear();
      toolEditorFocusList.Items.Add(new EntityInfo(new EntityModel.EntityReference(), "<none>"));

      AddSceneEntities(toolEditorFocusList, editorFocusFilter);

      ResizeComboBox(toolEditorFocusList);

      editorFocusListUpdater.Synchronize();
    }


    private void OnEditorFocusListChanged()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new GenericDelegates.VoidFunc(OnEditorFocusListChanged));
        return;
      }

      RepopulateEditorFocusList();
      UpdateGUIFromDataModel();
    }


    /// <summary>
    /// Widens only the drop-down part, never the box: the width is the larger of the current width
    /// and each item's measured text width plus 10 pixels, e.g. a 107-pixel box whose longest text
    /// measures 140.3 gets a 150-pixel drop-down.
    /// </summary>
    private static void ResizeComboBox(ToolStripComboBox comboBox)
    {
      int width = comboBox.Width;
      System.Drawing.Graphics g = comboBox.ComboBox.CreateGraphics();

      foreach (object item in comboBox.Items)
      {
        System.Drawing.SizeF size = g.MeasureString(item.ToString(), comboBox.Font);
        int w = (int)size.Width + 10;
        width = Math.Max(w, width);
      }

      comboBox.DropDownWidth = width;
    }


    /// <summary>
    /// The button is CheckOnClick, but its checked state is reset from the engine's play mode on
    /// the next refresh.
    /// </summary>
    private void toolTogglePause_click(object sender, EventArgs e)
    {
      engineView.TogglePause();
    }


    private void toolTogglePlayMode_Click(object sender, EventArgs e)
    {
	    this.engineView.TogglePlayMode();
    }


	  private void OnTypeInValueLeave(object sender, EventArgs e)
	  {
      typeInBinder.XValueString = toolTransformX.Text;
    }


    private void OnGameMouseInputCheckChanged(object sender, EventArgs e)
    {
      // ToolStripButton flips Checked before raising Click, so the handler reads the state the
      // user just chose.
      engineView.Engines.GameMouseInputEnabledInPlayMode = toolGameMouseInput.Checked;
      FocusEditorServerWindow();
    }


    private void OnGameKeyboardInputCheckChanged(object sender, EventArgs e)
    {
      engineView.Engines.GameKeyboardInputEnabledInPlayMode = toolGameKeyboardInput.Checked;
      FocusEditorServerWindow();
    }


    private void OnGameOutputCheckedChange(object sender, EventArgs e)
    {
      // Game output is stored separately for stopped and running modes; the current play mode
      // picks which one this click changes, and the combined GameOutputEnabled is what the refresh
      // reads back.
      if (engineView.Engines.PlayMode == PlayMode.Stopped)
      {
        engineView.Engines.GameOutputEnabledWhileStopped = toolGameOutput.Checked;
      }
      else
      {
        engineView.Engines.GameOutputEnabledWhileNotStopped = toolGameOutput.Checked;
      }
      FocusEditorServerWindow();
    }


    private void OnRoomsEnabledCheckedChange(object sender, EventArgs e)
    {
      if (engineView.Engines.PlayMode == PlayMode.Stopped)
      {
        engineView.Engines.RoomsEnabledWhileStopped = toolRoomsEnabled.Checked;
      }
      else
      {
        engineView.Engines.RoomsEnabledWhileNotStopped = toolRoomsEnabled.Checked;
      }
      FocusEditorServerWindow();
    }


    private void OnCameraProjectionCheckChanged(object sender, EventArgs e)
    {
      if (engineView.Engines.PlayMode == PlayMode.Stopped)
      {
        // Checked means orthographic, hence the negation when storing the perspective flag.
        engineView.Engines.Camera.CameraProjectionTypePerspectiveWhileStopped = !toolCameraProjection.Checked;
      }
      else
      {
        engineView.Engines.Camera.CameraProjectionTypePerspectiveWhileNotStopped = !toolCameraProjection.Checked;
      }
      FocusEditorServerWindow();
    }


    private void OnCameraListSelectedIndexChanged(object sender, EventArgs e)
    {
      EngineControllerList engines = engineView.Engines;

      // -1 occurs while the list is being cleared or when a refresh clears the selection; nothing
      // is written to the engine then.
      if (toolCameraList.SelectedIndex == -1)
      {
        return;
      }

      if (engines.PlayMode == PlayMode.Stopped)
      {
        // The camera choice is stored per mode as well, matching the tooltip that says it is kept
        // separately for stop and play mode.
        engines.Camera.CameraSelectedInDropdownWhileStopped = ((EntityInfo) toolCameraList.Items[toolCameraList.SelectedIndex]).EntityReference;
      }
      else
      {
        engines.Camera.CameraSelectedInDropdownWhileNotStopped = ((EntityInfo) toolCameraList.Items[toolCameraList.SelectedIndex]).EntityReference;
      }
      FocusEditorServerWindow();
    }


    private void OnActiveEditorFocusDropdownChange(object sender, EventArgs e)
    {
      int selectedIndex = toolEditorFocusList.SelectedIndex;
      if (selectedIndex == -1)
      {
        return;
      }

      EngineControllerList engines = engineView.Engines;
      EntityModel.EntityReference entityRef = ((EntityInfo) toolEditorFocusList.Items[selectedIndex]).EntityReference;
      engines.ActiveEditorFocus = entityRef;
      FocusEditorServerWindow();
    }

    
    private void OnActivePostfilterDropdownChange(object sender, EventArgs e)
    {
      int selectedIndex = toolPostfilterList.SelectedIndex;
      if (selectedIndex == -1)
      {
        return;
      }

      EngineControllerList engines = engineView.Engines;
      EntityModel.EntityReference entityRef = ((EntityInfo) toolPostfilterList.Items[selectedIndex]).EntityReference;

      // Working with the "<use camera setup>" item.
      bool overridePostfilter = true;
      if (selectedIndex == indexOfUseCameraSetup)
      {
        G2Debug.Assert(entityRef.IsNull);
        overridePostfilter = false;
      }

      if (engines.PlayMode == PlayMode.Stopped)
      {
        engines.OverridePostfilterWhileStopped = overridePostfilter;
        engines.ActivePostfilterWhileStopped   = entityRef;
      }
      else
      {
        engines.OverridePostfilterWhileNotStopped = overridePostfilter;
        engines.ActivePostfilterWhileNotStopped   = entityRef;
      }
      FocusEditorServerWindow();
    }


    internal void CycleCameraSelectedInDropdown()
    {
      // Wraps to the first entry: with 3 items, index 2 goes to 0, and an empty selection (-1)
      // also goes to 0; the list always holds at least the "Default Camera" entry after
      // Initialize.
      int selectedIndex = (toolCameraList.SelectedIndex + 1) % toolCameraList.Items.Count;
      // Setting the index raises SelectedIndexChanged, so the regular dropdown handler stores the
      // new camera in the engine.
      toolCameraList.SelectedIndex = selectedIndex;
    }


    internal void CycleActivePostfilter()
    {
      // Same wrap-around as the camera cycle; the list always holds its two fixed entries, so the
      // modulo never sees zero.
      int selectedIndex = (toolPostfilterList.SelectedIndex + 1) % toolPostfilterList.Items.Count;
      toolPostfilterList.SelectedIndex = selectedIndex;
    }


    internal void CycleEditorFocus()
    {
      int selectedIndex = (toolEditorFocusList.SelectedIndex + 1) % toolEditorFocusList.Items.Count;
      toolEditorFocusList.SelectedIndex = selectedIndex;
    }


    internal void ToggleDebug9(bool setLocation)
    {
      // With setLocation the value is set to 2; otherwise 0 becomes 1 and any non-zero value
      // becomes 0. The button shows checked for any non-zero value.
      if (setLocation)
      {
        this.engineView.Engines.Debug9Enabled = 2;
      }
      else
      {
        this.engineView.Engines.Debug9Enabled = ((this.engineView.Engines.Debug9Enabled == 0) ? 1 : 0);
      }

      UpdateGUIFromDataModel();
    }


    /// <summary>
    /// Flips the flag and refreshes at once so the button's checked state follows.
    /// </summary>
    internal void ToggleClothBindPose()
    {
      this.engineView.Engines.ClothBindPoseEnabled = !this.engineView.Engines.ClothBindPoseEnabled;
      UpdateGUIFromDataModel();
    }


    private void FocusEditorServerWindow()
    {
      // Hack: forces update. Server window actually changes a tiny bit when focused due to selection highlight.
      if (!updating.IsSet)
      {
        engineView.FocusEditorServerWindow();
      }
    }


    private void toolGamespeedMultiplier_TextChanged(object sender, EventArgs e)
    {
	    // Convert.ToSingle uses the current culture; the box is read-only and is filled from
	    // EditorGameTimeMultiplier.ToString() on refresh. Mono's text box reports an empty text
	    // first when its text is set; that step carries no value.
	    if (this.toolGamespeedMultiplier.Text.Length == 0)
	      return;
	    // Convert.ToSingle throws FormatException on text it cannot parse.
	    this.engineView.Engines.EditorGameTimeMultiplier = Convert.ToSingle(this.toolGamespeedMultiplier.Text);
    }


    private void OnActiveViewportListChange(object sender, EventArgs e)
    {
      // SelectedItem is null when nothing is selected, so the cast below passes null to the
      // viewport controller in that case.
      object   selectedItem  = toolViewportList.SelectedItem;

      // Design and play-mode viewports are stored separately; the current play mode picks which
      // one the selection sets.
      if (engineView.Engines.PlayMode == PlayMode.Stopped)
	    {
        engineView.ViewportController.DesignViewport = selectedItem as ViewportSettings;
	    }
	    else
	    {
        engineView.ViewportController.PlaymodeViewport = selectedItem as ViewportSettings;
	    }

      FocusEditorServerWindow();
	  }


    /// <summary>
    /// Any add, remove, apply or property change of a viewport rebuilds the whole list and then
    /// reselects the active viewport.
    /// </summary>
    private void OnViewportsChanged(object sender, ViewportEventArgs e)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new GenericDelegates.VoidFunc<object, ViewportEventArgs>(OnViewportsChanged), sender, e);
        return;
      }

      RepopulateViewportList();
      UpdateGUIFromDataModel();
    }


    private void RepopulateViewportList()
    {
      toolViewportList.Items.Clear();
      // Refilling the list can change the selection, so the updater's cache is read back
      // afterwards.
      toolViewportList.Items.AddRange(engineView.ViewportController.Viewports);
      viewportListUpdater.Synchronize();
    }


    private void toolTransformY_Leave(object sender, EventArgs e)
    {
      typeInBinder.YValueString = toolTransformY.Text;
    }


    private void toolTransformZ_Leave(object sender, EventArgs e)
    {
      typeInBinder.ZValueString = toolTransformZ.Text;
    }


    private void toolSetOffset_Click(object sender, EventArgs e)
    {
      // CheckOnClick has already flipped the button, so the binder receives the new offset or
      // absolute mode.
      typeInBinder.OffsetMode = toolSetOffset.Checked;
    }


    private void toolTransformX_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Enter commits the typed value; Handled stops the text box from processing the key itself,
      // and selecting all readies the box for the next value.
      if (e.KeyChar == '\r')
      {
        e.Handled = true;
        typeInBinder.XValueString = toolTransformX.Text;
        toolTransformX.SelectAll();
      }
    }


    private void toolTransformY_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        e.Handled = true;
        typeInBinder.YValueString = toolTransformY.Text;
        toolTransformY.SelectAll();
      }
    }


    private void toolTransformZ_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        e.Handled = true;
        typeInBinder.ZValueString = toolTransformZ.Text;
        toolTransformZ.SelectAll();
      }
    }


    private void OnMouseDownGameSpeed(object sender, EventArgs e)
    {
      MouseEventArgs me = e as MouseEventArgs;
      // A right click resets game speed to 1.0 without opening the popup.
      if (me != null && me.Button == System.Windows.Forms.MouseButtons.Right)
      {
        engineView.Engines.EditorGameTimeMultiplier = 1.0f;
        return;
      }
       
      // The label and the box both toggle the popup; when it is already visible a click hides it.
      if (gameSpeedMultiplierTrack.Visible)
      {
        gameSpeedMultiplierTrack.Hide();
        return;
      }
      gameSpeedMultiplierTrack.Show();
      // The popup is placed at a fixed client point of this toolbar converted to screen
      // coordinates, then activated so it takes focus.
      gameSpeedMultiplierTrack.Location = PointToScreen(new System.Drawing.Point(118, 23));
      gameSpeedMultiplierTrack.BringToFront();
      gameSpeedMultiplierTrack.Activate();
      this.gameSpeedMultiplierTrack.UpdateTrackbar();
    }


    private void OnClickExposure(object sender, EventArgs e)
    {
      if (exposureMultiplierTrack.Visible)
      {
        exposureMultiplierTrack.Hide();
        return;
      }
      exposureMultiplierTrack.Show();
      exposureMultiplierTrack.Location = PointToScreen(new System.Drawing.Point(320, 23));
      exposureMultiplierTrack.BringToFront();
      exposureMultiplierTrack.Activate();
      this.exposureMultiplierTrack.UpdateTrackbar();
    }


    private void OnClickTimeOfDay(object sender, EventArgs e)
    {
      // The button is CheckOnClick, so Checked already holds the new override state; the refresh
      // runs before the engine call so the label updates first.
      engineView.Engines.EditorOverrideTimeOfDay = toolTimeOfDayButton.Checked;
      this.UpdateGUIFromDataModel();
      // After the override changes, the engine is asked to run "RebuildBoxReflections" with no
      // arguments and no reply.
      engineView.Engines.ActiveEngine.Connection.CallNoReturn("RebuildBoxReflections", new object[0]);
    }


    private void OnClickTimeOfDaySlider(object sender, EventArgs e)
    {
      if (timeOfDayTrack.Visible)
      {
        timeOfDayTrack.Hide();
        return;
      }
      timeOfDayTrack.Show();
      timeOfDayTrack.Location = PointToScreen(new System.Drawing.Point(510, 23));
      timeOfDayTrack.BringToFront();
      timeOfDayTrack.Activate();
      timeOfDayTrack.UpdateTrackbar();
    }


    /// <summary>
    /// Raised when the time-of-day popup loses activation, subscribed in Initialize.
    /// </summary>
    private void OnClosedTimeOfDaySlider(object sender, EventArgs e)
    {
      engineView.Engines.ActiveEngine.Connection.CallNoReturn("RebuildBoxReflections", new object[0]);
    }


    private void UpdateExposureFromTextBox()
    {
      float mult;
      // Text that does not parse in the current culture is ignored; the next refresh writes the
      // engine's value back into the box.
      if (float.TryParse(this.toolExposureMultiplier.Text, out mult))
      {
        // Values are clamped to at least 0.0001, so "0" or "-2" both store 0.0001.
        mult = Math.Max(mult, 0.0001f);
        engineView.Engines.EditorExposureMultiplier = mult;
      }
    }


    private void toolExposureMultiplier_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (e.KeyChar == '\r')
      {
        e.Handled = true;
        UpdateExposureFromTextBox();
      }
    }


    /// <summary>
    /// Leaving the box commits the same way as pressing Enter.
    /// </summary>
    private void OnExposureMultiplierLeave(object sender, EventArgs e)
    {
      UpdateExposureFromTextBox();
    }


    /// <summary>
    /// Builds the controls, sets their layout, images and tooltips, and wires every event handler
    /// used above; items with Right alignment are laid out from the right edge of the strip.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(EngineViewToolbar));
      this.engineTools = new ToolStripEx();
      this.toolTogglePlayMode = new ToolStripButton();
      this.toolTogglePause = new ToolStripButton();
      this.toolStripSeparator4 = new ToolStripSeparator();
      this.toolGamespeedLabel = new ToolStripLabel();
      this.toolGamespeedMultiplier = new ToolStripTextBox();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.toolSetOffset = new ToolStripButton();
      this.toolTransformX = new ToolStripTextBox();
      this.toolTransformY = new ToolStripTextBox();
      this.toolTransformZ = new ToolStripTextBox();
      this.toolPostfilterList = new ToolStripComboBox();
      this.toolCameraList = new ToolStripComboBox();
      this.toolEditorFocusList = new ToolStripComboBox();
      this.toolGameOutput = new ToolStripButton();
      this.toolRoomsEnabled = new ToolStripButton();
      this.toolStripSeparator7 = new ToolStripSeparator();
      this.toolGameKeyboardInput = new ToolStripButton();
      this.toolGameMouseInput = new ToolStripButton();
      this.toolStripSeparator2 = new ToolStripSeparator();
      this.toolCameraProjection = new ToolStripButton();
      this.buttonToggleMicroprofilers = new ToolStripButton();
      this.buttonToggleDebug9 = new ToolStripButton();
      this.buttonOpenViewportSettings = new ToolStripButton();
      this.buttonToggleDebug9 = new ToolStripButton();
      this.buttonToggleClothBindPose = new ToolStripButton();
      this.buttonToggleMicroprofilers = new ToolStripButton();
      this.toolViewportList = new ToolStripComboBox();
      this.toolStripButtonFullscreen = new ToolStripButton();
      this.toolStripSeparator8 = new ToolStripSeparator();
      this.toolDisconnectEngine = new ToolStripButton();
      this.toolExposureLabel = new ToolStripLabel();
      this.toolExposureMultiplier = new ToolStripTextBox();
      this.toolStripSeparator3 = new ToolStripSeparator();
      this.toolStripSeparatorTimeOfDay = new ToolStripSeparator();
      this.toolTimeOfDayButton = new ToolStripButton();
      this.toolTimeOfDayLabel = new ToolStripLabel();
      this.engineTools.SuspendLayout();
      this.SuspendLayout();

      //
      // toolbar
      //
      this.engineTools.ClickThrough = true;
      this.engineTools.Dock = DockStyle.Fill;
      this.engineTools.GripStyle = ToolStripGripStyle.Hidden;
      this.engineTools.Items.AddRange(new ToolStripItem[] {
            this.toolTogglePlayMode,
            this.toolTogglePause,
            this.toolStripSeparator4,
            this.toolGamespeedLabel,
            this.toolGamespeedMultiplier,
            this.toolStripSeparator1,
            this.toolSetOffset,
            this.toolTransformX,
            this.toolTransformY,
            this.toolTransformZ,
            this.toolPostfilterList,
            this.toolCameraList,
            this.toolEditorFocusList,
            this.toolGameOutput,
            this.toolRoomsEnabled,
            this.toolStripSeparator7,
            this.toolGameKeyboardInput,
            this.toolGameMouseInput,
            this.toolStripSeparator2,
            this.toolCameraProjection,
            this.buttonToggleMicroprofilers,
            this.buttonToggleDebug9,
            this.buttonToggleClothBindPose,
            this.buttonOpenViewportSettings,
            this.toolViewportList,
            this.toolStripButtonFullscreen,
            this.toolStripSeparator8,
            this.toolDisconnectEngine,
            this.toolStripSeparator3,
            this.toolExposureLabel,
            this.toolExposureMultiplier,
            this.toolStripSeparatorTimeOfDay,
            this.toolTimeOfDayButton,
            this.toolTimeOfDayLabel});
      this.engineTools.Location = new System.Drawing.Point(0, 0);
      this.engineTools.Name = "engineTools";
      this.engineTools.Size = new System.Drawing.Size(1090, 27);
      this.engineTools.TabIndex = 2;
      this.engineTools.Text = "toolStrip1";

      //
      // toolTogglePlayMode
      //
      this.toolTogglePlayMode.AutoToolTip = false;
      this.toolTogglePlayMode.Image = Properties.Resources.control_play_blue;
      this.toolTogglePlayMode.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolTogglePlayMode.Name = "toolTogglePlayMode";
      this.toolTogglePlayMode.Size = new System.Drawing.Size(49, 24);
      this.toolTogglePlayMode.Text = "Play";
      this.toolTogglePlayMode.ToolTipText = "Press to Play";
      this.toolTogglePlayMode.Click += new EventHandler(this.toolTogglePlayMode_Click);

      //
      // toolTogglePause
      //
      this.toolTogglePause.AutoToolTip = false;
      this.toolTogglePause.CheckOnClick = true;
      this.toolTogglePause.Enabled = false;
      this.toolTogglePause.Image = ((System.Drawing.Image) (resources.GetObject("toolTogglePause.Image")));
      this.toolTogglePause.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolTogglePause.Name = "toolTogglePause";
      this.toolTogglePause.Size = new System.Drawing.Size(23, 24);
      this.toolTogglePause.ToolTipText = "Pause Engine";
      this.toolTogglePause.Click += new EventHandler(this.toolTogglePause_click);

      //
      // toolStripSeparator4
      //
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);

      //
      // toolGamespeedLabel
      //
      this.toolGamespeedLabel.Name = "toolGamespeedLabel";
      this.toolGamespeedLabel.Size = new System.Drawing.Size(39, 24);
      this.toolGamespeedLabel.Text = "Speed";
      this.toolGamespeedLabel.ToolTipText = "Game Time. Useful for tweaking animations or speeding up time";
      this.toolGamespeedLabel.MouseDown += OnMouseDownGameSpeed;

      this.toolGamespeedMultiplier.AcceptsReturn = true;
      this.toolGamespeedMultiplier.AcceptsTab = true;
      this.toolGamespeedMultiplier.MaxLength = 4;
      this.toolGamespeedMultiplier.Name = "toolGamespeedMultiplier";
      this.toolGamespeedMultiplier.ReadOnly = true;
      this.toolGamespeedMultiplier.Size = new System.Drawing.Size(25, 27);
      this.toolGamespeedMultiplier.ToolTipText = "Gamespeed Multiplier";
      this.toolGamespeedMultiplier.MouseDown += OnMouseDownGameSpeed;
      this.toolGamespeedMultiplier.TextChanged += new EventHandler(this.toolGamespeedMultiplier_TextChanged);

      //
      // toolStripSeparator1
      //
      this.toolStripSeparator1.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);

      //
      // toolSetOffset
      //
      this.toolSetOffset.CheckOnClick = true;
      this.toolSetOffset.DisplayStyle = ToolStripItemDisplayStyle.Text;
      this.toolSetOffset.Enabled = false;
      this.toolSetOffset.Image = ((System.Drawing.Image) (resources.GetObject("toolSetOffset.Image")));
      this.toolSetOffset.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolSetOffset.Name = "toolSetOffset";
      this.toolSetOffset.Size = new System.Drawing.Size(43, 24);
      this.toolSetOffset.Text = "Offset";
      this.toolSetOffset.ToolTipText = "Toggles between absolute and offset transformation type-in";
      this.toolSetOffset.Click += new EventHandler(this.toolSetOffset_Click);

      //
      // toolTransformX
      //
      this.toolTransformX.Enabled = false;
      this.toolTransformX.Name = "toolTransformX";
      this.toolTransformX.Size = new System.Drawing.Size(35, 27);
      this.toolTransformX.Leave += new EventHandler(this.OnTypeInValueLeave);
      this.toolTransformX.KeyPress += new KeyPressEventHandler(this.toolTransformX_KeyPress);

      //
      // toolTransformY
      //
      this.toolTransformY.Enabled = false;
      this.toolTransformY.Margin = new System.Windows.Forms.Padding(5, 0, 1, 0);
      this.toolTransformY.Name = "toolTransformY";
      this.toolTransformY.Size = new System.Drawing.Size(35, 27);
      this.toolTransformY.Leave += new EventHandler(this.toolTransformY_Leave);
      this.toolTransformY.KeyPress += new KeyPressEventHandler(this.toolTransformY_KeyPress);

      //
      // toolTransformZ
      //
      this.toolTransformZ.Enabled = false;
      this.toolTransformZ.Margin = new System.Windows.Forms.Padding(5, 0, 1, 0);
      this.toolTransformZ.Name = "toolTransformZ";
      this.toolTransformZ.Size = new System.Drawing.Size(35, 27);
      this.toolTransformZ.Leave += new EventHandler(this.toolTransformZ_Leave);
      this.toolTransformZ.KeyPress += new KeyPressEventHandler(this.toolTransformZ_KeyPress);

      //
      // toolPostfilterList
      //
      this.toolPostfilterList.Alignment = ToolStripItemAlignment.Right;
      this.toolPostfilterList.DropDownStyle = ComboBoxStyle.DropDownList;
      this.toolPostfilterList.Margin = new System.Windows.Forms.Padding(1, 0, 3, 0);
      this.toolPostfilterList.Name = "toolPostfilterList";
      this.toolPostfilterList.Size = new System.Drawing.Size(80, 27);
      this.toolPostfilterList.ToolTipText = "Active Postfilter. (Ctrl+3)";
      this.toolPostfilterList.SelectedIndexChanged += new EventHandler(this.OnActivePostfilterDropdownChange);

      //
      // toolCameraList
      //
      this.toolCameraList.Alignment = ToolStripItemAlignment.Right;
      this.toolCameraList.DropDownStyle = ComboBoxStyle.DropDownList;
      this.toolCameraList.Margin = new System.Windows.Forms.Padding(1, 0, 3, 0);
      this.toolCameraList.Name = "toolCameraList";
      this.toolCameraList.Size = new System.Drawing.Size(107, 27);
      this.toolCameraList.ToolTipText = "Active Camera. Stored seperately for stop and play mode. (Ctrl+2)";
      this.toolCameraList.SelectedIndexChanged += new EventHandler(this.OnCameraListSelectedIndexChanged);

      //
      // toolEditorFocusList
      //
      this.toolEditorFocusList.Alignment = ToolStripItemAlignment.Right;
      this.toolEditorFocusList.DropDownStyle = ComboBoxStyle.DropDownList;
      this.toolEditorFocusList.Margin = new System.Windows.Forms.Padding(1, 0, 3, 0);
      this.toolEditorFocusList.Name = "toolEditorFocusList";
      this.toolEditorFocusList.Size = new System.Drawing.Size(75, 27);
      this.toolEditorFocusList.ToolTipText = "Editor Focus Box. (Ctrl+4)";
      this.toolEditorFocusList.SelectedIndexChanged += new EventHandler(this.OnActiveEditorFocusDropdownChange);

      //
      // toolGameOutput
      //
      this.toolGameOutput.Alignment = ToolStripItemAlignment.Right;
      this.toolGameOutput.CheckOnClick = true;
      this.toolGameOutput.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolGameOutput.Image = RENNOTIX.Tools.Editor.Properties.Resources.GameOutput;
      this.toolGameOutput.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolGameOutput.Name = "toolGameOutput";
      this.toolGameOutput.Size = new System.Drawing.Size(23, 24);
      this.toolGameOutput.Text = "Game Output";
      this.toolGameOutput.ToolTipText = "If Game Output is enabled you will look through the in-game camera, opposed to be able to choose one yourself.\nGame logic will also control things like projection and posttfilters.";
      this.toolGameOutput.Click += new EventHandler(this.OnGameOutputCheckedChange);

      //
      // toolRoomsEnabled
      //
      this.toolRoomsEnabled.Alignment = ToolStripItemAlignment.Right;
      this.toolRoomsEnabled.CheckOnClick = true;
      this.toolRoomsEnabled.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolRoomsEnabled.Image = RENNOTIX.Tools.Editor.Properties.Resources.rooms;
      this.toolRoomsEnabled.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolRoomsEnabled.Name = "toolRoomsEnabled";
      this.toolRoomsEnabled.Size = new System.Drawing.Size(23, 24);
      this.toolRoomsEnabled.Text = "Rooms Enabled";
      this.toolRoomsEnabled.ToolTipText = "With rooms enabled the engine will cull geometry based on room setup. Stored separately for stop and play mode (Ctrl+R).";
      this.toolRoomsEnabled.Click += new EventHandler(this.OnRoomsEnabledCheckedChange);

      //
      // toolStripSeparator7
      //
      this.toolStripSeparator7.Alignment = ToolStripItemAlignment.Right;
      this.toolStripSeparator7.Name = "toolStripSeparator7";
      this.toolStripSeparator7.RightToLeft = RightToLeft.Yes;
      this.toolStripSeparator7.Size = new System.Drawing.Size(6, 27);

      //
      // toolGameKeyboardInput
      //
      this.toolGameKeyboardInput.Alignment = ToolStripItemAlignment.Right;
      this.toolGameKeyboardInput.CheckOnClick = true;
      this.toolGameKeyboardInput.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolGameKeyboardInput.Image = ((System.Drawing.Image) (resources.GetObject("toolGameKeyboardInput.Image")));
      this.toolGameKeyboardInput.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolGameKeyboardInput.Name = "toolGameKeyboardInput";
      this.toolGameKeyboardInput.Size = new System.Drawing.Size(23, 24);
      this.toolGameKeyboardInput.Text = "Game Keyboard Input";
      this.toolGameKeyboardInput.ToolTipText = "Game Keyboard input in Play mode. If true, keyboard events are sent to the game and not editing tools. Cannot be set in stop mode.";
      this.toolGameKeyboardInput.Click += new EventHandler(this.OnGameKeyboardInputCheckChanged);

      //
      // toolGameMouseInput
      //
      this.toolGameMouseInput.Alignment = ToolStripItemAlignment.Right;
      this.toolGameMouseInput.CheckOnClick = true;
      this.toolGameMouseInput.Image = ((System.Drawing.Image) (resources.GetObject("toolGameMouseInput.Image")));
      this.toolGameMouseInput.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolGameMouseInput.Name = "toolGameMouseInput";
      this.toolGameMouseInput.Size = new System.Drawing.Size(23, 24);
      this.toolGameMouseInput.ToolTipText = "Game Mouse Input in play mode. Whether the mouse input is sent to the game instead of the editing tools. Cannot be set in stop mode.";
      this.toolGameMouseInput.Click += new EventHandler(this.OnGameMouseInputCheckChanged);

      //
      // toolStripSeparator2
      //
      this.toolStripSeparator2.Alignment = ToolStripItemAlignment.Right;
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.RightToLeft = RightToLeft.Yes;
      this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);

      //
      // toolCameraProjection
      //
      this.toolCameraProjection.Alignment = ToolStripItemAlignment.Right;
      this.toolCameraProjection.CheckOnClick = true;
      this.toolCameraProjection.Image = RENNOTIX.Tools.Editor.Properties.Resources.Projection;
      this.toolCameraProjection.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolCameraProjection.Name = "toolCameraProjection";
      this.toolCameraProjection.Size = new System.Drawing.Size(23, 24);
      this.toolCameraProjection.ToolTipText = "Camera projection. Enables orthographic view";
      this.toolCameraProjection.Click += new EventHandler(this.OnCameraProjectionCheckChanged);

      //
      // buttonToggleMicroprofilers
      //
      this.buttonToggleMicroprofilers.Alignment = ToolStripItemAlignment.Right;
      this.buttonToggleMicroprofilers.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.buttonToggleMicroprofilers.Image = RENNOTIX.Tools.Editor.Properties.Resources.MicroProfiler;
      this.buttonToggleMicroprofilers.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.buttonToggleMicroprofilers.Name = "buttonToggleMicroprofilers";
      this.buttonToggleMicroprofilers.Size = new System.Drawing.Size(23, 24);
      this.buttonToggleMicroprofilers.Text = "Microprofilers";
      this.buttonToggleMicroprofilers.Click += new EventHandler(this.buttonToggleMicroprofilers_Click);

      //
      // buttonToggleDebug9
      //
      this.buttonToggleDebug9.Alignment = ToolStripItemAlignment.Right;
      this.buttonToggleDebug9.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.buttonToggleDebug9.Image = RENNOTIX.Tools.Editor.Properties.Resources.Debug9;
      this.buttonToggleDebug9.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.buttonToggleDebug9.Name = "buttonToggleDebug9";
      this.buttonToggleDebug9.Size = new System.Drawing.Size(23, 24);
      this.buttonToggleDebug9.Text = "Debug9 (Ctrl+5)";
      this.buttonToggleDebug9.Click += new EventHandler(this.buttonToggleDebug9_Click);

      //
      // buttonToggleClothBindPose
      //
      this.buttonToggleClothBindPose.Alignment = ToolStripItemAlignment.Right;
      this.buttonToggleClothBindPose.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.buttonToggleClothBindPose.Image = RENNOTIX.Tools.Editor.Properties.Resources.ClothBindPose;
      this.buttonToggleClothBindPose.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.buttonToggleClothBindPose.Name = "buttonToggleClothBindPose";
      this.buttonToggleClothBindPose.Size = new System.Drawing.Size(23, 24);
      this.buttonToggleClothBindPose.Text = "Cloth bind pose";
      this.buttonToggleClothBindPose.Click += new EventHandler(this.buttonToggleClothBindPose_Click);

      //
      // buttonOpenViewportSettings
      //
      this.buttonOpenViewportSettings.Alignment = ToolStripItemAlignment.Right;
      this.buttonOpenViewportSettings.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.buttonOpenViewportSettings.Image = RENNOTIX.Tools.Editor.Properties.Resources.ViewportSettings;
      this.buttonOpenViewportSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.buttonOpenViewportSettings.Name = "buttonOpenViewportSettings";
      this.buttonOpenViewportSettings.Size = new System.Drawing.Size(23, 24);
      this.buttonOpenViewportSettings.Text = "Viewport Settings";
      this.buttonOpenViewportSettings.Click += new EventHandler(this.buttonOpenViewportSettings_Click);

      //
      // toolViewportList
      //
      this.toolViewportList.Alignment = ToolStripItemAlignment.Right;
      this.toolViewportList.DropDownStyle = ComboBoxStyle.DropDownList;
      this.toolViewportList.DropDownWidth = 90;
      this.toolViewportList.Name = "toolViewportList";
      this.toolViewportList.Size = new System.Drawing.Size(90, 27);
      this.toolViewportList.Sorted = true;
      this.toolViewportList.ToolTipText = "Active Viewport Settings Profile. Stored seperately for stop and play mode. Is in effect even when game output is enabled. (Ctrl+1)";
      this.toolViewportList.SelectedIndexChanged += new EventHandler(this.OnActiveViewportListChange);

      //
      // toolStripButtonFullscreen
      //
      this.toolStripButtonFullscreen.Alignment = ToolStripItemAlignment.Right;
      this.toolStripButtonFullscreen.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolStripButtonFullscreen.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFullscreen.Image")));
      this.toolStripButtonFullscreen.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonFullscreen.Name = "toolStripButtonFullscreen";
      this.toolStripButtonFullscreen.Size = new System.Drawing.Size(23, 24);
      this.toolStripButtonFullscreen.Text = "Fullscreen-mode";
      this.toolStripButtonFullscreen.ToolTipText = "Fullscreen mode. The monitor used for fullscreen can be changed under the menu File/Preferences...";
      this.toolStripButtonFullscreen.Click += new EventHandler(this.toolStripButtonFullscreen_Click);

      //
      // toolStripSeparator8
      //
      this.toolStripSeparator8.Alignment = ToolStripItemAlignment.Right;
      this.toolStripSeparator8.Name = "toolStripSeparator8";
      this.toolStripSeparator8.Size = new System.Drawing.Size(6, 27);

      //
      // toolDisconnectEngine
      //
      this.toolDisconnectEngine.Alignment = ToolStripItemAlignment.Right;
      this.toolDisconnectEngine.DisplayStyle = ToolStripItemDisplayStyle.Image;
      this.toolDisconnectEngine.Image = RENNOTIX.Tools.Editor.Properties.Resources.cancel;
      this.toolDisconnectEngine.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolDisconnectEngine.Name = "toolDisconnectEngine";
      this.toolDisconnectEngine.Size = new System.Drawing.Size(23, 24);
      this.toolDisconnectEngine.ToolTipText = "Disconnect Engine";
      this.toolDisconnectEngine.Click += new EventHandler(this.disconnectEngineToolStripButton1_Click);

      //
      // toolExposureLabel
      //
      this.toolExposureLabel.Name = "toolExposureLabel";
      this.toolExposureLabel.Size = new System.Drawing.Size(54, 24);
      this.toolExposureLabel.Text = "Exposure";
      this.toolExposureLabel.ToolTipText = "Exposure used when postfilters are disabled.";
      this.toolExposureLabel.Click += OnClickExposure;

      //
      // toolExposureMultiplier
      //
      this.toolExposureMultiplier.AcceptsReturn = true;
      this.toolExposureMultiplier.AcceptsTab = true;
      this.toolExposureMultiplier.MaxLength = 4;
      this.toolExposureMultiplier.Name = "toolExposureMultiplier";
      this.toolExposureMultiplier.Size = new System.Drawing.Size(50, 27);
      this.toolExposureMultiplier.ToolTipText = "Exposure Multiplier";
      this.toolExposureMultiplier.Leave += new EventHandler(this.OnExposureMultiplierLeave);
      this.toolExposureMultiplier.KeyPress += new KeyPressEventHandler(this.toolExposureMultiplier_KeyPress);

      //
      // toolStripSeparator3
      //
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);

      //
      // toolStripSeparatorTimeOfDay
      //
      this.toolStripSeparatorTimeOfDay.Name = "toolStripSeparatorTimeOfDay";
      this.toolStripSeparatorTimeOfDay.Size = new System.Drawing.Size(6, 27);

      //
      // toolTimeOfDayButton
      //
      this.toolTimeOfDayButton.CheckOnClick = true;
      this.toolTimeOfDayButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
      this.toolTimeOfDayButton.Enabled = false;
      this.toolTimeOfDayButton.Image = ((System.Drawing.Image) (resources.GetObject("toolSetOffset.Image")));
      this.toolTimeOfDayButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolTimeOfDayButton.Name = "toolTimeOfDayButton";
      this.toolTimeOfDayButton.Size = new System.Drawing.Size(43, 24);
      this.toolTimeOfDayButton.Text = "Time of Day";
      this.toolTimeOfDayButton.ToolTipText = "Toggles time of day editing on/off";
      this.toolTimeOfDayButton.Click += new EventHandler(this.OnClickTimeOfDay);

      //
      // toolTimeOfDayLabel
      //
      this.toolTimeOfDayLabel.Name = "toolTimeOfDayLabel";
      this.toolTimeOfDayLabel.Size = new System.Drawing.Size(54, 24);
      this.toolTimeOfDayLabel.Text = "00:00";
      this.toolTimeOfDayLabel.ToolTipText = "";
      this.toolTimeOfDayLabel.Click += OnClickTimeOfDaySlider;

      //
      // EngineViewToolbar
      //
      this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this.engineTools);
      this.Name = "EngineViewToolbar";
      this.Size = new System.Drawing.Size(1090, 27);
      this.engineTools.ResumeLayout(false);
      this.engineTools.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }


    private void toolStripButtonFullscreen_Click(object sender, EventArgs e)
    {
      this.engineView.ToggleFullscreen();
    }


    private void toolViewportSettings_Click(object sender, EventArgs e)
    {
      // FindAction yields null when no action of that name is registered, and the click is then
      // skipped.
      RENNOTIX.Tools.ActionSystem.Action action = Singleton<RENNOTIX.Tools.ActionSystem.ActionManager>.Instance.FindAction("Engine.ViewportSettings");
      if (action != null)
      {
        action.Click();
      }
    }


    private void buttonOpenViewportSettings_Click(object sender, EventArgs e)
    {
      RENNOTIX.Tools.ActionSystem.Action action = Singleton<RENNOTIX.Tools.ActionSystem.ActionManager>.Instance.FindAction("Engine.ViewportSettings");
      if (action != null)
      {
        action.Click();
      }
    }


    private void buttonToggleMicroprofilers_Click(object sender, EventArgs me)
    {
      // Ctrl+click cycles MicroprofileToggle through 0, 1, 2, 3 and back to 0 and returns; the
      // button's checked state depends only on MicroprofileForce, so no refresh follows.
      if ((Control.ModifierKeys & Keys.Control) != 0)
      {
        this.engineView.Engines.MicroprofileToggle = (this.engineView.Engines.MicroprofileToggle + 1) % 4;
        return;
      }

      // A plain click alternates MicroprofileForce between 0 and 1, and the refresh shows it as
      // checked when it is 1.
      this.engineView.Engines.MicroprofileForce = (this.engineView.Engines.MicroprofileForce + 1) % 2;
      UpdateGUIFromDataModel();
    }


    private void buttonToggleDebug9_Click(object sender, EventArgs e)
    {
      // Shift+click sets the value to 2 through ToggleDebug9(true); a plain click toggles between
      // 0 and 1.
      if ((Control.ModifierKeys & Keys.Shift) != 0)
      {
        this.ToggleDebug9(true);
      }
      else
      {
        this.ToggleDebug9(false);
      }
    }


    private void buttonToggleClothBindPose_Click(object sender, EventArgs e)
    {
      this.ToggleClothBindPose();
    }
  }
}
