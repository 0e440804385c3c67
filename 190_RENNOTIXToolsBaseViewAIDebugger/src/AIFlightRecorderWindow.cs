/*
 * Drives a dockable AI debugger view that shows two read-only timelines, one bound to
 * EventSequence.InstanceSituations and one to EventSequence.InstanceCharacters, above tabs for a
 * text log, a behavior tree source viewer and an actor dump. While recording is on and the log
 * toggle is checked, a 50 ms WinForms timer measures real elapsed time with a stopwatch, scales it
 * by timeRateMultiplier and adds it to both sequences' PlayLength, so the playheads follow the
 * live data. Selecting items in either timeline updates the other timeline, the log tab and the
 * current actor, with the shared bSelecting flag keeping the two selection handlers from
 * re-entering each other. Most toolbar buttons and dump buttons only raise public events for a
 * host to handle, and the host pushes results back through the Set* methods, SetActorInfoDump and
 * SetEvaluatedBehaviorTreeData.
 */
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.ToolsBase.Docking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using RENNOTIX.ToolsBase.View.AIDebugger.Properties;
using System.IO;
using System.Drawing;
using BehaviorTreePacker;

namespace RENNOTIX.ToolsBase.View.AIDebugger
{
    /// <summary>
    /// The expected call order is construction, then StartRecording or ResumeRecording while live
    /// data arrives through AppendLog, then PauseRecording or StopRecording. Clear, ClearSelection
    /// and the filter methods can be called at any point, and a saved .ailog file can be opened
    /// only while recording is stopped.
    /// </summary>
    public class AIFlightRecorderWindow: DockWindow
    {
        #region Variables
        private IContainer components;
        private SequenceEditorControl sequenceEditorControlSituations;
        private SequenceEditorControl sequenceEditorControlCharacters;
        private TextBox tbLog;
        private SplitContainer splitContainer0;
        private SplitContainer splitContainer1;
        private RENNOTIX.ToolsBase.Controls.ToolStripEx toolStrip1;
        private ToolStripButton btnToolOpen;
        private ToolStripButton btnToolSave;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnToggleAutoSelectItem;
        private ToolStripButton btnToolToggleLog;
        private ColorDialog colorDialog1;
        private ToolStripButton btnPrevError;
        private ToolStripButton btnNextError;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnRemoveAllBreakpoints;
        private TabControl tabView;
        private TabPage tpLog;
        private TabPage tpDump;
        private TextBox tbDump;
        private Button btnDumpAnimState;
        private Button btnDumpKnowledge;
        private Button btnCompact;
        private TabPage tpBehaviorTreeDebugger;
        private RichTextBox tbSource;
        private ToolStrip toolStrip2;
        private ToolStripButton btnEvaluateBehaviorTree;
        private ComboBox characterFilter;
        private ComboBox situationFilter;
        /// <summary>
        /// Player for the situations editor. CreateActorEventAnimation creates it the first time
        /// that editor has no player and reuses it afterwards. OnTimerTick and the open handler
        /// write its Time, so they depend on that first call having happened in the constructor.
        /// </summary>
        private SequencePlayerBase sequencePlayerSituations;
        /// <summary>
        /// Player for the characters editor. It is created and reused the same way as the
        /// situations player, and its Time is moved to the sequence's PlayEnd after every tick and
        /// after a file load.
        /// </summary>
        private SequencePlayerBase sequencePlayerCharacters;
        /// <summary>
        /// Ticks every 50 ms to advance both timelines. StartTimers and ResumeTimers start it only
        /// when the log toggle is checked, and StopTimers stops it unconditionally.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Measures real time between ticks and also serves as the clock for the one-second
        /// message-rate window in AppendLog. StartTimers resets it, while ResumeTimers continues
        /// from the reading it had when paused.
        /// </summary>
        private Stopwatch stopWatch;
        /// <summary>
        /// Scales real elapsed milliseconds before they are added to the timelines. With a value of
        /// 0.5, a 50 ms tick advances PlayLength by 25 ms, and with a value of 2.0 it advances it
        /// by 100 ms.
        /// </summary>
        private float timeRateMultiplier = 1.0f;
        /// <summary>
        /// Directory of the last file opened or saved, used as the starting folder of the next
        /// dialog. It stays null until the first dialog completes.
        /// </summary>
        public string lastFolder;
        /// <summary>
        /// Stopwatch reading at the previous tick, so that each tick adds only the time since then.
        /// StartTimers resets it to 0, and ResumeTimers sets it to the current reading so the
        /// paused interval is not added.
        /// </summary>
        public long lastTime;
        /// <summary>
        /// True between StartRecording or ResumeRecording and PauseRecording or StopRecording,
        /// independent of whether the timers actually run. IsRecording returns it, and
        /// btnToolToggleLog_Click checks it before starting the timers.
        /// </summary>
        private bool bPlaying;
        /// <summary>
        /// Re-entrancy guard shared by both selection-changed handlers. Each handler sets it on
        /// entry and clears it in a finally block, so a selection change one handler makes in the
        /// other editor does not trigger a second round of synchronisation.
        /// </summary>
        private bool bSelecting;
        /// <summary>
        /// Stopwatch reading at the last point where AppendLog turned a track's message count into
        /// its messages-per-second value.
        /// </summary>
        private long lastMessageUpdateTime;
        private ToolStripComboBox cmbShowTree;
        private ToolStripLabel lbShowTree;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnToggleGrid;
        private ToolStripButton btnToggleShowAllLoadedGrids;
        private ToolStripButton btnToggleNavMesh;
        private ToolStripButton btnToggleAIChannel;
        private ToolStripButton btnToggleAIGridShowRatingDebug;
        private ToolStripButton btnToggleGodMode;
        private ToolStripButton btnToggleInvisibility;
        private ToolStripButton btnToggleInfAmmo;
        private ToolStripButton btnToggleTrackController;

        /// <summary>
        /// Backing field of CurrentActor. Assign it through the property so that the enabled state
        /// of the dump buttons follows it.
        /// </summary>
        private ER64 currentActor;
        /// <summary>
        /// Name, cut at its first '(', that CheckAutoActivateItem compares against item display
        /// texts. It starts as an empty string and can become null through SetAutoActivateItem.
        /// </summary>
        private string autoActivateItemName;

        /// <summary>
        /// For each behavior tree map, its entries keyed by SerializedOffset.
        /// SetEvaluatedBehaviorTreeData fills it, and cmbShowTree_SelectedIndexChanged uses it to
        /// turn the condition offset of each log entry into a source position.
        /// </summary>
        Dictionary<BehaviorTreeMap, Dictionary<uint, BehaviorTreeMapEntry>> mapOffsetCache = new Dictionary<BehaviorTreeMap, Dictionary<uint, BehaviorTreeMapEntry>>();
        /// <summary>
        /// The maps, evaluation log, source texts and tree list are all assigned together by
        /// SetEvaluatedBehaviorTreeData and stay null before that call.
        /// </summary>
        private BehaviorTreeMap[] maps;
        private SBehaviorTreeEvaluationLog log;
        private Dictionary<ResourceID, string> treeSources;
        private ResourceID[] behaviorTrees;

        /// <summary>
        /// Combo box item for one behavior tree resource. cmbShowTree displays ToString and,
        /// because the combo is sorted, orders the items by that text.
        /// </summary>
        private class BehaviorTreeResourceView
        {
            public ResourceID ResourceID;
            public bool IsEntry;

            /// <summary>
            /// For an entry resource whose CharacteristicName is "Root", this returns "Root (entry
            /// point)". Any other resource shows its plain name.
            /// </summary>
            public override string ToString()
            {
                return ResourceID.CharacteristicName + (IsEntry ? " (entry point)" : "");
            }

            public BehaviorTreeResourceView(ResourceID rid, bool entry)
            {
                ResourceID = rid;
                IsEntry = entry;
            }
        }
        private ToolStripButton btnToggleSituation;
        private Button btnGoals;
        private Button btnAllShared;
        /// <summary>
        /// Disposes the container only on an explicit dispose, not when called from a finalizer,
        /// and then lets the base window dispose its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The timer is created before InitializeComponent, but the editor handlers can only be
        /// attached afterwards, once the controls exist. Setting ReadOnly to true here overrides
        /// the false value assigned during component setup.
        /// </summary>
        public AIFlightRecorderWindow()
        {
            stopWatch = new Stopwatch();
            timer = new Timer
            {
                Interval = 50
            };
            timer.Tick += OnTimerTick;

            InitializeComponent();

            // Both editors share one time-changed handler. Focus and selection handlers are
            // separate for each editor so that each editor can drive the other.
            sequenceEditorControlSituations.TimeChanged += OnTrackEditorTimeChanged;
            sequenceEditorControlSituations.GotFocus += OnTrackEditorGotFocusSituations;
            sequenceEditorControlSituations.Selection.Changed += OnTrackEditorSelectionChangedSituations;
            sequenceEditorControlSituations.ReadOnly = true;

            sequenceEditorControlCharacters.TimeChanged += OnTrackEditorTimeChanged;
            sequenceEditorControlCharacters.GotFocus += OnTrackEditorGotFocusCharacters;
            sequenceEditorControlCharacters.Selection.Changed += OnTrackEditorSelectionChangedCharacters;
            sequenceEditorControlCharacters.ReadOnly = true;

            // Binds both editors to the shared sequences without resetting them and creates the
            // two sequence players that later code relies on.
            CreateActorEventAnimation( false );

            btnToolOpen.Enabled = true;

            bPlaying = false;

            // Starts with the selection guard cleared so that the first selection change is
            // processed.
            SelectionChanging( false );

            currentActor = ER64.Null;

            autoActivateItemName = "";
        }
        #endregion

        #region Control handling

        /// <summary>
        /// Enables or disables every live-game toolbar button together with the behavior tree and
        /// dump tabs. Open, save, previous/next error and the log tab keep their current state.
        /// </summary>
        public void EnableActiveActions(bool bEnable)
        {
            btnRemoveAllBreakpoints.Enabled = bEnable;
            btnToggleAIChannel.Enabled = bEnable;
            btnToggleAutoSelectItem.Enabled = bEnable;
            btnToggleGodMode.Enabled = bEnable;
            btnToggleGrid.Enabled = bEnable;
            btnToggleShowAllLoadedGrids.Enabled = bEnable;
            btnToggleAIGridShowRatingDebug.Enabled = bEnable;
            btnToggleInfAmmo.Enabled = bEnable;
            btnToggleTrackController.Enabled = bEnable;
            btnToggleInvisibility.Enabled = bEnable;
            btnToggleNavMesh.Enabled = bEnable;
            btnToggleSituation.Enabled = bEnable;
            btnToolToggleLog.Enabled = bEnable;
            tpBehaviorTreeDebugger.Enabled = bEnable;
            tpDump.Enabled = bEnable;
        }

        /// <summary>
        /// Returns bPlaying, which stays true even when the log toggle is unchecked and the timers
        /// are therefore stopped.
        /// </summary>
        public bool IsRecording()
        {
            return bPlaying;
        }

