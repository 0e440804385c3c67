/*
 * Records and shows animation debugger data from the connected engine for the single selected
 * entity. The toolbar sets RecordingEnabled, and SetRecordingState passes it to the engine and
 * runs a one-shot 50 ms timer only while the engine is playing or paused. Each tick asks the model
 * to sync from _latestSyncTime. The model answers through UpdateComplete, whose handler moves back
 * to the UI thread, refreshes the timeline, graph and hierarchy views, moves _latestSyncTime
 * forward and, while playing, starts the timer again. Changes to selection, document, scene or
 * play mode clear the model and select again, and the model handlers exist only between OnShown
 * and OnFormClosing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using RENNOTIX.Editor.AnimationDebugger.Model;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.AnimationDebugger.Properties;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
    public partial class AnimationDebuggerMainWindow : Form
    {
        public bool RecordingEnabled { get; internal set; }
        /// <summary>
        /// A disconnected engine counts as Stopped, so every check below treats it as not running.
        /// </summary>
        private EditorPlayMode PlayMode
        {
            get
            {
                var engineService = _manager.GetServiceInstance<IEngineService>();
                return engineService.IsConnected ? engineService.PlayMode : EditorPlayMode.Stopped;
            }
        }

        private readonly IServiceManager _manager;
        private AnimationDebuggerModel _model;
        /// <summary>
        /// With AutoReset off, each start gives one tick, and OnUpdateComplete starts the next one,
        /// so syncs run one after another. No SynchronizingObject is set, so Elapsed runs on a
        /// thread-pool thread.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Holds the CaptureWindowEnd of the last update and is where the next sync starts. It goes
        /// back to 0 on stop, on a new selection and on model change, so the next sync starts from
        /// the beginning.
        /// </summary>
        private uint _latestSyncTime;
        /// <summary>
        /// Keeps the model, selection and workspace handlers from being added twice, and lets
        /// OnFormClosing remove only handlers that were added.
        /// </summary>
        private bool _eventHandlersRegistered;

        public AnimationDebuggerMainWindow(IServiceManager manager, AnimationDebuggerModel model)
        {
            InitializeComponent();
            ResetRecordingRegion();

            stateHierarchyView.Model = model;
            graphView.Model = model;

            _manager = manager;
            _model = model;

            _eventHandlersRegistered = false;

            _timer = new System.Timers.Timer { AutoReset = false, Enabled = false, Interval = 50.0 };
            _timer.Elapsed += timer_Elapsed;

            // Engine events are hooked here, while the other handlers wait for OnShown.
            var engine = manager.GetServiceInstance<IEngineService>();
            engine.PlayModeChanged += OnPlayModeChanged;
            engine.SceneResetComplete += OnSceneResetComplete;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (!_eventHandlersRegistered)
            {
                _eventHandlersRegistered = true;

                Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSceneSelectionChanged;
                DisposableSingleton<Workspace>.Instance.CurrentDocumentChanged += OnCurrentDocumentChanged;

                _model.ModelChanged += OnModelChanged;
                _model.StatusChanged += OnStatusChanged;
                _model.UpdateComplete += OnUpdateComplete;
            }

            // Brings the views in line with the current selection and play mode on show. The
            // old-mode argument is not read by the handler.
            OnSceneSelectionChangedInternal();
            var engine = _manager.GetServiceInstance<IEngineService>();
            OnPlayModeChanged(engine.PlayMode, EditorPlayMode.Stopped);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            var engine = _manager.GetServiceInstance<IEngineService>();
            engine.PlayModeChanged -= OnPlayModeChanged;
            engine.SceneResetComplete -= OnSceneResetComplete;

            // Disabling the timer stops any further polling before the model reference is dropped
            // below.
            _timer.Enabled = false;

            Settings.Default.Save();

            if (_eventHandlersRegistered)
            {
                _eventHandlersRegistered = false;

                _model.UpdateComplete -= OnUpdateComplete;
                _model.StatusChanged -= OnStatusChanged;
                _model.ModelChanged -= OnModelChanged;
                DisposableSingleton<Workspace>.Instance.CurrentDocumentChanged -= OnCurrentDocumentChanged;
                Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged -= OnSceneSelectionChanged;
            }

            _model.ClearSelection();
            // After this, OnSceneSelectionChangedInternal returns early because it checks for a
            // null model.
            _model = null;

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Play and Stop swap their enabled states, so only one of the two can be pressed at a
        /// time.
        /// </summary>
        private void toolStripButtonPlay_Click(object sender, EventArgs e)
        {
            toolStripButtonPlayPause.Enabled = false;
            toolStripButtonStop.Enabled = true;

            SetRecordingState(true);
            ResetRecordingRegion();
        }

        private void toolStripButtonStop_Click(object sender, EventArgs e)
        {
            toolStripButtonPlayPause.Enabled = true;
            toolStripButtonStop.Enabled = false;

            SetRecordingState(false);
        }

        /// <summary>
        /// The flag is stored even while stopped, but the timer runs only when both the flag is set
        /// and the engine is not stopped. For example, flag true with mode Stopped leaves the timer
        /// off; a later change to Playing calls this again and turns it on. In Paused the timer
        /// fires once, and OnUpdateComplete does not start it again. The capture call goes to the
        /// engine only when it is connected.
        /// </summary>
        private void SetRecordingState(bool recordingState)
        {
            var engine = _manager.GetServiceInstance<IEngineService>();
            var playMode = PlayMode;
            var recording = playMode != EditorPlayMode.Stopped;

            RecordingEnabled = recordingState;

            _timer.Enabled = recording && RecordingEnabled;
            timeLineView.InPlayMode = recording;

            if (engine.IsConnected)
            {
                engine.ActiveEngine.Connection.CallIgnoreErrors("AnimationDebuggerSetCapture", recordingState);
            }
        }

        /// <summary>
        /// Stopping clears the recorded range, the model selection and the sync position, then
        /// selects again. While Playing the timeline follows the cursor; only while Paused is the
        /// cursor shown. The last call makes the timer match the new mode.
        /// </summary>
        private void OnPlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            toolStripStatusLabelCurrentStatus.Text = "Ready";

            if (currentPlayMode == EditorPlayMode.Stopped)
            {
                ResetRecordingRegion();
                _model.ClearSelection();
                OnSceneSelectionChangedInternal();
                _latestSyncTime = 0;
            }

            timeLineView.ShowCursor = PlayMode == EditorPlayMode.Paused;
            timeLineView.FollowCursor = PlayMode == EditorPlayMode.Playing;

            if (currentPlayMode == EditorPlayMode.Playing)
            {
                timeLineView.CursorPosition = timeLineView.PlayRangeRight;
            }

            SetRecordingState(RecordingEnabled);
        }

        private void OnSceneResetComplete(IEngineController engine)
        {
            // Resets from engines that are not the active controller leave the debugger unchanged.
            if (!(engine is IActiveEngineController))
            {
                return;
            }

            _model.ClearSelection();
            OnSceneSelectionChangedInternal();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _model.SyncAnimationDebuggerData(_latestSyncTime);
        }

        private void OnSceneSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Selection changes that do not involve entities are ignored.
            if (!changedSelectionTypes.Contains(typeof(Entity)))
            {
                return;
            }

            OnSceneSelectionChangedInternal();
        }

        private void OnCurrentDocumentChanged(EntityDocument document)
        {
            _model.ClearSelection();
            OnSceneSelectionChangedInternal();
        }

        /// <summary>
        /// Does nothing unless exactly one entity is selected. When the engine is already running,
        /// it syncs at once from time 0 instead of waiting for the timer.
        /// </summary>
        private void OnSceneSelectionChangedInternal()
        {
            if (_model == null)
            {
                return;
            }

            var selectedObjects = Singleton<SelectionManager>.Instance.GetMainSelection<Entity>();

            if (!selectedObjects.IsSingle())
            {
                return;
            }

            _latestSyncTime = 0;

            timeLineView.Clear();
            _model.UpdateSelection(selectedObjects.First());

            if (PlayMode != EditorPlayMode.Stopped)
            {
                _model.SyncAnimationDebuggerData(_latestSyncTime);
            }
        }

        private void OnModelChanged(object sender, EventArgs e)
        {
            // Model events may come from the timer thread. A disposed form is skipped, and
            // otherwise the call is run again on the UI thread before any control is touched.
            if (IsDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                Invoke(new Action<object, EventArgs>(OnModelChanged), sender, e);
                return;
            }

            _latestSyncTime = 0;

            timeLineView.Clear();

            stateHierarchyView.OnModelChanged(e);
            graphView.OnModelChanged(e);
        }

        private void OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                Invoke(new Action<object, StatusChangedEventArgs>(OnStatusChanged), sender, e);
                return;
            }

            toolStripStatusLabelCurrentStatus.Text = e.Status;
        }

        private void OnUpdateComplete(object sender, UpdateCompleteEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                Invoke(new Action<object, UpdateCompleteEventArgs>(OnUpdateComplete), sender, e);
                return;
            }

            timeLineView.OnUpdateComplete(e.AnimationDebuggerData, _model);

            // The graph and hierarchy views are refreshed only when the update gives graph data.
            var animationGraphData = _model.GetAnimationGraphData(e.AnimationDebuggerData);

            if (animationGraphData != null)
            {
                stateHierarchyView.OnActivityChanged();
                graphView.OnActivityChanged();
            }

            // The next sync continues from where this capture window ended.
            _latestSyncTime = e.AnimationDebuggerData.CaptureWindowEnd;

            if (PlayMode == EditorPlayMode.Playing)
            {
                // The window end is in milliseconds and the cursor is in seconds, so 2500 becomes
                // 2.5.
                timeLineView.CursorPosition = (float) e.AnimationDebuggerData.CaptureWindowEnd / 1000.0f;
                // Restarting the timer only while Playing keeps the polling loop going; in Paused
                // or Stopped the loop ends here.
                _timer.Enabled = RecordingEnabled;
            }
        }

        private void OnTimeLineEvent(object sender, TimeLineViewEventArgs e)
        {
            // Timeline seconds become whole milliseconds, so 1.2505 becomes 1250 because the cast
            // drops the fraction.
            _model.SetTime((uint) (e.Time * 1000));
        }

        private void ResetRecordingRegion()
        {
            timeLineView.PlayRangeLeft = 0;
            timeLineView.PlayRangeRight = 0;

            timeLineView.ShowCursor = false;
            timeLineView.FollowCursor = true;
        }

        /// <summary>
        /// CheckOnClick has already flipped Checked before Click fires, so each toggle handler
        /// reads the new state and sets the matching timeline option and button text.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            timeLineView.ShowResourceNames = toolStripButtonShowResourceNames.Checked;
            toolStripButtonShowResourceNames.Text = toolStripButtonShowResourceNames.Checked ? "Show Resource Names" : "Show Node Names";
        }

        private void toolStripButtonTimeFraction_Click(object sender, EventArgs e)
        {
            timeLineView.ShowTimeFraction = toolStripButtonShowTimeFraction.Checked;
            toolStripButtonShowTimeFraction.Text = toolStripButtonShowTimeFraction.Checked ? "Time Fraction On" : "Time Fraction Off";
        }

        private void toolStripButtonShowEvents_Click(object sender, EventArgs e)
        {
            timeLineView.ShowEvents = toolStripButtonShowEvents.Checked;
            toolStripButtonShowEvents.Text = toolStripButtonShowEvents.Checked ? "Show Events On" : "Show Events Off";
        }

        private void toolStripButtonShowZeroWeightSessions_Click(object sender, EventArgs e)
        {
            timeLineView.ShowZeroWeightSessions = toolStripButtonShowZeroWeightSessions.Checked;
            toolStripButtonShowZeroWeightSessions.Text = toolStripButtonShowZeroWeightSessions.Checked ? "Zero Weight Sessions On" : "Zero Weight Sessions Off";
        }
    }
}
