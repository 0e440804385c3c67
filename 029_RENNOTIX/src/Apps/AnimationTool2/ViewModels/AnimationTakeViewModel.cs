/*
 * Presents one animation take for editing: it wraps an AnimationTake model, keeps a list of event
 * track view models matched to the model's tracks, and exposes commands to add, delete, cut, copy,
 * paste and preview events. Selection is never set directly: handlers subscribed on every track
 * and event react to IsSelected changes and update _selectedTracks and _selectedEvents, which the
 * CanExecute methods and SelectedEventsDescription then read. Edits are recorded on UndoContext,
 * grouped into one transaction when a command makes several. Time changes go out through
 * SendMessage, and OnEngineCurrentTimeChanged takes engine time back in and sends preview data for
 * every event the playhead crossed. Copy and paste carry events as JSON of ClipboardAnimationEvent
 * under a clipboard format named after that type.
 */
using ActiproSoftware.Windows.Controls.Docking;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Windows.Undo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// Selection lists, allowed event types and shortcuts are derived state: they are rebuilt by
    /// UpdateTracks and changed afterwards only by the OnTrackChanged, OnEventsChanged and
    /// OnEventChanged handlers.
    /// </summary>
    public class AnimationTakeViewModel : BaseViewModel
    {
        /// <summary>
        /// Filled by SatisfyImportsOnce in the constructor, so none of these services can be used
        /// before it runs.
        /// </summary>
        [Import]
        private AnimationModelService _modelService;
        [Import]
        private ApplicationService _applicationService;
        [Import]
        private InteractionService _interactionService;
        /// <summary>
        /// Shared empty lists that AllowedEventTypes and Shortcuts return whenever zero or several
        /// tracks are selected, so those properties never return null after construction.
        /// </summary>
        private static readonly List<AnimationEventType> _emptyEventTypeList = new List<AnimationEventType>();
        private static readonly List<AnimationEventTrackShortcut> _emptyShortcutList = new List<AnimationEventTrackShortcut>();
        private AnimationTake _model;
        private AnimationDocumentViewModel _owner;
        /// <summary>
        /// Timeline view settings with no effect on the model; TimeScale is kept in [0.1, 40] by
        /// its setter.
        /// </summary>
        private double _timeOffset;
        private double _timeScale;
        private bool _showFrames;
        private bool _snapToFrames;
        /// <summary>
        /// Current playhead time in the same unit as Model.Duration, so _currentTime / Duration
        /// gives the fraction used for event start positions.
        /// </summary>
        private double _currentTime;
        /// <summary>
        /// Follows CurrentTime on every set; DragItemCurrentTime can then move it independently
        /// while something is being dragged.
        /// </summary>
        private double _dragItemCurrentTime;
        private bool _viewControllingTime;
        /// <summary>
        /// Set while an exception dialog is queued so that repeated failures in
        /// CreatePreviewEventInfo during playback queue only one dialog.
        /// </summary>
        private bool _isShowingException;
        private IReadOnlyList<AnimationEventType> _allowedEventTypes;
        private IReadOnlyList<AnimationEventTrackShortcut> _shortcuts;
        /// <summary>
        /// Each writable collection below is private and handed out only through its read-only
        /// wrapper, so outside code cannot change selection or tracks except by toggling IsSelected
        /// or calling this class's methods.
        /// </summary>
        private ObservableCollection<AnimationEventTrackViewModel> _selectedTracks;
        private ReadOnlyObservableCollection<AnimationEventTrackViewModel> _selectedTracksReadOnly;
        private ObservableCollection<AnimationEventViewModel> _selectedEvents;
        private ReadOnlyObservableCollection<AnimationEventViewModel> _selectedEventsReadOnly;
        /// <summary>
        /// Track view models whose model track is no longer in the take, for example after the take
        /// type changed; kept so that a returning track reuses its view model and event
        /// subscriptions.
        /// </summary>
        private List<AnimationEventTrackViewModel> _invalidTracks;
        private ObservableCollection<AnimationEventTrackViewModel> _tracks;
        private ReadOnlyObservableCollection<AnimationEventTrackViewModel> _tracksReadOnly;

        #region Commands

        public ICommand PreviewEventCommand { get; private set; }
        public ICommand AddEventTrackCommand { get; private set; }
        public ICommand AddEventCommand { get; private set; }
        public ICommand RunShortcutCommand { get; private set; }
        public ICommand DeleteEventTrackCommand { get; private set; }
        public ICommand DeleteSelectedEventCommand { get; private set; }
        public ICommand DeleteSelectedEventsCommand { get; private set; }
        public ICommand CutCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand PasteCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }

        #endregion

        /// <summary>
        /// Order matters: imports first, then commands, then fields and collections, and
        /// UpdateTracks last because it reads _tracks, _invalidTracks and both selection lists.
        /// </summary>
        public AnimationTakeViewModel(AnimationTake model, AnimationDocumentViewModel owner)
            : base(owner, null)
        {
            // Injects the [Import] fields from the shared composition container before anything
            // else in the constructor can need them.
            AttributedModelServices.SatisfyImportsOnce(CompositionHost.Container, this);

            // Setup commands
            PreviewEventCommand = new DelegateCommand(ExecutePreviewEvent, CanExecutePreviewEvent);
            AddEventTrackCommand = new DelegateCommand(ExecuteAddEventTrack, CanExecuteAddEventTrack);
            AddEventCommand = new DelegateCommand(ExecuteAddEvent, CanExecuteAddEvent);
            RunShortcutCommand = new DelegateCommand(ExecuteRunShortcut, CanExecuteRunShortcut);
            DeleteEventTrackCommand = new DelegateCommand(ExecuteDeleteEventTrack, CanExecuteDeleteEventTrack);
            DeleteSelectedEventCommand = new DelegateCommand(ExecuteDeleteSelectedEvent, CanExecuteDeleteSelectedEvent);
            DeleteSelectedEventsCommand = new DelegateCommand(ExecuteDeleteSelectedEvents, CanExecuteDeleteSelectedEvents);
            CutCommand = new DelegateCommand(ExecuteCutCommand, CanExecuteCutCommand);
            CopyCommand = new DelegateCommand(ExecuteCopyCommand, CanExecuteCopyCommand);
            PasteCommand = new DelegateCommand(ExecutePasteCommand, CanExecutePasteCommand);
            DeleteCommand = new DelegateCommand(ExecuteDeleteCommand, CanExecuteDeleteCommand);

            // These are written to the fields directly, so the TimeScale clamp does not apply to
            // the 0.0 starting value.
            _model = model;
            _owner = owner;
            _timeOffset = -0.1;
            _timeScale = 0.0;
            _showFrames = true;
            _snapToFrames = false;

            _invalidTracks = new List<AnimationEventTrackViewModel>();
            _tracks = new ObservableCollection<AnimationEventTrackViewModel>();
            _tracksReadOnly = new ReadOnlyObservableCollection<AnimationEventTrackViewModel>(_tracks);

            _selectedEvents = new ObservableCollection<AnimationEventViewModel>();
            _selectedEventsReadOnly = new ReadOnlyObservableCollection<AnimationEventViewModel>(_selectedEvents);

            _selectedTracks = new ObservableCollection<AnimationEventTrackViewModel>();
            _selectedTracksReadOnly = new ReadOnlyObservableCollection<AnimationEventTrackViewModel>(_selectedTracks);

            // Creates one track view model per model track and hooks up selection handlers through
            // AddTrack.
            UpdateTracks();
        }

        #region Public Properties

        public AnimationDocumentViewModel Document
        {
            get { return _owner; }
        }

        public string Name
        {
            // Strips every "/" and the ".xmdtake" text, so "walk/run.xmdtake" becomes "walkrun".
            get { return Model.Name.Replace("/", "").Replace(".xmdtake", ""); }
        }

        public ResourceID ResourceID
        {
            get
            {
                return _model.ResourceID;
            }
        }

        /// <summary>
        /// Setting a new take type rebuilds the track list and clears the selection, because it
        /// goes through TakeTypeInternal.
        /// </summary>
        public AnimationTakeType TakeType
        {
            get { return _model.TakeType; }
            set 
            {
                var oldValue = _model.TakeType;
                // Compared by reference, so only a different AnimationTakeType instance counts as
                // a change.
                if (!ReferenceEquals(oldValue, value))
                {
                    TakeTypeInternal = value;
                    // The undo entry stores the old and new values under the TakeTypeInternal
                    // property name, so undo and redo go through the same track rebuild as the
                    // edit itself.
                    UndoContext.AddOperation(new UndoViewModelPropertyChanged("Changed take type to " + value.DisplayName, this, "TakeTypeInternal", oldValue, value));
                }
            }
        }

        /// <summary>
        /// Changes here go straight to the model without an undo entry; the value steers footstep
        /// labels in AddFootsteps.
        /// </summary>
        [Description("The type of the auto generated footsteps")]
        [Category("Misc")]
        [DisplayName("Footsteps type")]
        public AnimationFootstepsType FootstepsType
        {
            get { return _model.FootstepsType; }
            set
            {
                var oldVal = _model.FootstepsType;
                if (oldVal != value)
                {
                    _model.FootstepsType = value;
                    RaisePropertyChanged("FootstepsType");
                }
            }
        }

        [Description("The type of the auto generated footsteps movement")]
        [Category("Misc")]
        [DisplayName("Footsteps movement type")]
        public AnimationFootstepsMovementType FootstepsMovementType
        {
            get { return _model.FootstepsMovementType; }
            set
            {
                var oldVal = _model.FootstepsMovementType;
                if (oldVal != value)
                {
                    _model.FootstepsMovementType = value;
                    // Only the primary document forwards the new value by message; other documents
                    // just update their model.
                    if (_owner.IsPrimary)
                        SendMessage("CurrentFootstepsMovementType", _model.FootstepsMovementType);
                    RaisePropertyChanged("FootstepsMovementType");
                }
            }
        }

        [Category("Misc")]
        [DisplayName("Footsteps looping")]
        [Description("Auto generated footsteps are looping")]
        public bool FootstepsLooping
        {
            get { return _model.FootstepsLooping; }
            set
            {
                var oldVal = _model.FootstepsLooping;
                if (oldVal != value)
                {
                    _model.FootstepsLooping = value;
                    if (_owner.IsPrimary)
                        SendMessage("CurrentFootstepsLooping", _model.FootstepsLooping);
                    RaisePropertyChanged("FootstepsLooping");
                }
            }
        }

        public bool IsViewControllingTime
        {
            get { return _viewControllingTime; }
            // A message goes out only when SetPropertyInternal reports an actual change; both
            // branches send the new flag value.
            set
            {
                if (SetPropertyInternal(ref _viewControllingTime, value))
                {
                    if (_viewControllingTime)
                    {
                        SendMessage("IsViewControllingTime", true);
                    }
                    else
                    {
                        SendMessage("IsViewControllingTime", false);
                    }
                }
            }
        }

        public double CurrentTime
        {
            get { return _currentTime; }
            // The drag time is set before the change check, so it follows even a repeated value
            // but without a message; the CurrentTime message is sent only when the value differs.
            set 
            {
                _dragItemCurrentTime = value;
                if (SetPropertyInternal(ref _currentTime, value))
                {
                    SendMessage("CurrentTime", _currentTime);
                }
            }
        }

        public double TimeScale
        {
            get { return _timeScale; }
            // Out-of-range values are pinned, not rejected: 50 becomes 40 and 0.01 becomes 0.1.
            set { SetPropertyInternal(ref _timeScale, G2Math.Clamp(value, 0.1, 40.0)); }
        }

        public double TimeOffset
        {
            get { return _timeOffset; }
            // Raises the change notification on every set, even when the value is the same.
            set 
            {
                _timeOffset = value;
                RaisePropertyChanged("TimeOffset");
            }
        }

        public double Duration
        {
            get { return Model.Duration; }
        }

        public bool ShowFrames
        {
            get { return _showFrames; }
            set
            {
                _showFrames = value;
                RaisePropertyChanged("ShowFrames");
            }
        }

        public bool SnapToFrames
        {
            get { return _snapToFrames; }
            set
            {
                _snapToFrames = value;
                RaisePropertyChanged("SnapToFrames");
            }
        }

        public double FramesPerSecond
        {
            get { return Model.FramesPerSecond; }
        }

        public double DragItemCurrentTime
        {
            get { return _dragItemCurrentTime; }
            set 
            {
                // Sends its own message only on change; CurrentTime's setter writes this field
                // directly and sends none for it.
                if (SetPropertyInternal(ref _dragItemCurrentTime, value))
                {
                    SendMessage("DragItemCurrentTime", value);
                }
            }
        }

        public ReadOnlyObservableCollection<AnimationEventTrackViewModel> SelectedTracks
        {
            get { return _selectedTracksReadOnly; }
        }

        public AnimationEventTrackViewModel SelectedTrack
        {
            // Returns a track only when exactly one is selected; with zero or several selected it
            // is null.
            get
            {
                if (_selectedTracks.Count == 1)
                    return _selectedTracks[0];
                else
                    return null;
            }
        }

        public string SelectedEventsDescription
        {
            get
            {
                // The text depends on how many events are selected; with several selected it lists
                // at most three names.
                switch (_selectedEvents.Count)
                {
                    case 0: return "(No events selected)";
                    case 1: return GetEventDisplayName(_applicationService, _selectedEvents[0]);
                    default:
                        StringBuilder sb = new StringBuilder();
                        sb.Append("Multiple: (");
                        // With five events selected, count is 3 and the result is "Multiple: (A,
                        // B, C, ...)"; with two it is "Multiple: (A, B)" with no ellipsis.
                        int count = _selectedEvents.Count < 3 ? _selectedEvents.Count : 3;
                        for (int i = 0; i < count; i++)
                        {
                            sb.Append(GetEventDisplayName(_applicationService, _selectedEvents[i]));
                            if (i < count - 1)
                                sb.Append(", ");
                        }
                        if (count < _selectedEvents.Count)
                            sb.Append(", ...");
                        sb.Append(")");
                        return sb.ToString();
                }
            }
        }


        public IReadOnlyList<AnimationEventType> AllowedEventTypes
        {
            get { return _allowedEventTypes; }
        }

        public IReadOnlyList<AnimationEventTrackShortcut> Shortcuts
        {
            get { return _shortcuts; }
        }

        /// <summary>
        /// Computed on each read: the take type's track definitions that no existing track is
        /// using, which is what AddEventTrackCommand offers and what its CanExecute counts.
        /// </summary>
        public IReadOnlyList<AnimationEventTrackDefinition> AdditionalEventTracks
        {
            get
            {
                List<AnimationEventTrackDefinition> list = new List<AnimationEventTrackDefinition>();
                foreach (AnimationEventTrackDefinition def in _model.TakeType.EventTrackDefinitions)
                {
                    // Compares definitions by equality with each track's Model.Definition, so a
                    // definition already used by one track is left out.
                    if (_tracks.FirstOrDefault(t => t.Model.Definition == def) == null)
                        list.Add(def);
                }
                return list;
            }
        }

        public ReadOnlyObservableCollection<AnimationEventViewModel> SelectedEvents
        {
            get { return _selectedEventsReadOnly; }
        }

        public ReadOnlyObservableCollection<AnimationEventTrackViewModel> EventTracks
        {
            get { return _tracksReadOnly; }
        }

        public AnimationTake Model
        {
            get { return _model; }
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The copy is needed because setting IsSelected to false fires OnEventChanged, which
        /// removes the event from _selectedEvents while this loop would still be reading it.
        /// </summary>
        public void ClearSelection()
        {
            var selectedEvents = _selectedEvents.ToList();
            selectedEvents.ForEach(e => e.IsSelected = false);
        }

        /// <summary>
        /// Selection goes through the flag: OnEventChanged adds the event to _selectedEvents and
        /// also selects its track.
        /// </summary>
        public void EnsureEventSelected(AnimationEventViewModel evm)
        {
            evm.IsSelected = true;
        }

        /// <summary>
        /// Rebuilds the auto footstep track: it creates the "Sound_Footsteps_Auto" track if needed,
        /// deletes every event already on it, then adds one event per entry in footsteps. Every
        /// edit is part of one undo transaction that starts at the first change, so a call that
        /// changes nothing records nothing.
        /// </summary>
        public void AddFootsteps(List<FootstepEvent> footsteps)
        {
            UndoTransaction undoTransaction = null;

            var footstepTrack = EventTracks.FirstOrDefault(t => t.Model.Definition.TrackType.Name == "Sound_Footsteps_Auto");
            if (footstepTrack == null)
            {
                // Each CheckBeginTransaction call below passes the same ref variable, so the track
                // creation, the deletions and the additions are undone together.
                UndoContext.CheckBeginTransaction(ref undoTransaction, "Added new calculated footsteps");
                var footstepDefinition = Model.TakeType.EventTrackDefinitions.FirstOrDefault(t => t.TrackType.Name == "Sound_Footsteps_Auto");
                var footstepAnimationTrack = _model.AddEventTrack(footstepDefinition.TrackType);
                footstepTrack = new AnimationEventTrackViewModel(this, footstepAnimationTrack);
                AddTrack(footstepTrack);
                UndoContext.AddOperation(new UndoAddEventTrackOperation(footstepTrack));
            }

            if(footstepTrack != null)
            {
                // clear old events and delete their undo hist
                if (footstepTrack.Events.Count > 0)
                {
                    UndoContext.CheckBeginTransaction(ref undoTransaction, "Added new calculated footsteps");
                    // Iterates a copy because DeleteEvent changes footstepTrack.Events; the undo
                    // record is added before each delete while the event still holds its track
                    // data.
                    foreach (var animationEvent in footstepTrack.Events.ToList())
                    {
                        UndoContext.AddOperation(new UndoDeleteEventOperation(footstepTrack, animationEvent));
                        footstepTrack.DeleteEvent(animationEvent);
                    }
                }

                if (footsteps.Count > 0)
                {
                    UndoContext.CheckBeginTransaction(ref undoTransaction, "Added new calculated footsteps");
                    AnimationEventType footstepType = footstepTrack.Model.TrackType.AllowedEventTypes.First(e => e.Name == "Sound_Footstep");
                    bool start = true;
                    foreach (var footstep in footsteps)
                    {
                        // Turns a frame number into a fraction of the take: with Duration 2 and 30
                        // frames per second the take has 60 frames, so frame 15 becomes 0.25.
                        double time = footstep.Frame / (Duration * FramesPerSecond);

                        AnimationEvent e = new AnimationEvent(footstepType, time, 0.0);
                        var ap = e.Properties.Find(p => p.Name == "m_nEvent");
                        // Footsteps whose event lacks an m_nEvent property are skipped entirely,
                        // and they do not clear the start flag.
                        if (ap != null)
                        {
                            // Find Event Type
                            string eventTypeStr;
                            // Only the first footstep added can get a start, stop or slide label,
                            // chosen by FootstepsType; every other one is left for foot 0 and
                            // right for any other foot value.
                            if (start && _model.FootstepsType == AnimationFootstepsType.Starting)
                                eventTypeStr = "EFSE_START";
                            else if (start && _model.FootstepsType == AnimationFootstepsType.Stopping)
                                eventTypeStr = "EFSE_STOP";
                            else if (start && _model.FootstepsType == AnimationFootstepsType.Sliding)
                                eventTypeStr = "EFSE_SLIDE";
                            else if ((int)footstep.Foot == 0)
                                eventTypeStr = "EFSE_LEFT";
                            else
                                eventTypeStr = "EFSE_RIGHT";

                            ap.Value = eventTypeStr;
                            start = false;

                            // Add Event
                            var newEvent = footstepTrack.AddEvent(e);
                            UndoContext.AddOperation(new UndoAddEventOperation(footstepTrack, newEvent));
                            // New footsteps are added to the current selection; the earlier
                            // selection is not cleared.
                            newEvent.IsSelected = true;
                        }
                    }
                }

                UndoContext.CheckEndTransaction(undoTransaction);
            }    
        }

        #endregion

        #region Message Handling

        /// <summary>
        /// Called with each engine time update. It collects preview data for every event whose
        /// start lies between the previous and the new time, sends it as one PreviewEvents message,
        /// and then stores the new time.
        /// </summary>
        internal void OnEngineCurrentTimeChanged(double currentTime)
        {
            Action<double, double, List<PreviewEventInfo>> createNewPreviewEvents = (startFraction, endFraction, events) =>
                {
                    foreach(AnimationEventTrack track in _model.EventTracks)
                    {
                        foreach(AnimationEvent evt in track.Events)
                        {
                            // The range is half open: an event starting exactly at the old time is
                            // included and one starting exactly at the new time is left for the
                            // next update.
                            if (evt.StartFraction >= startFraction && evt.StartFraction < endFraction)
                            {
                                var pevt = CreatePreviewEventInfo(_modelService, _model.Duration, track, evt);
                                if (pevt != null)
                                    events.Add(pevt);
                            }
                        }
                    }
                };

            List<PreviewEventInfo> newPreviewEvents = new List<PreviewEventInfo>();

            // Moving forward covers the range from the old fraction up to the new fraction.
            if (currentTime > _currentTime)
            {
                createNewPreviewEvents(_currentTime / _model.Duration, currentTime / _model.Duration, newPreviewEvents);
            }
            else if(currentTime < _currentTime && (_currentTime / _model.Duration) > 0.8 && (currentTime / _model.Duration) < 0.2)
            {
                createNewPreviewEvents(_currentTime / _model.Duration, 1.0, newPreviewEvents);
                createNewPreviewEvents(0.0, currentTime / _model.Duration, newPreviewEvents);
            }

            if (newPreviewEvents.Count > 0)
                SendMessage("PreviewEvents", newPreviewEvents);

            // Writes the field directly instead of using the CurrentTime setter, so no CurrentTime
            // message is echoed back and DragItemCurrentTime is left unchanged.
            _currentTime = currentTime;
            RaisePropertyChanged("CurrentTime");
        }

        /// <summary>
        /// Builds the engine-side description of one event, or returns null if building its extra
        /// data throws; both callers skip a null result.
        /// </summary>
        private PreviewEventInfo CreatePreviewEventInfo(AnimationModelService modelService, double duration, 
            AnimationEventTrack track, AnimationEvent evt)
        {
            var pevt = new PreviewEventInfo();
            pevt.EventId = evt.EventType.EventId;
            // Event durations are stored as fractions of the take, so 0.25 on a 2-second take
            // gives 0.5; events without a duration send 0.
            pevt.Duration = evt.EventType.HasDuration ? evt.Duration * duration : 0.0;
            // Falls back to the track type name when the event type gives no consumer id.
            pevt.ConsumerId = (evt.EventType.ConsumerId != null ? evt.EventType.ConsumerId : track.TrackType.Name);

            // Legacy events take their id from the m_nEventID property and fall back to 0 when it
            // is missing or has no value.
            if (evt.EventType.Name.StartsWith("_Legacy"))
            {
                var prop = evt.Properties.FirstOrDefault(p => p.Name == "m_nEventID");
                if (prop != null && prop.Value != null)
                    pevt.EventId = (int)prop.Value;
                else
                    pevt.EventId = 0;
            }
            else
            {
                if (evt.EventType.EngineDataType != null)
                {
                    try
                    {
                        // Only non-legacy event types that declare an engine data type get extra
                        // data; the type name is written back through the out parameter.
                        pevt.ExtraDataProperties = modelService.ConstructEngineEventDataInstance(evt, out pevt.ExtraDataTypeName);
                    }
                    catch(Exception ex)
                    {
                        // Stop playing
                        SendMessage("PauseAnimation", null);
                        if (!_isShowingException)
                        {
                            _isShowingException = true;
                            // The dialog is queued on the UI dispatcher instead of shown inline;
                            // the flag is cleared only after ShowExceptionDialog returns.
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                _interactionService.ShowExceptionDialog(ex, null);
                                _isShowingException = false;
                            }));
                        }

                        return null;
                    }
                }
            }

            return pevt;
        }

        #endregion
        
        #region Private Methods

        private static string GetEventDisplayName(ApplicationService applicationService, AnimationEventViewModel animationEvent)
        {
            // A user setting chooses between the event model's display name and the view model's;
            // both forms are prefixed with the track name and " : ".
            if (applicationService.UserSettings.PropertyEventNames)
                return animationEvent.Track.DisplayName + " : " + animationEvent.Model.DisplayName;
            else
                return animationEvent.Track.DisplayName + " : " + animationEvent.DisplayName;
        }

        #endregion

        #region Commands

        #region Internal Properties

        /// <summary>
        /// Write-only setter with no undo entry; it is the target that TakeType's undo record
        /// names, so undo and redo also rebuild the tracks and clear the selection.
        /// </summary>
        public AnimationTakeType TakeTypeInternal
        {
            set
            {
                _model.TakeType = value;
                // UpdateTracks must run before the notification so that bindings reading TakeType
                // see the matching track list.
                UpdateTracks();
                RaisePropertyChanged("TakeType");
            }
        }

        #endregion

        #region PreviewEventCommand

        private bool CanExecutePreviewEvent(object parameter)
        {
            return _selectedEvents.Count == 1;
        }

        /// <summary>
        /// Depends on CanExecutePreviewEvent having confirmed exactly one selected event; preview
        /// data is sent only if it could be built.
        /// </summary>
        private void ExecutePreviewEvent(object parameter)
        {
            var events = new List<PreviewEventInfo>();

            var event1 = _selectedEvents[0];
            var previewEvent = CreatePreviewEventInfo(_modelService, _model.Duration, event1.Track.Model, event1.Model);
            if (previewEvent != null)
            {
                events.Add(previewEvent);
                SendMessage("PreviewEvents", events);
            }
        }

        #endregion

        #region AddEventTrackCommand

        private bool CanExecuteAddEventTrack(object parameter)
        {
            return AdditionalEventTracks.Count > 0;
        }

        /// <summary>
        /// The parameter must be a track definition, normally one from AdditionalEventTracks;
        /// anything else is ignored.
        /// </summary>
        private void ExecuteAddEventTrack(object parameter)
        {
            AnimationEventTrackDefinition definition = parameter as AnimationEventTrackDefinition;
            if (definition != null)
            {
                var et = _model.AddEventTrack(definition.TrackType);

                var tvm = new AnimationEventTrackViewModel(this, et);
                // AddTrack is called without addToModel because _model.AddEventTrack has already
                // put the track in the take.
                AddTrack(tvm);
                UndoContext.AddOperation(new UndoAddEventTrackOperation(tvm));
            }
        }

        #endregion

        #region AddEventCommand

        /// <summary>
        /// Sync tracks hold at most 16 events, so adding is disabled once a selected sync track has
        /// 16; other track types have no limit here.
        /// </summary>
        private bool CanExecuteAddEvent(object parameter)
        {
            return _selectedTracks.Count == 1 &&
                (!_selectedTracks[0].Model.TrackType.IsSyncTrack || _selectedTracks[0].Model.Events.Count < 16);
        }

        private void ExecuteAddEvent(object parameter)
        {
            AnimationEventType type = parameter as AnimationEventType;
            if (type != null)
            {
                AddEventSelected(type);
            }
        }

        #endregion

        #region RunShortcutCommand

        private bool CanExecuteRunShortcut(object parameter)
        {
            return _selectedTracks.Count == 1 &&
                _selectedTracks[0].Model.TrackType.Shortcuts.Count > 0;
        }

        /// <summary>
        /// Adds an event of the shortcut's type at the playhead and then sets one named property to
        /// the shortcut's value. Only the event addition is recorded for undo, not the property
        /// value.
        /// </summary>
        private void ExecuteRunShortcut(object parameter)
        {
            AnimationEventTrackShortcut shortcut = parameter as AnimationEventTrackShortcut;
            if (shortcut != null)
            {
                var type = shortcut.EventType;
                AnimationEventViewModel newEvent = AddEventSelected(type);
                var prop = newEvent.Model.Properties.Find(ap => ap.Name == shortcut.PropertyDefinition.Name);
                prop.Value = shortcut.PropertyValue;
            }
        }

        #endregion

        #region DeleteEventTrackCommand

        /// <summary>
        /// Disabled if nothing is selected or if any selected track's definition is marked
        /// required, so required tracks can never be deleted through this command.
        /// </summary>
        private bool CanExecuteDeleteEventTrack(object parameter)
        {
            if (_selectedTracks.Count == 0)
                return false;

            foreach(AnimationEventTrackViewModel tvm in _selectedTracks)
            {
                if (_model.TakeType.EventTrackDefinitions.First(d => d.TrackType == tvm.Model.TrackType).IsRequired)
                    return false;
            }
            return true;
        }

        private void ExecuteDeleteEventTrack(object parameter)
        {
            UndoTransaction undoTransaction = new UndoViewModelChangeTransaction(this, "Delete event track");
            UndoContext.BeginTransaction(undoTransaction);
            try
            {
                // A copy is needed because DeleteTrack deselects each track, and OnTrackChanged
                // then removes it from _selectedTracks.
                List<AnimationEventTrackViewModel> tvmSelected = new List<AnimationEventTrackViewModel>(_selectedTracks);
                foreach (var tvm in tvmSelected)
                {
                    DeleteTrack(tvm);
                    UndoContext.AddOperation(new UndoDeleteEventTrackOperation(tvm));
                }
            }
            finally
            {
                UndoContext.EndTransaction(undoTransaction);
            }
        }

        #endregion

        #region DeleteSelectedEventCommand

        /// <summary>
        /// Requires exactly one selected event, and its track must allow deleting it.
        /// </summary>
        private bool CanExecuteDeleteSelectedEvent(object parameter)
        {
            return _selectedEvents.Count == 1 &&
                _selectedEvents[0].Track.CanDeleteEvent(_selectedEvents[0]);
        }

        private void ExecuteDeleteSelectedEvent(object parameter)
        {
            // The event is saved first because deleting it removes it from _selectedEvents, so
            // index 0 would no longer refer to it.
            var oldEvent = _selectedEvents[0];
            _selectedEvents[0].Track.DeleteEvent(_selectedEvents[0]);
            UndoContext.AddOperation(new UndoDeleteEventOperation(oldEvent.Track, oldEvent));
        }

        #endregion

        #region DeleteSelectedEventsCommand

        /// <summary>
        /// Meant for multi-selection only: with one event selected, DeleteSelectedEventCommand
        /// applies instead. At least one selected event must be deletable.
        /// </summary>
        private bool CanExecuteDeleteSelectedEvents(object parameter)
        {
            if (_selectedEvents.Count > 1)
                return _selectedEvents.Count(e => e.Track.CanDeleteEvent(e)) > 0;
            else
                return false;
        }

        private void ExecuteDeleteSelectedEvents(object parameter)
        {
            UndoTransaction transaction = new UndoTransaction("Delete selected events");
            UndoContext.BeginTransaction(transaction);
           
            // Takes a filtered copy, so events their track refuses to delete stay selected, and
            // the deletions below cannot disturb the loop.
            List<AnimationEventViewModel> eventsToRemove = new List<AnimationEventViewModel>(from e in _selectedEvents where e.Track.CanDeleteEvent(e) select e);

            foreach (var e in eventsToRemove)
            {
                e.Track.DeleteEvent(e);
                UndoContext.AddOperation(new UndoDeleteEventOperation(e.Track, e));
            }

            UndoContext.EndTransaction(transaction);
        }

        #endregion

        #region CutCommand

        /// <summary>
        /// Cut, copy, paste and delete are enabled only in the primary document.
        /// </summary>
        private bool CanExecuteCutCommand(object parameter)
        {
            return _owner.IsPrimary && _selectedEvents.Count > 0;
        }

        private void ExecuteCutCommand(object parameter)
        {
            CopyCutAnimationEvents(true);
        }

        #endregion

        #region CopyCommand

        private bool CanExecuteCopyCommand(object parameter)
        {
            return _owner.IsPrimary && _selectedEvents.Count > 0;
        }

        private void ExecuteCopyCommand(object parameter)
        {
            CopyCutAnimationEvents(false);
        }

        #endregion

        #region PasteCommand

        private bool CanExecutePasteCommand(object parameter)
        {
            // Paste is enabled only when the clipboard holds data under this class's own format
            // name.
            if (_owner.IsPrimary)
                return System.Windows.Clipboard.ContainsData(GetClipboardEventFormatName());

            return false;
        }

        private void ExecutePasteCommand(object parameter)
        {
            // Clears the selection first, so after the paste only the pasted events are selected.
            ClearSelection();
            if (System.Windows.Clipboard.ContainsData(GetClipboardEventFormatName()))
            {
                object o = System.Windows.Clipboard.GetData(GetClipboardEventFormatName());
                string clipText = o as string;
                if (clipText != null)
                {
                    List<ClipboardAnimationEvent> copiedEvents = JsonConvert.DeserializeObject<List<ClipboardAnimationEvent>>(clipText);
                    if (copiedEvents != null && copiedEvents.Count > 0)
                    {
                        UndoTransaction undoTransaction = null;

                        // The earliest start among the copied events becomes the anchor that is
                        // moved to the playhead.
                        double earliestStart = double.MaxValue;
                        foreach (var c in copiedEvents)
                        {
                            double start = c.AnimationEvent.StartFraction;
                            if (start < earliestStart)
                                earliestStart = start;
                        }

                        double currentTimeFraction = CurrentTime / Duration;
                        foreach (var item in copiedEvents)
                        {
                            // An event is added to every track whose type matches on both
                            // RuntimeName and Name and that still has room; copied events with no
                            // matching track are dropped without notice.
                            foreach (var tvm in _tracks)
                            {
                                if (!tvm.Model.TrackType.IsSyncTrack || tvm.Model.Events.Count < 16)
                                {
                                    if (tvm.Model.TrackType.RuntimeName == item.TrackType.RuntimeName &&
                                    tvm.Model.TrackType.Name == item.TrackType.Name)
                                    {
                                        UndoContext.CheckBeginTransaction(ref undoTransaction, "Paste events");
                                        AnimationEvent copiedEvent = item.AnimationEvent;
                                        // Keeps the relative spacing and moves the group to the
                                        // playhead: copied starts 0.3 and 0.5 pasted at playhead
                                        // 0.6 land at 0.6 and 0.8, and at playhead 0.9 they land
                                        // at 0.9 and 1.0, since 1.1 is clamped.
                                        copiedEvent.StartFraction = G2Math.Clamp((copiedEvent.StartFraction + currentTimeFraction) - earliestStart, 0, 1);
                                        var evm = tvm.AddEvent(copiedEvent);
                                        evm.IsSelected = true;
                                        UndoContext.AddOperation(new UndoAddEventOperation(tvm, evm));
                                    }
                                }
                            }
                        }

                        UndoContext.CheckEndTransaction(undoTransaction);
                    }
                }
            }
        }

        #endregion

        #region DeleteCommand

        private bool CanExecuteDeleteCommand(object parameter)
        {
            return _owner.IsPrimary && _selectedEvents.Count > 0;
        }

        /// <summary>
        /// Deletes every selected event in one undo transaction; the snapshot is needed because
        /// each delete removes the event from _selectedEvents through OnEventsChanged.
        /// </summary>
        private void ExecuteDeleteCommand(object parameter)
        {
            UndoTransaction undoTransaction = new UndoTransaction("Delete all selected events");
            UndoContext.BeginTransaction(undoTransaction);
            foreach (var e in _selectedEvents.ToList())
            {
                e.Track.DeleteEvent(e);
                UndoContext.AddOperation(new UndoDeleteEventOperation(e.Track, e));
            }
            UndoContext.EndTransaction(undoTransaction);
        }

        #endregion

        /// <summary>
        /// Clipboard payload for one event; with OptIn only the two [JsonProperty] fields are
        /// serialized, under the keys "TrackType" and "AnimationEvent", which paste uses to find
        /// target tracks.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class ClipboardAnimationEvent
        {
            [JsonProperty(PropertyName = "TrackType")]
            private AnimationEventTrackType _trackType;
            [JsonProperty(PropertyName = "AnimationEvent")]
            private AnimationEvent _animationEvent;

            public ClipboardAnimationEvent(AnimationEventTrackType trackType, AnimationEvent animationEvent)
            {
                _trackType = trackType;
                _animationEvent = animationEvent;
            }

            public AnimationEventTrackType TrackType
            {
                get { return _trackType; }
            }

            public AnimationEvent AnimationEvent
            {
                get { return _animationEvent; }
            }
        }

        /// <summary>
        /// Walks every track in list order and takes each selected event, rather than reading
        /// _selectedEvents, so the clipboard order follows the track order. When cutting, each
        /// copied event is also deleted, but only if its track allows it.
        /// </summary>
        private void CopyCutAnimationEvents(bool cut)
        {
            var events = new List<ClipboardAnimationEvent>();
            UndoTransaction undoTransaction = null;
            foreach (var tvm in _tracks)
            {
                // Iterates a copy because deleting during a cut changes tvm.Events.
                foreach (var evm in tvm.Events.ToArray())
                {
                    if (evm.IsSelected)
                    {
                        events.Add(new ClipboardAnimationEvent(tvm.Model.TrackType, evm.Model));
                        if (cut && tvm.CanDeleteEvent(evm))
                        {
                            UndoContext.CheckBeginTransaction(ref undoTransaction, "Cut selected events");
                            tvm.DeleteEvent(evm);
                            UndoContext.AddOperation(new UndoDeleteEventOperation(tvm, evm));
                        }
                    }
                }
            }
            // The cut's deletions are closed as one undo step before the clipboard is written; if
            // nothing was deleted, no transaction exists.
            UndoContext.CheckEndTransaction(undoTransaction);

            if (events.Count > 0)
            {
                string outputString = JsonConvert.SerializeObject(events);
                // The clipboard is left unchanged when no events were selected.
                Clipboard.SetData(GetClipboardEventFormatName(), outputString);
            }
        }

        /// <summary>
        /// Registers or looks up a clipboard format named after ClipboardAnimationEvent's full type
        /// name, so copy and paste always use the same format.
        /// </summary>
        private static string GetClipboardEventFormatName()
        {
            DataFormat df = DataFormats.GetDataFormat(typeof(ClipboardAnimationEvent).FullName);
            return df.Name;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matches _tracks to the model's track list. Model tracks without a view model get a
        /// reused invalid one or a new one, view models whose model track is gone are removed, and
        /// the selection is then reset.
        /// </summary>
        private void UpdateTracks()
        {
            AnimationEventTrackViewModel tvm;
            foreach (var track in _model.EventTracks)
            {
                tvm = _tracks.FirstOrDefault(t => t.Model == track);
                if (tvm == null)
                {
                    // Model exists but there is no view model, either a new
                    // track was added or we have an invalid track.
                    tvm = _invalidTracks.FirstOrDefault(t => t.Model == track);
                    if (tvm == null)
                    {
                        // Newly found tracks are appended at the end through AddTrack, which also
                        // subscribes the selection handlers.
                        AddTrack(new AnimationEventTrackViewModel(this, track), false);
                    }
                    else
                    {
                        _invalidTracks.Remove(tvm);

                        // Need to insert track at correct area by track sort key.
                        int index;
                        // Inserts before the first existing track with a lower SortKey, or the
                        // same SortKey and a name that sorts earlier. With keys [5, 3 "A", 1], a
                        // restored 3 "B" stops at index 1, giving [5, 3 "B", 3 "A", 1].
                        for (index = 0; index < _tracks.Count; index++)
                        {
                            if (_tracks[index].Model.TrackType.SortKey < tvm.Model.TrackType.SortKey ||
                                (_tracks[index].Model.TrackType.SortKey == tvm.Model.TrackType.SortKey &&
                                 _tracks[index].Model.TrackType.Name.CompareTo(tvm.Model.TrackType.Name) < 0))
                            {
                                break;
                            }
                        }
                        // Inserted directly instead of through AddTrack because invalid tracks
                        // were removed without unsubscribing their handlers, which are therefore
                        // still attached.
                        _tracks.Insert(index, tvm);
                    }
                }
            }

            // Replaces the whole invalid list, so only the tracks removed in this pass are kept
            // for reuse.
            _invalidTracks = _tracks.Where(vm => _model.EventTracks.FirstOrDefault(t => t == vm.Model) == null).ToList();
            _invalidTracks.ForEach(vm => _tracks.Remove(vm));

            // Resets the selection lists and the allowed types and shortcuts to the shared empty
            // lists; the IsSelected flags on tracks and events are not changed here.
            _selectedEvents.Clear();
            _selectedTracks.Clear();
            _allowedEventTypes = _emptyEventTypeList;
            _shortcuts = _emptyShortcutList;

            RaisePropertyChanged("EventTracks");
            RaisePropertyChanged("SelectedTracks");
            RaisePropertyChanged("SelectedEvents");
        }

        /// <summary>
        /// Subscribes the selection handlers to the track and to each of its events, and adds its
        /// already selected events to _selectedEvents. addToModel defaults to false because callers
        /// here add the model track themselves.
        /// </summary>
        internal void AddTrack(AnimationEventTrackViewModel tvm, bool addToModel = false)
        {
            tvm.PropertyChanged += OnTrackChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)tvm.Events).CollectionChanged += OnEventsChanged;

            foreach (var animationEvent in tvm.Events)
            {
                if (animationEvent.IsSelected)
                {
                    _selectedEvents.Add(animationEvent);
                }
                animationEvent.PropertyChanged += OnEventChanged;
            }

            if (addToModel)
                _model.AddEventTrack(tvm.Model);

            _tracks.Add(tvm);
            // Adding a track can use up a definition, so AdditionalEventTracks is announced as
            // changed.
            RaisePropertyChanged("AdditionalEventTracks");
            RaisePropertyChanged("SelectedEventsDescription");
        }

        internal void DeleteTrack(AnimationEventTrackViewModel tvm)
        {
            // The track is deselected while OnTrackChanged is still subscribed, so it leaves
            // _selectedTracks before the handler is removed.
            tvm.IsSelected = false;
            tvm.PropertyChanged -= OnTrackChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)tvm.Events).CollectionChanged -= OnEventsChanged;

            // Selected events on the track leave _selectedEvents directly, because once
            // unsubscribed their later flag changes would not be seen.
            foreach (var animationEvent in tvm.Events)
            {
                if (animationEvent.IsSelected)
                    _selectedEvents.Remove(animationEvent);
                animationEvent.PropertyChanged -= OnEventChanged;
            }
            _model.DeleteEventTrack(tvm.Model);
            _tracks.Remove(tvm);
            RaisePropertyChanged("AdditionalEventTracks");
            RaisePropertyChanged("SelectedEventsDescription");
        }

        /// <summary>
        /// Adds an event of the given type to the only selected track at the playhead, records it
        /// for undo, and makes it the sole selection. Callers rely on CanExecute having confirmed
        /// exactly one selected track.
        /// </summary>
        private AnimationEventViewModel AddEventSelected(AnimationEventType type)
        {
            AnimationEventViewModel animationEvent;

            double eventTime = _currentTime / Duration;
            if (type.HasDuration)
            {
                // The default length is 0.1 of the take, shortened so the event ends by 1.0: at
                // 0.5 it is 0.1 and at 0.95 it is 0.05.
                animationEvent = _selectedTracks[0].AddEvent(type, eventTime, Math.Min(0.1, 1.0 - eventTime));
                UndoContext.AddOperation(new UndoAddEventOperation(_selectedTracks[0], animationEvent));
            }
            else
            {
                animationEvent = _selectedTracks[0].AddEvent(type, eventTime, 0.0);
                UndoContext.AddOperation(new UndoAddEventOperation(_selectedTracks[0], animationEvent));
            }
            ClearSelection();           // Clear the selection and make sure it is set to the newly created event
            EnsureEventSelected(animationEvent);

            return animationEvent;
        }

        #endregion

        #region Event Handlers

        private void OnTrackChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsSelected changes matter; they keep _selectedTracks and the per-track menus in
            // step.
            AnimationEventTrackViewModel tvm = (AnimationEventTrackViewModel)sender;

            if (e.PropertyName == "IsSelected")
            {
                // Add to selection?
                if (tvm.IsSelected)
                    _selectedTracks.Add(tvm);
                else 
                    _selectedTracks.Remove(tvm);

                // Update shortcuts and allowed event types
                if (_selectedTracks.Count == 1)
                {
                    _allowedEventTypes = _selectedTracks[0].AllowedEventTypes;
                    _shortcuts = _selectedTracks[0].Shortcuts;
                }
                else
                {
                    _allowedEventTypes = _emptyEventTypeList;
                    _shortcuts = _emptyShortcutList;
                }

                RaisePropertyChanged("AllowedEventTypes");
                RaisePropertyChanged("Shortcuts");
                RaisePropertyChanged("SelectedTrack");
            }
        }

        /// <summary>
        /// Keeps per-event subscriptions in step as tracks add and remove events. New events are
        /// subscribed but not added to the selection here; that happens when their IsSelected flag
        /// is set.
        /// </summary>
        private void OnEventsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (AnimationEventViewModel animationEvent in e.NewItems)
                {
                    animationEvent.PropertyChanged += OnEventChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (AnimationEventViewModel animationEvent in e.OldItems)
                {
                    // A removed event that was selected leaves _selectedEvents, so deleted events
                    // never stay in the selection.
                    if (animationEvent.IsSelected)
                        _selectedEvents.Remove(animationEvent);
                    animationEvent.PropertyChanged -= OnEventChanged;
                }
            }
            RaisePropertyChanged("SelectedEventsDescription");
        }

        /// <summary>
        /// Keeps _selectedEvents in step with each event's flag. Selecting an event also selects
        /// its track, which through OnTrackChanged updates _selectedTracks; deselecting an event
        /// leaves its track selected.
        /// </summary>
        private void OnEventChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                AnimationEventViewModel evm = (AnimationEventViewModel)sender;
                if (evm.IsSelected)
                {
                    _selectedEvents.Add(evm);
                    if (!evm.Track.IsSelected)
                        evm.Track.IsSelected = true;
                }
                else
                    _selectedEvents.Remove(evm);

                RaisePropertyChanged("SelectedEventsDescription");
            }
        }



        #endregion
    }
}