        /// <summary>
        /// Repeats the recording-started notification after a connection, but only when the log
        /// toggle is checked. Nothing is raised otherwise.
        /// </summary>
        public void OnConnected()
        {
            if (btnToolToggleLog.Checked)
            {
                RaiseRecordingStateChanged(true);
            }
        }

        /// <summary>
        /// With bReset true, both sequences are cleared before being rebound. The timers start only
        /// if the log toggle is checked, but bPlaying is set in either case, so checking the toggle
        /// later starts them. Open stays disabled until StopRecording or Clear.
        /// </summary>
        public void StartRecording( bool bReset )
        {
            CreateActorEventAnimation( bReset );
            StartTimers();
            bPlaying = true;

            btnToolOpen.Enabled = false;
        }

        /// <summary>
        /// Continues without rebuilding the sequences. ResumeTimers keeps the stopwatch reading, so
        /// the timelines pick up where they stopped.
        /// </summary>
        public void ResumeRecording()
        {
            ResumeTimers();
            bPlaying = true;

            btnToolOpen.Enabled = false;
        }

        /// <summary>
        /// Pausing stops the clocks but leaves the Open button disabled. Only StopRecording and
        /// Clear enable it again.
        /// </summary>
        public void PauseRecording()
        {
            StopTimers();
            bPlaying = false;
        }

        public void StopRecording()
        {
            StopTimers();
            bPlaying = false;

            btnToolOpen.Enabled = true;
        }

        /// <summary>
        /// Takes effect from the next timer tick. Time already added to the timelines is not
        /// rescaled.
        /// </summary>
        public void SetTimeMultiplier( float timeMultiplier )
        {
            timeRateMultiplier = timeMultiplier;
        }

        /// <summary>
        /// Clears the selection and track filter of both editors and empties the log tab.
        /// </summary>
        public void ClearSelection()
        {
            sequenceEditorControlSituations.Selection.Clear();
            sequenceEditorControlSituations.ClearTrackFilter();

            sequenceEditorControlCharacters.Selection.Clear();
            sequenceEditorControlCharacters.ClearTrackFilter();

            tbLog.Text = "";
        }

        public bool HasActor( ER64 actor )
        {
            return EventSequence.InstanceCharacters.HasActor( actor, false );
        }

        /// <summary>
        /// Adds the actor's track node to the characters selection without clearing what was
        /// already selected, then makes that actor current.
        /// </summary>
        public void SelectActor( ER64 actor )
        {
            SequenceNodeBase TrackNode = EventSequence.InstanceCharacters.GetCurrentActorTrack( actor, false );
            sequenceEditorControlCharacters.Selection.Add( TrackNode );

            CurrentActor = actor;
        }

        /// <summary>
        /// Does nothing when the actor has no track in the characters sequence.
        /// </summary>
        public void ScrollToActor( ER64 actor )
        {
            SequenceNodeBase TrackNode = EventSequence.InstanceCharacters.GetCurrentActorTrack( actor, false );
            if( TrackNode != null )
            {
                sequenceEditorControlCharacters.EnsureVisible( TrackNode );

                sequenceEditorControlCharacters.Invalidate();
            }
        }

        /// <summary>
        /// Sets the shared re-entrancy flag that both selection handlers check before doing any
        /// work.
        /// </summary>
        public void SelectionChanging( bool bChanging )
        {
            bSelecting = bChanging;
        }

        public bool IsSelectionChanging()
        {
            return bSelecting;
        }

        /// <summary>
        /// These setters mirror state reported by the host. Setting Checked from code does not
        /// raise Click, so no state-change event is sent back.
        /// </summary>
        public void SetAIChannel( bool bValue )
        {
            btnToggleAIChannel.Checked = bValue;
        }

        public void SetGrid( bool bValue )
        {
            btnToggleGrid.Checked = bValue;
        }

        public void SetSituation( bool bValue )
        {
            btnToggleSituation.Checked = bValue;
        }

        public void SetShowAllLoadedGrids( bool bValue )
        {
            btnToggleShowAllLoadedGrids.Checked = bValue;
        }
        public void SetNavMesh( bool bValue )
        {
            btnToggleNavMesh.Checked = bValue;
        }

        public void SetShowRatingDebug( bool bValue )
        {
            btnToggleAIGridShowRatingDebug.Checked = bValue;
        }

        public void SetGodMode( bool bValue )
        {
            btnToggleGodMode.Checked = bValue;
        }

        public void SetInvisibility( bool bValue )
        {
            btnToggleInvisibility.Checked = bValue;
        }

        public void SetInfAmmo( bool bValue )
        {
            btnToggleInfAmmo.Checked = bValue;
        }

        /// <summary>
        /// Only the button state changes here. The node filters that
        /// RaiseTrackControllerStateChanged adds or removes are not applied.
        /// </summary>
        public void SetTrackController( bool bValue )
        {
            btnToggleTrackController.Checked = bValue;
        }

        public void RequestPause()
        {
            RaiseRequestPause();
        }

        /// <summary>
        /// Fills the dump tab. The dump button handlers clear it before raising their events, and
        /// the host's reply is then written here.
        /// </summary>
        public void SetActorInfoDump( string sDump )
        {
            tbDump.Text = sDump;
        }

        /// <summary>
        /// Starting from zero matches the stopwatch reset below. Without the reset, the first tick
        /// would add all time since the previous start.
        /// </summary>
        private void StartTimers()
        {
            if( btnToolToggleLog.Checked )
            {
                lastMessageUpdateTime = 0;
                lastTime = 0;
                timer.Start();
                stopWatch.Reset();
                stopWatch.Start();
            }
        }

        /// <summary>
        /// The stopwatch is still stopped when lastMessageUpdateTime is read, so it receives the
        /// paused reading. lastTime is taken after restarting, so the next tick adds only fresh
        /// time.
        /// </summary>
        private void ResumeTimers()
        {
            if( btnToolToggleLog.Checked )
            {
                lastMessageUpdateTime = stopWatch.ElapsedMilliseconds;
                timer.Start();
                stopWatch.Start();
                lastTime = stopWatch.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Runs whatever the toggle state, so pausing or unchecking the log always freezes the
        /// timelines.
        /// </summary>
        private void StopTimers()
        {
            timer.Stop();
            stopWatch.Stop();
        }

        /// <summary>
        /// An eventtype of 0 targets the situations editor and 1 targets the characters editor. Any
        /// other value is ignored.
        /// </summary>
        public void SetExpandedState(ISequenceNode node, bool bExpanded, int eventtype)
        {
            if(eventtype == 0)
            {
                sequenceEditorControlSituations.SetExpandState(node, bExpanded);
            }

            if (eventtype == 1)
            {
                sequenceEditorControlCharacters.SetExpandState(node, bExpanded);
            }

        }

        /// <summary>
        /// When auto-select is on, the characters selection is replaced by inItem only if nothing
        /// is selected or a selected item lies on inItem's track. For example, with an item on
        /// track A selected, a new item on A takes over the selection, while a new item on B leaves
        /// it alone. A selection holding only track nodes has a non-zero Count but no TrackItems,
        /// so it is also left alone.
        /// </summary>
        public void CheckAutoSelectItem( EventTrackItem inItem )
        {
            if( btnToggleAutoSelectItem.Checked )
            {
                Selection CurrentSelection = sequenceEditorControlCharacters.Selection;

                bool bFound = CurrentSelection.Count == 0;

                foreach( EventTrackItem Item in CurrentSelection.TrackItems )
                {
                    if( Item.Track == inItem.Track )
                    {
                        bFound = true;
                        break;
                    }
                }

                if( bFound == true )
                {
                    sequenceEditorControlCharacters.Selection.Clear();
                    sequenceEditorControlCharacters.Selection.Add( inItem );
                }
            }
        }

        /// <summary>
        /// Keeps the text before the first '('. For example, "Attack(3)" becomes "Attack", and a
        /// name without '(' is stored unchanged. A null or empty name is stored as given.
        /// </summary>
        public void SetAutoActivateItem(string name)
        {
            int underscore = string.IsNullOrEmpty(name) ? -1 : name.IndexOf('(');

            if (underscore != -1)
            {
                name = name.Substring(0, underscore);
            }

            autoActivateItemName = name;
        }

        /// <summary>
        /// Applies the same cut at '(' to the item's display text and, on an exact match, raises
        /// GenericTrackActivated with the group ID and track type of the item's track. It expects a
        /// non-null DisplayText and an EventTrack owner.
        /// </summary>
        public void CheckAutoActivateItem( EventTrackItem inItem )
        { 
            string displayName = inItem.DisplayText;
            int underscore = displayName.IndexOf('(');

            if (underscore != -1)
            {
                displayName = displayName.Substring(0, underscore);
            }

            if (displayName == autoActivateItemName)
            {
                ActivateGenericTrack(((EventTrack)inItem.Track).ParentTrackGroup.GroupID, ((EventTrack)inItem.Track).TrackType);
            }
        }

        /// <summary>
        /// Raises the event before updating CurrentActor, so handlers still see the previous actor
        /// in CurrentActor.
        /// </summary>
        public void OnSelectActor( ER64 actor )
        {
            RaiseActorSelected( actor );

            CurrentActor = actor;
        }

        public void OnSelectEntity( ER64 entity )
        {
            RaiseEntitySelected( entity );
        }

        #endregion

        #region Event handling
        /// <summary>
        /// Rebinds both editors to the shared sequences and sets each sequence's Owner and
        /// Controller so the sequences can reach this window and the editor. It then moves each
        /// playhead to the end of recorded data and clears the current actor. With reset true, both
        /// sequences lose their contents first.
        /// </summary>
        private void CreateActorEventAnimation( bool reset )
        {
            if( reset )
            {
                EventSequence.InstanceSituations.Reset();
                EventSequence.InstanceCharacters.Reset();
            }

            EventSequence.InstanceSituations.Owner = this;
            sequenceEditorControlSituations.Sequence = EventSequence.InstanceSituations;
            EventSequence.InstanceSituations.Controller = sequenceEditorControlSituations;

            // A player is created only once per editor, and later calls reuse it, so the fields
            // below keep pointing at the player the editor actually uses.
            if (sequenceEditorControlSituations.SequencePlayer == null)
            {
                var player = new SequencePlayerBase();
                sequenceEditorControlSituations.SequencePlayer = player;
                sequencePlayerSituations = player;
            }

            // Puts the playhead at the end of what has been recorded so far. After a reset that
            // end is the start of an empty sequence.
            sequencePlayerSituations.Time = sequenceEditorControlSituations.Sequence.PlayEnd();

            sequenceEditorControlSituations.Invalidate();


            EventSequence.InstanceCharacters.Owner = this;
            sequenceEditorControlCharacters.Sequence = EventSequence.InstanceCharacters;
            EventSequence.InstanceCharacters.Controller = sequenceEditorControlCharacters;

            // While "Show actor tracks" is unchecked, the four controller-related node names are
            // filtered out of the characters timeline.
            if (!btnToggleTrackController.Checked)
            { 
                sequenceEditorControlCharacters.AddNodeFilter("Controller");
                sequenceEditorControlCharacters.AddNodeFilter("Animation Order");
                sequenceEditorControlCharacters.AddNodeFilter("Animation Program");
                sequenceEditorControlCharacters.AddNodeFilter("Commands");
            }

            if (sequenceEditorControlCharacters.SequencePlayer == null)
            {
                var player = new SequencePlayerBase();
                sequenceEditorControlCharacters.SequencePlayer = player;
                sequencePlayerCharacters = player;
            }

            sequencePlayerCharacters.Time = sequenceEditorControlCharacters.Sequence.PlayEnd();

            sequenceEditorControlCharacters.Invalidate();


            // A rebound sequence no longer matches any earlier choice, so the current actor is
            // cleared, which also disables the actor dump buttons.
            CurrentActor = ER64.Null;
        }

        private void OnTrackEditorTimeChanged( SequenceEditorControl sender, double previousTime, double currentTime )
        {
            double length = sender.CurrentTime;
        }

        /// <summary>
        /// Returns at once when the other handler is already synchronising. Otherwise it scans the
        /// selection, keeping the first entity and the first owning-group actor found, and collects
        /// matching situation items for any item on a track named "Situation".
        /// </summary>
        private void OnTrackEditorSelectionChangedCharacters(IReadOnlyCollection<ISelectionItem> selectedItems )
        {
            if( IsSelectionChanging() )
            {
                return;
            }
            SelectionChanging( true );

            var LinkedActors = new List<EventTrackItem>();

            try
            {
                ER64 Actor = ER64.Null;
                ER64 TrackActor = ER64.Null;

                foreach( var item in selectedItems )
                {
                    if( item is EventTrackItem EventTrackItem )
                    {
                        // The situation item is found by identical display text inside the
                        // "Situations" group of the situations sequence, so the two timelines are
                        // linked only by that text.
                        if( EventTrackItem.Track.Name == "Situation" )
                        {
                            var TrackItem = EventSequence.InstanceSituations.FindGenericItemFromDisplayText( "Situations", EventTrackItem.DisplayText );

                            if( TrackItem != null )
                            {
                                LinkedActors.Add( TrackItem );
                            }
                        }

                        if( Actor == ER64.Null )
                        {
                            Actor = EventTrackItem.Entity;
                        }

                        if( TrackActor == ER64.Null )
                        {
                            TrackActor = ( (EventTrack)EventTrackItem.Track ).ParentTrackGroup.Actor;
                        }

                        // Scrolls to the owning group of every selected item, so with a
                        // multi-selection the last group scrolled to ends up in view.
                        sequenceEditorControlCharacters.EnsureVisible( ( (EventTrack)EventTrackItem.Track ).ParentTrackGroup );
                    }
                    else if( item is SequenceNodeBase EventTrackGroup )
                    {
                        // A selected group contributes the actor of its sub-tracks. Each sub-node
                        // is cast to EventTrack, and a failed cast is absorbed by the empty catch
                        // below.
                        foreach( var SubNode in EventTrackGroup.SubNodes )
                        {
                            if( TrackActor == ER64.Null )
                            {
                                TrackActor = ( (EventTrack)SubNode ).ParentTrackGroup.Actor;
                            }

                            sequenceEditorControlCharacters.EnsureVisible( ( (EventTrack)SubNode ).ParentTrackGroup );
                        }
                    }
                }

                // An entity on a selected item takes priority: CurrentActor is cleared and
                // EntitySelected is raised. Only when there is no entity is the group actor
                // raised, and only if it differs from the current one, which avoids repeating the
                // same selection to the host.
                if( Actor != ER64.Null )
                {
                    CurrentActor = ER64.Null;
                    OnSelectEntity( Actor );
                }
                else if( TrackActor != ER64.Null )
                {
                    if( CurrentActor != TrackActor )
                    {
                        OnSelectActor( TrackActor );
                    }
                }

                sequenceEditorControlCharacters.Invalidate();

                // The log follows this editor only while it has focus, so the focus handler
                // refreshes the log when focus moves here.
                if( sequenceEditorControlCharacters.Focused )
                {
                    UpdateLog( selectedItems );
                }
            }
            catch(Exception) {}
            finally
            {
                SelectionChanging( false );
            }

            // Runs after the guard is cleared. It selects the linked situation items and scrolls
            // only when the first one starts outside the visible range. For example, with 10–20 s
            // visible and an item at 25 s, the view moves so that 24.9 s is at the left edge.
            if( LinkedActors.Count > 0 )
            {
                sequenceEditorControlSituations.Selection.Set( LinkedActors );

                double StartTime = LinkedActors[0].Start;
                double Start = sequenceEditorControlSituations.Time.FirstVisibleTimeInSeconds;
                // The right edge of the view is found by converting the display width in pixels to
                // seconds.
                double End = sequenceEditorControlSituations.Time.ClientPixelXToSeconds( sequenceEditorControlSituations.DisplayWidth );

                if( Start > StartTime || End < StartTime )
                {
                    sequenceEditorControlSituations.Time.FirstVisibleTimeInSeconds = ( LinkedActors[0].Start - 0.1 );
                }
            }
        }

        /// <summary>
        /// Rebuilds the character track filter from scratch from the logs of selected items that
        /// sit under the "Situations" group. It raises the entity of each selected item and then
        /// refreshes the characters view so that its selected items stay visible under the new
        /// filter.
        /// </summary>
        private void OnTrackEditorSelectionChangedSituations( IReadOnlyCollection<ISelectionItem> selectedItems )
        {
            if( IsSelectionChanging() )
            {
                return;
            }
            SelectionChanging( true );

            try
            {
                sequenceEditorControlCharacters.ClearTrackFilter();

                foreach( EventTrackItem Item in selectedItems.OfType<EventTrackItem>() )
                {
                    // Only items whose parent node is named "Situations" supply filters. Items
                    // elsewhere leave the just-cleared filter empty.
                    if (((ISequenceNode)Item.Track).Parent.Name == "Situations")
                        AddTrackFiltersFromLog(Item.Log);

                    if ( Item.Entity != ER64.Null )
                    {
                        // CurrentActor is cleared before each entity is raised, matching the
                        // characters handler.
                        CurrentActor = ER64.Null;
                        OnSelectEntity( Item.Entity );
                    }
                    
                    sequenceEditorControlSituations.EnsureVisible( Item.Track );
                }

                // The filter change has to be applied before EnsureVisible, or items just hidden
                // by it could not be scrolled to.
                sequenceEditorControlCharacters.RefreshVisibleNodes();

                foreach( var item in sequenceEditorControlCharacters.Selection.Items )
                {
                    var node = item as EventTrackItem;
                    if( node != null )
                    {
                        sequenceEditorControlCharacters.EnsureVisible( node.Track );
                    }
                }

                if( sequenceEditorControlSituations.Focused )
                {
                    UpdateLog( selectedItems );
                }
            }
            catch(Exception) {}
            finally
            {
                SelectionChanging( false );
            }
        }

        /// <summary>
        /// Moving focus to an editor shows that editor's selection in the log.
        /// </summary>
        void OnTrackEditorGotFocusCharacters( object sender, EventArgs e )
        {
            UpdateLog( sequenceEditorControlCharacters.Selection.Items );
        }

        void OnTrackEditorGotFocusSituations( object sender, EventArgs e )
        {
            UpdateLog( sequenceEditorControlSituations.Selection.Items );
        }

        /// <summary>
        /// Rebuilds the log text from every selected EventTrackItem, with a dashed separator line
        /// between consecutive logs and nothing before the first. Other selection items are
        /// skipped.
        /// </summary>
        private void UpdateLog( IReadOnlyCollection<ISelectionItem> items )
        {
            tbLog.Text = "";

            bool first = true; //just to remove the extra newline
            foreach (var trackItem in items.OfType<EventTrackItem>())
            {
                if(!first)
                    tbLog.Text += "\r\n-------------------------------------------------------\r\n\r\n";
                else
                    first = false;
                tbLog.Text += trackItem.Log;
            }

            // Puts the caret at the end so that the newest text is in view.
            tbLog.SelectionStart = tbLog.Text.Length;
            tbLog.ScrollToCaret();
            tbLog.Refresh();

        }

        /// <summary>
        /// Each '#'-separated piece of the log becomes a character track filter. For example, "a#b"
        /// adds "a" and "b", and "#a" also adds an empty piece first.
        /// </summary>
        private void AddTrackFiltersFromLog(string log)
        {
            string[] splitLog = log.Split(new char[] { '#' });

            foreach (var line in splitLog)
            {
                sequenceEditorControlCharacters.AddTrackFilter(line);
            }

        }

        /// <summary>
        /// Appends text to the item's log, mirrors it to the log tab when the item is selected, and
        /// checks breakpoints. A track whose measured rate is above 10 messages per second stops
        /// updating the tab message by message.
        /// </summary>
        public void AppendLog( EventTrackItem item, string text )
        {
            if( item != null )
            {
                bool obselete = false;

                var track = (EventTrack)item.Track;
                if( track != null )
                {
                    // The rate window is shared by every track. When more than 1000 ms have passed
                    // on the stopwatch, the track receiving the current message takes its count as
                    // its rate and the window restarts. For example, 15 messages before the
                    // rollover give a rate of 15, which is above 10.
                    obselete = track.MessagesPerSecond > 10;
                    track.MessageCount++;
                    if( stopWatch.ElapsedMilliseconds - lastMessageUpdateTime > 1000 )
                    {
                        track.MessagesPerSecond = track.MessageCount;
                        track.MessageCount = 0;
                        lastMessageUpdateTime = stopWatch.ElapsedMilliseconds;

                        // At rollover a busy track whose item is selected gets its whole log
                        // copied into the tab once, and obselete is cleared so that the new text
                        // is appended too, bringing the tab back in step.
                        if( obselete )
                        {
                            Selection SelectedItems = sequenceEditorControlCharacters.Selection;
                            if( ( tbLog != null )
                                && ( tbLog.Text != null )
                                && ( SelectedItems != null )
                                && ( SelectedItems.Contains( item ) ) )
                            {
                                tbLog.Text = item.Log;
                                obselete = false;
                            }
                        }
                    }
                }

                // A null log or null text adds nothing, but the breakpoint check below still runs.
                if( item.Log != null )
                {
                    if( text != null )
                    {
                        item.Log += text;

                        if( obselete == false )
                        {
                            // The selection is read from the item's own sequence controller, so
                            // this path serves items in either editor, while the resync above
                            // checks only the characters selection.
                            Selection SelectedItems = item.OwnerSequence.Controller.Selection;
                            if( ( tbLog != null )
                                && ( tbLog.Text != null )
                                && ( SelectedItems != null )
                                && ( SelectedItems.Contains( item ) ) )
                            {
                                tbLog.Text += text;

                                // The caret is not moved while the user is working in the log box.
                                if( tbLog.Focused == false )
                                {
                                    tbLog.SelectionStart = tbLog.Text.Length;
                                    tbLog.ScrollToCaret();
                                    tbLog.Refresh();
                                }
                            }
                        }
                    }
                }

                // Breakpoints are checked for every message, with the actor of the track's group,
                // whatever the throttling decided.
                if( track != null )
                {
                    track.OwnerSequence.CheckBreakpoints( ( track.ParentTrackGroup ).Actor, track, item, text );
                }
            }
        }

        /// <summary>
        /// Adds scaled real time to both sequences. For example, with a multiplier of 2 and the
        /// stopwatch going from 1000 to 1050 ms, currentTime is 100 and PlayLength grows by 0.1 s.
        /// The cast to long truncates fractional milliseconds, so 50 × 0.3 gives 15.
        /// </summary>
        private void OnTimerTick( object sender, EventArgs args )
        {
            long currentTime = ( long )( ( stopWatch.ElapsedMilliseconds - lastTime ) * timeRateMultiplier );
            lastTime = stopWatch.ElapsedMilliseconds;

            // Both sequences advance by the same amount, so the two timelines stay aligned in
            // time.
            EventSequence.InstanceSituations.PlayLength += currentTime / 1000.0;
            sequencePlayerSituations.Time = EventSequence.InstanceSituations.PlayEnd();

            sequenceEditorControlSituations.ConditionalScrollToActual( 0.75 );


            EventSequence.InstanceSituations.UpdateTime();

            sequenceEditorControlSituations.Invalidate();


            EventSequence.InstanceCharacters.PlayLength += currentTime / 1000.0;
            sequencePlayerCharacters.Time = EventSequence.InstanceCharacters.PlayEnd();

            sequenceEditorControlCharacters.ConditionalScrollToActual( 0.75 );


            EventSequence.InstanceCharacters.UpdateTime();

            sequenceEditorControlCharacters.Invalidate();
        }

        #endregion Event handling
        #region Controls

        /// <summary>
        /// Clears breakpoints and selections in both sequences but keeps their recorded contents,
        /// then makes Open available again.
        /// </summary>
        public void Clear()
        {
            EventSequence.InstanceSituations.ClearBreakpoints();
            EventSequence.InstanceSituations.ClearSelections();

            EventSequence.InstanceCharacters.ClearBreakpoints();
            EventSequence.InstanceCharacters.ClearSelections();

            CurrentActor = ER64.Null;

            btnToolOpen.Enabled = true;
        }

        /// <summary>
        /// The characters selection is cleared even when the actor has no track, and
        /// SelectAndZoomActor is raised in every case.
        /// </summary>
        public void SelectAndZoom( ER64 actor )
        {
            sequenceEditorControlCharacters.Selection.Clear();
            if( EventSequence.InstanceCharacters.HasActor( actor, false ) )
            {
                SequenceNodeBase TrackNode = EventSequence.InstanceCharacters.GetCurrentActorTrack( actor, false );
                if( TrackNode != null )
                {
                    sequenceEditorControlCharacters.Selection.Add( TrackNode );
                    sequenceEditorControlCharacters.EnsureVisible( TrackNode );
                    sequenceEditorControlCharacters.Invalidate();
                }
            }

            RaiseSelectAndZoom( actor );
        }

        /// <summary>
        /// These three methods only forward to their events, so the host decides what the assert or
        /// check state means.
        /// </summary>
        public void SetActorAssert(ER64 Actor, string id, bool bValue)
        {
            RaiseActorAssertSet(Actor, id, bValue);
        }

        public void SetGenericAssert(string trackType, string id, bool bValue)
        {
            RaiseGenericAssertSet(trackType, id, bValue);
        }

        public void SetActorChecked(ER64 Actor, bool bValue)
        {
            RaiseActorChecked(Actor, bValue);
        }

        /// <summary>
        /// The setter ties four dump buttons to whether an actor is set. Dump All Shared does not
        /// depend on an actor and is not touched here.
        /// </summary>
        public ER64 CurrentActor
        {
            get { return currentActor; }
            set
            {
                currentActor = value;

                btnDumpAnimState.Enabled = !currentActor.IsNull;
                btnDumpKnowledge.Enabled = !currentActor.IsNull;
                btnCompact.Enabled = !currentActor.IsNull;
                btnGoals.Enabled = !currentActor.IsNull;
            }
        }
        #endregion Controls

        #region Handlers

        /// <summary>
        /// A file name without an extension gets ".ailog" added, so "run1" becomes "run1.ailog".
        /// Both sequences are reset first, but only the characters sequence is loaded, and its
        /// playhead then jumps to the end of the loaded data.
        /// </summary>
        private void btnToolOpen_Click( object sender, EventArgs e )
        {
            OpenFileDialog OFD = new OpenFileDialog
            {
                Filter = "AI Debugger (*.ailog)|*.ailog",
                RestoreDirectory = true,
                AddExtension = true
            };
            if( lastFolder != null ) OFD.InitialDirectory = lastFolder;
            if( OFD.ShowDialog() != DialogResult.OK )
            { return; }
            
            if( string.IsNullOrEmpty( Path.GetExtension( OFD.FileName ) ) )
            {
                OFD.FileName = OFD.FileName + ".ailog";
            }

            CreateActorEventAnimation(true);

            EventSequence.InstanceCharacters.Load( OFD.FileName );
            sequencePlayerCharacters.Time = EventSequence.InstanceCharacters.PlayEnd();
            // The folder is remembered only after the load returns, so a load that throws leaves
            // the previous folder in place.
            lastFolder = Path.GetDirectoryName( OFD.FileName );
        }

        /// <summary>
        /// Only the characters sequence is written, matching what the open handler loads.
        /// </summary>
        private void btnToolSave_Click( object sender, EventArgs e )
        {
            SaveFileDialog SFD = new SaveFileDialog
            {
                Filter = "AI Debugger (*.ailog)|*.ailog",
                RestoreDirectory = true,
                AddExtension = true
            };

            if( lastFolder != null ) SFD.InitialDirectory = lastFolder;
            if( SFD.ShowDialog() != DialogResult.OK )
            { return; }


            if( string.IsNullOrEmpty( Path.GetExtension( SFD.FileName ) ) )
            {
                SFD.FileName = SFD.FileName + ".ailog";
            }
            EventSequence.InstanceCharacters.Save( SFD.FileName );
            lastFolder = Path.GetDirectoryName( SFD.FileName );

        }

        /// <summary>
        /// CheckOnClick has already flipped Checked before Click runs, so Checked is the new state.
        /// Timers start only if recording is active as well. StartTimers resets the stopwatch, so
        /// time that passed while logging was off is not added.
        /// </summary>
        private void btnToolToggleLog_Click( object sender, EventArgs e )
        {
            btnToolToggleLog.Image = btnToolToggleLog.Checked ? Resources.control_stop_blue : Resources.control_play_blue;
            btnToolToggleLog.Text = btnToolToggleLog.Checked ? "Stop recording" : "Start recording";

            RaiseRecordingStateChanged( btnToolToggleLog.Checked );

            if( btnToolToggleLog.Checked && bPlaying )
            {
                StartTimers();
            }
            else
            {
                StopTimers();
            }
        }

        /// <summary>
        /// Only the caption changes. CheckAutoSelectItem reads Checked directly.
        /// </summary>
        private void btnToggleAutoSelectItem_Click( object sender, EventArgs e )
        {
            btnToggleAutoSelectItem.Text = btnToggleAutoSelectItem.Checked ? "Disable auto select item" : "Enable auto select item";
        }

        private void btnRemoveAllBreakpoints_Click( object sender, EventArgs e )
        {
            EventSequence.InstanceSituations.ClearBreakpoints();
            EventSequence.InstanceCharacters.ClearBreakpoints();
        }

        /// <summary>
        /// The anchor track is the track of the first selected item, and that item is the anchor
        /// only if it is itself an error. Otherwise the first selected node is used as the track. A
        /// node that is not an EventTrack throws in the cast, and the catch leaves the track unset.
        /// </summary>
        private void btnNextError_Click( object sender, EventArgs e )
        {
            Selection sel = sequenceEditorControlCharacters.Selection;
            EventTrack currentTrack = null;
            EventTrackItem currentItem = null;
            try
            {
                foreach (EventTrackItem errorItem in sel.TrackItems)
                {
                    currentTrack = (EventTrack)errorItem.Track;
                    if (!errorItem.ErrorItem)
                        break;

                    currentItem = errorItem;
                    break;
                }

                if (currentTrack == null)
                {
                    foreach (EventTrack track in sel.Items)
                    {
                        currentTrack = track;
                        break;
                    }
                }
            
            }
            catch (Exception) { }

            if (currentTrack != null)
            {
                EventTrackItem itemToSelect = null;

                bool setSelect = false;
                // Selects the first error item after the anchor, or wraps to the first error item
                // in the track. For example, with errors at positions 1, 3 and 5 and the anchor at
                // 3, position 5 is chosen, and with the anchor at 5 the search wraps to 1.
                // setSelect is tested before the anchor check, so the anchor itself is never
                // chosen again.
                foreach (EventTrackItem trackItem in currentTrack.Items)
                {
                    if (trackItem.ErrorItem)
                    {
                        if (itemToSelect == null || setSelect)
                        {
                            itemToSelect = trackItem;
                            setSelect = false;
                        }

                    }

                    if (trackItem == currentItem)
                    {
                        setSelect = true;
                    }
                }

                if (itemToSelect != null)
                {
                    sequenceEditorControlCharacters.Selection.Clear();
                    sequenceEditorControlCharacters.Selection.Add(itemToSelect);
                }
            }
        }

        /// <summary>
        /// Finds the anchor track and item exactly as btnNextError_Click does.
        /// </summary>
        private void btnPrevError_Click( object sender, EventArgs e )
        {
            Selection sel = sequenceEditorControlCharacters.Selection;
            EventTrack currentTrack = null;
            EventTrackItem currentItem = null;

 
            try
            {
                foreach (EventTrackItem errorItem in sel.TrackItems)
                {
                    currentTrack = (EventTrack)errorItem.Track;
                    if (!errorItem.ErrorItem)
                        break;

                    currentItem = errorItem;
                    break;
                }

                if (currentTrack == null)
                {
                    foreach (EventTrack track in sel.Items)
                    {
                        currentTrack = track;
                        break;
                    }
                }
            }
            catch(Exception) { }

            if (currentTrack != null)
            {
                EventTrackItem itemToSelect = null;

                // Every error before the anchor overwrites the choice, and reaching the anchor
                // with a choice already made stops further updates. With no error before the
                // anchor, updates run on to the last error in the track. For example, with errors
                // at 1, 3 and 5, an anchor at 3 gives 1, and an anchor at 1 gives 5.
                bool setSelect = true;
                foreach (EventTrackItem trackItem in currentTrack.Items)
                {
                    if (trackItem == currentItem && itemToSelect != null)
                    {
                        setSelect = false;
                    }

                    if (trackItem.ErrorItem)
                    {
                        if (itemToSelect == null || setSelect)
                        {
                            itemToSelect = trackItem;
                        }
                    }
                }

                if (itemToSelect != null)
                {
                    sequenceEditorControlCharacters.Selection.Clear();
                    sequenceEditorControlCharacters.Selection.Add(itemToSelect);
                }
            }
        }

        /// <summary>
        /// Empties the dump tab before raising the event, so the host's reply through
        /// SetActorInfoDump replaces the old text. Nothing is raised without a current actor.
        /// </summary>
        private void btnDumpKnowledge_Click( object sender, EventArgs e )
        {
            tbDump.Text = "";
            if( !CurrentActor.IsNull )
            {
                RaiseDumpKnowledge( CurrentActor );
            }
        }

        private void btnDumpAnimState_Click( object sender, EventArgs e )
        {
            tbDump.Text = "";
            if( !CurrentActor.IsNull )
            {
                RaiseDumpAnimState( CurrentActor );
            }
        }

        /// <summary>
        /// Unlike the other actor dumps, this one is raised even when CurrentActor is null.
        /// </summary>
        private void btnDumpGoals_Click( object sender, EventArgs e )
        {
            tbDump.Text = "";
            RaiseDumpGoals( CurrentActor );
        }

        /// <summary>
        /// Dumps shared data that does not depend on any actor, so no actor is passed.
        /// </summary>
        private void btnAllShared_Click(object sender, EventArgs e)
        {
            tbDump.Text = "";
            RaiseDumpAllShared();
        }

        private void btnCompact_Click( object sender, EventArgs e )
        {
            tbDump.Text = "";
            if( !CurrentActor.IsNull )
            {
                RaiseDumpCompact( CurrentActor );
            }
        }

        /// <summary>
        /// Each Raise method invokes its event only when someone has subscribed, and otherwise does
        /// nothing.
        /// </summary>
        internal void RaiseDumpKnowledge( ER64 Actor )
        {
            if( DumpKnowledge != null )
            {
                DumpKnowledge( Actor );
            }
        }

        internal void RaiseDumpAnimState( ER64 Actor )
        {
            if( DumpAnimState != null )
            {
                DumpAnimState( Actor );
            }
        }

        internal void RaiseDumpGoals( ER64 Actor )
        {
            if( DumpGoals != null )
            {
                DumpGoals( Actor );
            }
        }

        internal void RaiseDumpAllShared()
        {
            if (DumpAllShared != null)
            {
                DumpAllShared();
            }
        }

        internal void RaiseDumpCompact( ER64 Actor )
        {
            if( DumpCompact != null )
            {
                DumpCompact( Actor );
            }
        }

        internal void RaiseActorSelected( ER64 Actor )
        {
            if( ActorSelected != null )
            {
                ActorSelected( Actor );
            }
        }

        internal void RaiseEntitySelected( ER64 entity )
        {
            if( EntitySelected != null )
            {
                EntitySelected( entity );
            }
        }

        /// <summary>
        /// Also reached through RequestPause, which lets outside code ask the host to pause.
        /// </summary>
        internal void RaiseRequestPause()
        {
            if( PauseRequested != null )
            {
                PauseRequested();
            }
        }

        internal void RaiseSelectAndZoom( ER64 Actor )
        {
            if( SelectAndZoomActor != null )
            {
                SelectAndZoomActor( Actor );
            }
        }

        /// <summary>
        /// Raised by the log toggle and by OnConnected with the toggle's checked state.
        /// </summary>
        internal void RaiseRecordingStateChanged( bool bEnabled )
        {
            if( RecordingStateChanged != null )
            {
                RecordingStateChanged( bEnabled );
            }
        }

        internal void RaiseEvaluateBehaviorTree( ER64 Actor )
        {
            if( EvaluateBehaviorTree != null )
            {
                EvaluateBehaviorTree( Actor );
            }
        }

        internal void RaiseActivateGenericTrack( string groupId, string trackId )
        {
            if (GenericTrackActivated != null)
            {
                GenericTrackActivated( groupId, trackId );
            }
        }

        internal void RaiseAIChannelDebugStateChanged( bool bState )
        {
            if( AIChannelDebugStateChanged != null )
            {
                AIChannelDebugStateChanged( bState );
            }
        }

        internal void RaiseAIGridDebugStateChanged( bool bState )
        {
            if( AIGridDebugStateChanged != null )
            {
                AIGridDebugStateChanged( bState );
            }
        }

        internal void RaiseAISituationDebugStateChanged( bool bState )
        {
            if( AISituationDebugStateChanged != null )
            {
                AISituationDebugStateChanged( bState );
            }
        }

        internal void RaiseAIGridShowRatingDebugStateChanged( bool bState )
        {
            if( AIGridShowRatingDebugStateChanged != null )
            {
                AIGridShowRatingDebugStateChanged( bState );
            }
        }

        internal void RaiseNavMeshDebugStateChanged( bool bState )
        {
            if( NavMeshDebugStateChanged != null )
            {
                NavMeshDebugStateChanged( bState );
            }
        }

        internal void RaiseAIGridShowAllLoadedGridsStateChanged( bool bState )
        {
            if( AIGridShowAllLoadedGridsStateChanged != null )
            {
                AIGridShowAllLoadedGridsStateChanged( bState );
            }
        }

        internal void RaiseGodModeDebugStateChanged( bool bState )
        {
            if( GodModeDebugStateChanged != null )
            {
                GodModeDebugStateChanged( bState );
            }
        }

        internal void RaiseInvisibilityDebugStateChanged( bool bState )
        {
            if( InvisibilityDebugStateChanged != null )
            {
                InvisibilityDebugStateChanged( bState );
            }
        }

        internal void RaiseInfAmmoDebugStateChanged( bool bState )
        {
            if( InfAmmoDebugStateChanged != null )
            {
                InfAmmoDebugStateChanged( bState );
            }
        }

        /// <summary>
        /// The node filters change only when a handler is subscribed. A true state removes the four
        /// controller filters, a false state adds them, and the visible nodes are then refreshed.
        /// </summary>
        internal void RaiseTrackControllerStateChanged( bool bState )
        {
            if (TrackControllerStateChanged != null)
            {
                TrackControllerStateChanged( bState );
                if (!bState)
                {
                    sequenceEditorControlCharacters.AddNodeFilter("Controller");
                    sequenceEditorControlCharacters.AddNodeFilter("Animation Order");
                    sequenceEditorControlCharacters.AddNodeFilter("Animation Program");
                    sequenceEditorControlCharacters.AddNodeFilter("Commands");
                }
                else
                {
                    sequenceEditorControlCharacters.RemoveNodeFilter("Controller");
                    sequenceEditorControlCharacters.RemoveNodeFilter("Animation Order");
                    sequenceEditorControlCharacters.RemoveNodeFilter("Animation Program");
                    sequenceEditorControlCharacters.RemoveNodeFilter("Commands");
                }

                sequenceEditorControlCharacters.RefreshVisibleNodes();
            }
        }

        internal void RaiseActorAssertSet( ER64 Actor, string id, bool bValue)
        {
            if (ActorAssertSet != null)
            {
                ActorAssertSet(Actor, id, bValue);
            }
        }

        internal void RaiseGenericAssertSet(string trackType, string id, bool bValue)
        {
            if (GenericAssertSet != null)
            {
                GenericAssertSet(trackType, id, bValue);
            }
        }

        internal void RaiseActorChecked(ER64 Actor, bool bValue)
        {
            if (ActorChecked != null)
            {
                ActorChecked(Actor, bValue);
            }
 
        }

        #endregion Handlers
        #region Events

        /// <summary>
        /// The host subscribes to these events to act on the game side. Each one is raised by the
        /// Raise method of the same name.
        /// </summary>
        public event SelectActorHandler ActorSelected;
        public event SelectEntityHandler EntitySelected;
        public event RequestPauseHandler PauseRequested;
        public event SelectAndZoomActorHandler SelectAndZoomActor;
        public event RecordingStateChangeHandler RecordingStateChanged;
        public event DumpKnowledgeHandler DumpKnowledge;
        public event DumpAllGoalsHandler DumpGoals;
        public event DumpAnimStateHandler DumpAnimState;
        public event DumpAllSharedHandler DumpAllShared;
        public event DumpCompactHandler DumpCompact;
        public event EvaluateBehaviorTreeHandler EvaluateBehaviorTree;
        public event ActivateGenericTrackHandler GenericTrackActivated;
        public event AIChannelDebugStateChangeHandler AIChannelDebugStateChanged;
        public event AIGridDebugStateChangeHandler AIGridDebugStateChanged;
        public event AISituationDebugStateChangeHandler AISituationDebugStateChanged;
        public event AIGridShowRatingDebugStateChangeHandler AIGridShowRatingDebugStateChanged;
        public event NavMeshDebugStateChangeHandler NavMeshDebugStateChanged;
        public event AIGridShowAllLoadedGridsStateChangeHandler AIGridShowAllLoadedGridsStateChanged;
        public event GodModeDebugStateChangeHandler GodModeDebugStateChanged;
        public event InvisibilityDebugStateChangeHandler InvisibilityDebugStateChanged;
        public event InfAmmoDebugStateChangeHandler InfAmmoDebugStateChanged;
        public event TrackControllerStateChangeHandler TrackControllerStateChanged;
        public event ActorAssertSetHandler ActorAssertSet;
        public event GenericAssertSetHandler GenericAssertSet;
        public event ActorCheckedHandler ActorChecked;

        #endregion Events

        /// <summary>
        /// Stores the evaluation results, builds an offset lookup for each map and refills the tree
        /// picker. The resource equal to the first tree in log.m_BehaviorTrees is marked as the
        /// entry point.
        /// </summary>
        public void SetEvaluatedBehaviorTreeData(BehaviorTreeMap[] maps, SBehaviorTreeEvaluationLog log, Dictionary<ResourceID, string> treeSources)
        {
            this.maps = maps;
            this.log = log;
            this.treeSources = treeSources;
            behaviorTrees = log.m_BehaviorTrees.ToArray();

            {
                foreach (var map in maps)
                {
                    var dict = new Dictionary<uint, BehaviorTreeMapEntry>();
                    dict.AddRange(map.Entries.Select(entry => new KeyValuePair<uint, BehaviorTreeMapEntry>(entry.SerializedOffset, entry)));
                    // Assigning by key replaces the cached lookup of a map that was seen in an
                    // earlier evaluation.
                    mapOffsetCache[map] = dict;
                }
            }

            {
                var oldIndex = cmbShowTree.SelectedIndex;
                cmbShowTree.Items.Clear();
                {
                    var keys = treeSources.Keys.ToArray();
                    cmbShowTree.Items.AddRange(keys.Select(x => new BehaviorTreeResourceView(x, x == log.m_BehaviorTrees.First())));
                    // Keeps the previous choice, limited to the new item count. For example, an
                    // old index of 4 with 3 items becomes 2, an old index of -1 becomes 0, and an
                    // empty list gives -1. Setting the index redraws the source through
                    // cmbShowTree_SelectedIndexChanged.
                    cmbShowTree.SelectedIndex = cmbShowTree.Items.Count == 0 ? -1 : Math.Min(oldIndex < 0 ? 0 : oldIndex, cmbShowTree.Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Requests an evaluation for the current actor only, and does nothing when no actor is
        /// set.
        /// </summary>
        private void btnEvaluateBehaviorTree_Click(object sender, EventArgs e)
        {
            if (!CurrentActor.IsNull)
            {
                RaiseEvaluateBehaviorTree(CurrentActor);
            }
        }

        public void ActivateGenericTrack(string groupId, string trackId)
        {
            RaiseActivateGenericTrack(groupId, trackId);
        }

        /// <summary>
        /// Shows the chosen tree's source and colours each condition from the evaluation log: green
        /// when it held and red when it failed. The map used is the first one listing this resource
        /// among its source files.
        /// </summary>
        private void cmbShowTree_SelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedTree = cmbShowTree.Items[cmbShowTree.SelectedIndex] as BehaviorTreeResourceView;
            if (selectedTree != null)
            {
                var resourceID = selectedTree.ResourceID;

                var map = maps.First(x => x.SourceFiles.Contains(resourceID));
                var mapped = map.SourceFiles.ToArray();
                var entriesByOffset = mapOffsetCache[map];

                tbSource.Text = treeSources[resourceID];

                foreach (var entry in log.m_Entries)
                {
                    var mapEntry = entriesByOffset[entry.m_nConditionOffset];
                    // Entries that map to a different source file of the same map are skipped.
                    if (mapped[mapEntry.SourceFileIndex] != resourceID) continue;

                    tbSource.SelectionStart = tbSource.GetFirstCharIndexFromLine((int)mapEntry.Line - 1) + mapEntry.CharOffset;
                    tbSource.SelectionLength = (int)mapEntry.Length;
                    tbSource.SelectionColor = entry.m_bResult ? Color.Green : Color.Red;
                }

                // restore caret
                tbSource.SelectionStart = 0;
                tbSource.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Besides raising the new checked state, this toggle swaps its icon between the on and off
        /// monitor images.
        /// </summary>
        private void btnToggleAIChannel_Click( object sender, EventArgs e )
        {
            btnToggleAIChannel.Image = btnToggleAIChannel.Checked ? Resources.monitor_wallpaper : Resources.monitor_off;
            RaiseAIChannelDebugStateChanged( btnToggleAIChannel.Checked );
        }

        /// <summary>
        /// Like the other toggles below, it raises the checked state that CheckOnClick has just
        /// set.
        /// </summary>
        private void btnToggleGrid_Click( object sender, EventArgs e )
        {
            RaiseAIGridDebugStateChanged( btnToggleGrid.Checked );
        }

        private void btnToggleSituation_Click( object sender, EventArgs e )
        {
            RaiseAISituationDebugStateChanged( btnToggleSituation.Checked );
        }

        private void btnToggleShowAllLoadedGrids_Click( object sender, EventArgs e )
        {
            RaiseAIGridShowAllLoadedGridsStateChanged( btnToggleShowAllLoadedGrids.Checked );
        }

        private void btnToggleNavMesh_Click( object sender, EventArgs e )
        {
            RaiseNavMeshDebugStateChanged( btnToggleNavMesh.Checked );
        }

        private void btnToggleGridShowRatingDebug_Click( object sender, EventArgs e )
        {
            RaiseAIGridShowRatingDebugStateChanged( btnToggleAIGridShowRatingDebug.Checked );
        }

        private void btnToggleGodMode_Click( object sender, EventArgs e )
        {
            RaiseGodModeDebugStateChanged( btnToggleGodMode.Checked );
        }

        private void btnToggleInvisibility_Click( object sender, EventArgs e )
        {
            RaiseInvisibilityDebugStateChanged( btnToggleInvisibility.Checked );
        }

        private void btnToggleInfAmmo_Click( object sender, EventArgs e )
        {
            RaiseInfAmmoDebugStateChanged( btnToggleInfAmmo.Checked );
        }

        /// <summary>
        /// Also changes the character timeline's node filters, provided a handler is subscribed.
        /// </summary>
        private void btnToggleTrackController_Click( object sender, EventArgs e )
        {
            RaiseTrackControllerStateChanged( btnToggleTrackController.Checked );
        }

        #region Character Filter

        /// <summary>
        /// Records the typed text at the top of the filter history unless it is empty or already
        /// listed, using an exact, case-sensitive match.
        /// </summary>
        private void AddCharacterFilter()
        {
            if (characterFilter.Text.Length > 0 && (!characterFilter.Items.Contains(characterFilter.Text)))
            {
                characterFilter.Items.Insert(0, characterFilter.Text);
            }
        }

        private void OnRemoveCharacterFilter(object sender, EventArgs e)
        {
            if (characterFilter.Text.Length > 0 && (characterFilter.Items.Contains(characterFilter.Text)))
            {
                characterFilter.Items.Remove(characterFilter.Text);
                characterFilter.Text = "";
            }
        }

        /// <summary>
        /// Clears the typed text and then applies it, which removes the search filter.
        /// </summary>
        public void ClearCharacterFilter()
        {
            characterFilter.Text = "";
            UpdateCharacterFilter();
        }

        /// <summary>
        /// Non-empty text becomes a search filter on the characters timeline, and empty text
        /// removes it. The visible nodes are refreshed in both cases.
        /// </summary>
        public void UpdateCharacterFilter()
        {
            if (characterFilter.Text.Length > 0)
            {
                sequenceEditorControlCharacters.AddSearchFilter(characterFilter.Text);
            }
            else
            {
                sequenceEditorControlCharacters.ClearSearchFilter();
            }
            sequenceEditorControlCharacters.RefreshVisibleNodes();

        }

        /// <summary>
        /// Choosing an entry from the history applies it immediately.
        /// </summary>
        private void OnCharacterFilterSelChange(object sender, EventArgs e)
        {
            UpdateCharacterFilter();
        }

        private void OnCharacterFilterTextChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enter both records the text in the history and applies it as the filter.
        /// </summary>
        private void OnCharacterFilterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                AddCharacterFilter();
                UpdateCharacterFilter();
            }
        }

        #endregion

        #region Situation Filter

        /// <summary>
        /// Works the same way as AddCharacterFilter, but for the situations filter history.
        /// </summary>
        private void AddSituationFilter()
        {
            if (situationFilter.Text.Length > 0 && (!situationFilter.Items.Contains(situationFilter.Text)))
            {
                situationFilter.Items.Insert(0, situationFilter.Text);
            }
        }

        private void OnRemoveSituationFilter(object sender, EventArgs e)
        {
            if (situationFilter.Text.Length > 0 && (situationFilter.Items.Contains(situationFilter.Text)))
            {
                situationFilter.Items.Remove(situationFilter.Text);
                situationFilter.Text = "";
            }
        }

        public void ClearSituationFilter()
        {
            situationFilter.Text = "";
            UpdateSituationFilter();
        }

        /// <summary>
        /// Applies the situation filter text to the situations timeline exactly as
        /// UpdateCharacterFilter does for characters.
        /// </summary>
        public void UpdateSituationFilter()
        {
            if (situationFilter.Text.Length > 0)
            {
                sequenceEditorControlSituations.AddSearchFilter(situationFilter.Text);
            }
            else
            {
                sequenceEditorControlSituations.ClearSearchFilter();
            }
            sequenceEditorControlSituations.RefreshVisibleNodes();

        }

        private void OnSituationFilterSelChange(object sender, EventArgs e)
        {
            UpdateSituationFilter();
        }

        private void OnSituationFilterTextChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enter records the situation filter text and applies it.
        /// </summary>
        private void OnSituationFilterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                AddSituationFilter();
                UpdateSituationFilter();
            }
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AIFlightRecorderWindow));
            tbLog = new System.Windows.Forms.TextBox();
            splitContainer0 = new System.Windows.Forms.SplitContainer();
            situationFilter = new System.Windows.Forms.ComboBox();
            sequenceEditorControlSituations = new RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl();
            characterFilter = new System.Windows.Forms.ComboBox();
            sequenceEditorControlCharacters = new RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            tabView = new System.Windows.Forms.TabControl();
            tpLog = new System.Windows.Forms.TabPage();
            tpBehaviorTreeDebugger = new System.Windows.Forms.TabPage();
            tbSource = new System.Windows.Forms.RichTextBox();
            toolStrip2 = new System.Windows.Forms.ToolStrip();
            btnEvaluateBehaviorTree = new System.Windows.Forms.ToolStripButton();
            cmbShowTree = new System.Windows.Forms.ToolStripComboBox();
            lbShowTree = new System.Windows.Forms.ToolStripLabel();
            tpDump = new System.Windows.Forms.TabPage();
            btnGoals = new System.Windows.Forms.Button();
            btnAllShared = new System.Windows.Forms.Button();
            btnDumpAnimState = new System.Windows.Forms.Button();
            btnDumpKnowledge = new System.Windows.Forms.Button();
            btnCompact = new System.Windows.Forms.Button();
            tbDump = new System.Windows.Forms.TextBox();
            colorDialog1 = new System.Windows.Forms.ColorDialog();
            toolStrip1 = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
            btnToolOpen = new System.Windows.Forms.ToolStripButton();
            btnToolSave = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btnToolToggleLog = new System.Windows.Forms.ToolStripButton();
            btnToggleAutoSelectItem = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            btnPrevError = new System.Windows.Forms.ToolStripButton();
            btnNextError = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            btnRemoveAllBreakpoints = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            btnToggleAIChannel = new System.Windows.Forms.ToolStripButton();
            btnToggleNavMesh = new System.Windows.Forms.ToolStripButton();
            btnToggleGrid = new System.Windows.Forms.ToolStripButton();
            btnToggleSituation = new System.Windows.Forms.ToolStripButton();
            btnToggleAIGridShowRatingDebug = new System.Windows.Forms.ToolStripButton();
            btnToggleShowAllLoadedGrids = new System.Windows.Forms.ToolStripButton();
            btnToggleGodMode = new System.Windows.Forms.ToolStripButton();
            btnToggleInvisibility = new System.Windows.Forms.ToolStripButton();
            btnToggleInfAmmo = new System.Windows.Forms.ToolStripButton();
            btnToggleTrackController = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(splitContainer0)).BeginInit();
            splitContainer0.Panel1.SuspendLayout();
            splitContainer0.Panel2.SuspendLayout();
            splitContainer0.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            tabView.SuspendLayout();
            tpLog.SuspendLayout();
            tpBehaviorTreeDebugger.SuspendLayout();
            toolStrip2.SuspendLayout();
            tpDump.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            //
            // tbLog
            //
            tbLog.AcceptsReturn = true;
            tbLog.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            tbLog.Location = new System.Drawing.Point(3, 3);
            tbLog.MaxLength = 2048000;
            tbLog.Multiline = true;
            tbLog.Name = "tbLog";
            tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            tbLog.Size = new System.Drawing.Size(834, 210);
            tbLog.TabIndex = 5;
            //
            // splitContainer0
            //
            splitContainer0.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            splitContainer0.Location = new System.Drawing.Point(3, 3);
            splitContainer0.Name = "splitContainer0";
            //
            // splitContainer0.Panel1
            //
            splitContainer0.Panel1.Controls.Add(situationFilter);
            splitContainer0.Panel1.Controls.Add(sequenceEditorControlSituations);
            //
            // splitContainer0.Panel2
            //
            splitContainer0.Panel2.Controls.Add(characterFilter);
            splitContainer0.Panel2.Controls.Add(sequenceEditorControlCharacters);
            splitContainer0.Size = new System.Drawing.Size(857, 460);
            splitContainer0.SplitterDistance = 427;
            splitContainer0.TabIndex = 7;
            //
            // situationFilter
            //
            situationFilter.Location = new System.Drawing.Point(9, 11);
            situationFilter.Name = "situationFilter";
            situationFilter.Size = new System.Drawing.Size(171, 21);
            situationFilter.TabIndex = 0;
            situationFilter.SelectedIndexChanged += OnSituationFilterSelChange;
            situationFilter.TextUpdate += OnSituationFilterTextChange;
            situationFilter.KeyDown += OnSituationFilterKeyDown;
            //
            // sequenceEditorControlSituations
            //
            sequenceEditorControlSituations.AllowDrop = true;
            sequenceEditorControlSituations.AllowItemOverlaps = false;
            sequenceEditorControlSituations.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            sequenceEditorControlSituations.CurrentTime = 4.6;
            sequenceEditorControlSituations.Location = new System.Drawing.Point(0, 3);
            sequenceEditorControlSituations.Name = "sequenceEditorControlSituations";
            sequenceEditorControlSituations.ReadOnly = false;
            sequenceEditorControlSituations.Sequence = null;
            sequenceEditorControlSituations.Size = new System.Drawing.Size(425, 455);
            sequenceEditorControlSituations.SnapStepsPerSecond = 100;
            sequenceEditorControlSituations.TabIndex = 0;
            sequenceEditorControlSituations.Text = "sequenceEditorControlSituations";
            //
            // characterFilter
            //
            characterFilter.Location = new System.Drawing.Point(9, 11);
            characterFilter.Name = "characterFilter";
            characterFilter.Size = new System.Drawing.Size(171, 21);
            characterFilter.TabIndex = 0;
            characterFilter.SelectedIndexChanged += OnCharacterFilterSelChange;
            characterFilter.TextUpdate += OnCharacterFilterTextChange;
            characterFilter.KeyDown += OnCharacterFilterKeyDown;
            //
            // sequenceEditorControlCharacters
            //
            sequenceEditorControlCharacters.AllowDrop = true;
            sequenceEditorControlCharacters.AllowItemOverlaps = false;
            sequenceEditorControlCharacters.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            sequenceEditorControlCharacters.CurrentTime = 4.6;
            sequenceEditorControlCharacters.Location = new System.Drawing.Point(0, 3);
            sequenceEditorControlCharacters.Name = "sequenceEditorControlCharacters";
            sequenceEditorControlCharacters.ReadOnly = false;
            sequenceEditorControlCharacters.Sequence = null;
            sequenceEditorControlCharacters.Size = new System.Drawing.Size(425, 455);
            sequenceEditorControlCharacters.SnapStepsPerSecond = 100;
            sequenceEditorControlCharacters.TabIndex = 0;
            sequenceEditorControlCharacters.Text = "sequenceEditorControlCharacters";
            //
            // splitContainer1
            //
            splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            splitContainer1.Location = new System.Drawing.Point(3, 27);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            //
            // splitContainer1.Panel1
            //
            splitContainer1.Panel1.Controls.Add(splitContainer0);
            //
            // splitContainer1.Panel2
            //
            splitContainer1.Panel2.Controls.Add(tabView);
            splitContainer1.Size = new System.Drawing.Size(857, 723);
            splitContainer1.SplitterDistance = 468;
            splitContainer1.TabIndex = 7;
            //
            // tabView
            //
            tabView.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            tabView.Controls.Add(tpLog);
            tabView.Controls.Add(tpBehaviorTreeDebugger);
            tabView.Controls.Add(tpDump);
            tabView.Location = new System.Drawing.Point(3, 3);
            tabView.Name = "tabView";
            tabView.SelectedIndex = 0;
            tabView.Size = new System.Drawing.Size(851, 245);
            tabView.TabIndex = 1;
            //
            // tpLog
            //
            tpLog.Controls.Add(tbLog);
            tpLog.Location = new System.Drawing.Point(4, 22);
            tpLog.Name = "tpLog";
            tpLog.Padding = new System.Windows.Forms.Padding(3);
            tpLog.Size = new System.Drawing.Size(843, 219);
            tpLog.TabIndex = 0;
            tpLog.Text = "Log";
            tpLog.UseVisualStyleBackColor = true;
            //
            // tpBehaviorTreeDebugger
            //
            tpBehaviorTreeDebugger.Controls.Add(tbSource);
            tpBehaviorTreeDebugger.Controls.Add(toolStrip2);
            tpBehaviorTreeDebugger.Location = new System.Drawing.Point(4, 22);
            tpBehaviorTreeDebugger.Name = "tpBehaviorTreeDebugger";
            tpBehaviorTreeDebugger.Size = new System.Drawing.Size(843, 219);
            tpBehaviorTreeDebugger.TabIndex = 3;
            tpBehaviorTreeDebugger.Text = "Behavior Tree Debugger";
            tpBehaviorTreeDebugger.UseVisualStyleBackColor = true;
            //
            // tbSource
            //
            tbSource.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            tbSource.BackColor = System.Drawing.SystemColors.Window;
            tbSource.BorderStyle = System.Windows.Forms.BorderStyle.None;
            tbSource.Font = new System.Drawing.Font("Lucida Console", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tbSource.ForeColor = System.Drawing.SystemColors.GrayText;
            tbSource.Location = new System.Drawing.Point(3, 28);
            tbSource.Name = "tbSource";
            tbSource.ReadOnly = true;
            tbSource.Size = new System.Drawing.Size(837, 188);
            tbSource.TabIndex = 1;
            tbSource.Text = "Select an actor and press \"Evaluate\"...";
            tbSource.WordWrap = false;
            //
            // toolStrip2
            //
            toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            btnEvaluateBehaviorTree,
            cmbShowTree,
            lbShowTree});
            toolStrip2.Location = new System.Drawing.Point(0, 0);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(843, 25);
            toolStrip2.TabIndex = 0;
            toolStrip2.Text = "toolStrip2";
            //
            // btnEvaluateBehaviorTree
            //
            btnEvaluateBehaviorTree.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.control_play_blue;
            btnEvaluateBehaviorTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnEvaluateBehaviorTree.Name = "btnEvaluateBehaviorTree";
            btnEvaluateBehaviorTree.Size = new System.Drawing.Size(71, 22);
            btnEvaluateBehaviorTree.Text = "Evaluate";
            btnEvaluateBehaviorTree.Click += btnEvaluateBehaviorTree_Click;
            //
            // cmbShowTree
            //
            cmbShowTree.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            cmbShowTree.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbShowTree.FlatStyle = System.Windows.Forms.FlatStyle.System;
            cmbShowTree.MaxDropDownItems = 16;
            cmbShowTree.Name = "cmbShowTree";
            cmbShowTree.Size = new System.Drawing.Size(300, 25);
            cmbShowTree.Sorted = true;
            cmbShowTree.SelectedIndexChanged += cmbShowTree_SelectedIndexChanged;
            //
            // lbShowTree
            //
            lbShowTree.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            lbShowTree.Name = "lbShowTree";
            lbShowTree.Size = new System.Drawing.Size(65, 22);
            lbShowTree.Text = "Show Tree:";
            //
            // tpDump
            //
            tpDump.Controls.Add(btnGoals);
            tpDump.Controls.Add(btnAllShared);
            tpDump.Controls.Add(btnDumpAnimState);
            tpDump.Controls.Add(btnDumpKnowledge);
            tpDump.Controls.Add(btnCompact);
            tpDump.Controls.Add(tbDump);
            tpDump.Location = new System.Drawing.Point(4, 22);
            tpDump.Name = "tpDump";
            tpDump.Padding = new System.Windows.Forms.Padding(3);
            tpDump.Size = new System.Drawing.Size(843, 219);
            tpDump.TabIndex = 1;
            tpDump.Text = "Dump";
            tpDump.UseVisualStyleBackColor = true;
            //
            // btnGoals
            //
            btnGoals.Location = new System.Drawing.Point(327, 3);
            btnGoals.Name = "btnGoals";
            btnGoals.Size = new System.Drawing.Size(101, 27);
            btnGoals.TabIndex = 11;
            btnGoals.Text = "Dump Goals";
            btnGoals.UseVisualStyleBackColor = true;
            btnGoals.Click += btnDumpGoals_Click;
            //
            // btnAllShared
            //
            btnAllShared.Location = new System.Drawing.Point(436, 3);
            btnAllShared.Name = "btnAllShared";
            btnAllShared.Size = new System.Drawing.Size(101, 27);
            btnAllShared.TabIndex = 10;
            btnAllShared.Text = "Dump All Shared";
            btnAllShared.UseVisualStyleBackColor = true;
            btnAllShared.Click += btnAllShared_Click;
            //
            // btnDumpAnimState
            //
            btnDumpAnimState.Enabled = false;
            btnDumpAnimState.Location = new System.Drawing.Point(6, 3);
            btnDumpAnimState.Name = "btnDumpAnimState";
            btnDumpAnimState.Size = new System.Drawing.Size(101, 27);
            btnDumpAnimState.TabIndex = 7;
            btnDumpAnimState.Text = "Dump Anim State";
            btnDumpAnimState.UseVisualStyleBackColor = true;
            btnDumpAnimState.Click += btnDumpAnimState_Click;
            //
            // btnDumpKnowledge
            //
            btnDumpKnowledge.Enabled = false;
            btnDumpKnowledge.Location = new System.Drawing.Point(113, 3);
            btnDumpKnowledge.Name = "btnDumpKnowledge";
            btnDumpKnowledge.Size = new System.Drawing.Size(101, 27);
            btnDumpKnowledge.TabIndex = 8;
            btnDumpKnowledge.Text = "Dump Knowledge";
            btnDumpKnowledge.UseVisualStyleBackColor = true;
            btnDumpKnowledge.Click += btnDumpKnowledge_Click;
            //
            // btnCompact
            //
            btnCompact.Enabled = false;
            btnCompact.Location = new System.Drawing.Point(220, 3);
            btnCompact.Name = "btnCompact";
            btnCompact.Size = new System.Drawing.Size(101, 27);
            btnCompact.TabIndex = 9;
            btnCompact.Text = "Dump Compact";
            btnCompact.UseVisualStyleBackColor = true;
            btnCompact.Click += btnCompact_Click;
            //
            // tbDump
            //
            tbDump.AcceptsReturn = true;
            tbDump.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right;
            tbDump.Location = new System.Drawing.Point(4, 36);
            tbDump.MaxLength = 2048000;
            tbDump.Multiline = true;
            tbDump.Name = "tbDump";
            tbDump.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            tbDump.Size = new System.Drawing.Size(834, 179);
            tbDump.TabIndex = 6;
            //
            // toolStrip1
            //
            toolStrip1.ClickThrough = true;
            toolStrip1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            btnToolOpen,
            btnToolSave,
            toolStripSeparator1,
            btnToolToggleLog,
            btnToggleAutoSelectItem,
            toolStripSeparator2,
            btnPrevError,
            btnNextError,
            toolStripSeparator3,
            btnRemoveAllBreakpoints,
            toolStripSeparator4,
            btnToggleAIChannel,
            btnToggleNavMesh,
            btnToggleGrid,
            btnToggleSituation,
            btnToggleAIGridShowRatingDebug,
            btnToggleShowAllLoadedGrids,
            btnToggleGodMode,
            btnToggleInvisibility,
            btnToggleInfAmmo,
            btnToggleTrackController});
            toolStrip1.Location = new System.Drawing.Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(863, 25);
            toolStrip1.TabIndex = 11;
            toolStrip1.Text = "toolStrip1";
            //
            // btnToolOpen
            //
            btnToolOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToolOpen.Image = ((System.Drawing.Image)(resources.GetObject("btnToolOpen.Image")));
            btnToolOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToolOpen.Name = "btnToolOpen";
            btnToolOpen.Size = new System.Drawing.Size(23, 22);
            btnToolOpen.Text = "Open log";
            btnToolOpen.ToolTipText = "Open log";
            btnToolOpen.Click += btnToolOpen_Click;
            //
            // btnToolSave
            //
            btnToolSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToolSave.Image = ((System.Drawing.Image)(resources.GetObject("btnToolSave.Image")));
            btnToolSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToolSave.Name = "btnToolSave";
            btnToolSave.Size = new System.Drawing.Size(23, 22);
            btnToolSave.Text = "Save log";
            btnToolSave.ToolTipText = "Save log";
            btnToolSave.Click += btnToolSave_Click;
            //
            // toolStripSeparator1
            //
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            //
            // btnToolToggleLog
            //
            btnToolToggleLog.CheckOnClick = true;
            btnToolToggleLog.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.control_play_blue;
            btnToolToggleLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToolToggleLog.Name = "btnToolToggleLog";
            btnToolToggleLog.Size = new System.Drawing.Size(105, 22);
            btnToolToggleLog.Text = "Start recording";
            btnToolToggleLog.Click += btnToolToggleLog_Click;
            //
            // btnToggleAutoSelectItem
            //
            btnToggleAutoSelectItem.CheckOnClick = true;
            btnToggleAutoSelectItem.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleAutoSelectItem.Name = "btnToggleAutoSelectItem";
            btnToggleAutoSelectItem.Size = new System.Drawing.Size(133, 22);
            btnToggleAutoSelectItem.Text = "Enable auto select item";
            btnToggleAutoSelectItem.Click += btnToggleAutoSelectItem_Click;
            //
            // toolStripSeparator2
            //
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            //
            // btnPrevError
            //
            btnPrevError.BackColor = System.Drawing.SystemColors.Control;
            btnPrevError.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnPrevError.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.preverror;
            btnPrevError.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnPrevError.Name = "btnPrevError";
            btnPrevError.Size = new System.Drawing.Size(23, 22);
            btnPrevError.Text = "Prev Error";
            btnPrevError.Click += btnPrevError_Click;
            //
            // btnNextError
            //
            btnNextError.BackColor = System.Drawing.SystemColors.Control;
            btnNextError.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnNextError.Image = RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.nexterror;
            btnNextError.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnNextError.Name = "btnNextError";
            btnNextError.Size = new System.Drawing.Size(23, 22);
            btnNextError.Text = "Next Error";
            btnNextError.Click += btnNextError_Click;
            //
            // toolStripSeparator3
            //
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            //
            // btnRemoveAllBreakpoints
            //
            btnRemoveAllBreakpoints.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnRemoveAllBreakpoints.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.remove_all_breakpoints;
            btnRemoveAllBreakpoints.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnRemoveAllBreakpoints.Name = "btnRemoveAllBreakpoints";
            btnRemoveAllBreakpoints.Size = new System.Drawing.Size(23, 22);
            btnRemoveAllBreakpoints.Text = "Remove All Breakpoints";
            btnRemoveAllBreakpoints.Click += btnRemoveAllBreakpoints_Click;
            //
            // toolStripSeparator4
            //
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            //
            // btnToggleAIChannel
            //
            btnToggleAIChannel.CheckOnClick = true;
            btnToggleAIChannel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleAIChannel.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.monitor_off;
            btnToggleAIChannel.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleAIChannel.Name = "btnToggleAIChannel";
            btnToggleAIChannel.Size = new System.Drawing.Size(23, 22);
            btnToggleAIChannel.Text = "toolStripButton4";
            btnToggleAIChannel.ToolTipText = "AI Channel";
            btnToggleAIChannel.Click += btnToggleAIChannel_Click;
            //
            // btnToggleNavMesh
            //
            btnToggleNavMesh.CheckOnClick = true;
            btnToggleNavMesh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleNavMesh.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.layer_select;
            btnToggleNavMesh.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleNavMesh.Name = "btnToggleNavMesh";
            btnToggleNavMesh.Size = new System.Drawing.Size(23, 22);
            btnToggleNavMesh.Text = "toolStripButton3";
            btnToggleNavMesh.ToolTipText = "Pathfinder Channel";
            btnToggleNavMesh.Click += btnToggleNavMesh_Click;
            //
            // btnToggleGrid
            //
            btnToggleGrid.CheckOnClick = true;
            btnToggleGrid.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleGrid.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.grid;
            btnToggleGrid.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleGrid.Name = "btnToggleGrid";
            btnToggleGrid.Size = new System.Drawing.Size(23, 22);
            btnToggleGrid.Text = "toolStripButton1";
            btnToggleGrid.ToolTipText = "Reasoning Grid Debug";
            btnToggleGrid.Click += btnToggleGrid_Click;
            //
            // btnToggleSituation
            //
            btnToggleSituation.CheckOnClick = true;
            btnToggleSituation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleSituation.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.situation;
            btnToggleSituation.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleSituation.Name = "btnToggleSituation";
            btnToggleSituation.Size = new System.Drawing.Size(23, 22);
            btnToggleSituation.Text = "Situation Debug";
            btnToggleSituation.ToolTipText = "Situation Debug";
            btnToggleSituation.Click += btnToggleSituation_Click;
            //
            // btnToggleAIGridShowRatingDebug
            //
            btnToggleAIGridShowRatingDebug.CheckOnClick = true;
            btnToggleAIGridShowRatingDebug.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleAIGridShowRatingDebug.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.eye;
            btnToggleAIGridShowRatingDebug.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleAIGridShowRatingDebug.Name = "btnToggleAIGridShowRatingDebug";
            btnToggleAIGridShowRatingDebug.Size = new System.Drawing.Size(23, 22);
            btnToggleAIGridShowRatingDebug.Text = "AI Grid Rating Debug";
            btnToggleAIGridShowRatingDebug.ToolTipText = "AI Grid Rating Debug";
            btnToggleAIGridShowRatingDebug.Click += btnToggleGridShowRatingDebug_Click;
            //
            // btnToggleShowAllLoadedGrids
            //
            btnToggleShowAllLoadedGrids.CheckOnClick = true;
            btnToggleShowAllLoadedGrids.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleShowAllLoadedGrids.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.processor;
            btnToggleShowAllLoadedGrids.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleShowAllLoadedGrids.Name = "btnToggleShowAllLoadedGrids";
            btnToggleShowAllLoadedGrids.Size = new System.Drawing.Size(23, 22);
            btnToggleShowAllLoadedGrids.Text = "Show all loaded AI Grids";
            btnToggleShowAllLoadedGrids.ToolTipText = "Show all loaded AI Grids or only active one";
            btnToggleShowAllLoadedGrids.Click += btnToggleShowAllLoadedGrids_Click;
            //
            // btnToggleGodMode
            //
            btnToggleGodMode.CheckOnClick = true;
            btnToggleGodMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleGodMode.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.godmode;
            btnToggleGodMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleGodMode.Name = "btnToggleGodMode";
            btnToggleGodMode.Size = new System.Drawing.Size(23, 22);
            btnToggleGodMode.Text = "toolStripButton4";
            btnToggleGodMode.ToolTipText = "God";
            btnToggleGodMode.Click += btnToggleGodMode_Click;
            //
            // btnToggleInvisibility
            //
            btnToggleInvisibility.CheckOnClick = true;
            btnToggleInvisibility.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleInvisibility.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.invisible;
            btnToggleInvisibility.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleInvisibility.Name = "btnToggleInvisibility";
            btnToggleInvisibility.Size = new System.Drawing.Size(23, 22);
            btnToggleInvisibility.Text = "toolStripButton5";
            btnToggleInvisibility.ToolTipText = "Invisible";
            btnToggleInvisibility.Click += btnToggleInvisibility_Click;
            //
            // btnToggleInfAmmo
            //
            btnToggleInfAmmo.CheckOnClick = true;
            btnToggleInfAmmo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleInfAmmo.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.infammo;
            btnToggleInfAmmo.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleInfAmmo.Name = "btnToggleInfAmmo";
            btnToggleInfAmmo.Size = new System.Drawing.Size(23, 22);
            btnToggleInfAmmo.Text = "toolStripButton6";
            btnToggleInfAmmo.ToolTipText = "InfAmmo";
            btnToggleInfAmmo.Click += btnToggleInfAmmo_Click;
            //
            // btnToggleTrackController
            //
            btnToggleTrackController.CheckOnClick = true;
            btnToggleTrackController.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnToggleTrackController.Image = global::RENNOTIX.ToolsBase.View.AIDebugger.Properties.Resources.eye;
            btnToggleTrackController.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnToggleTrackController.Name = "btnToggleTrackController";
            btnToggleTrackController.Size = new System.Drawing.Size(23, 22);
            btnToggleTrackController.Text = "toolStripButton6";
            btnToggleTrackController.ToolTipText = "Show actor tracks";
            btnToggleTrackController.Click += btnToggleTrackController_Click;
            //
            // AIFlightRecorderWindow
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(toolStrip1);
            Controls.Add(splitContainer1);
            Name = "AIFlightRecorderWindow";
            Size = new System.Drawing.Size(863, 753);
            Text = "AI Debugger";
            splitContainer0.Panel1.ResumeLayout(false);
            splitContainer0.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer0)).EndInit();
            splitContainer0.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            tabView.ResumeLayout(false);
            tpLog.ResumeLayout(false);
            tpLog.PerformLayout();
            tpBehaviorTreeDebugger.ResumeLayout(false);
            tpBehaviorTreeDebugger.PerformLayout();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            tpDump.ResumeLayout(false);
            tpDump.PerformLayout();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
