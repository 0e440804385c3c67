/*
 * Builds and runs an animation preview by describing a small set of engine entities (scene,
 * character, animation resource, play list, player and controller) and exposing playback, camera
 * and display settings for binding. The constructor reads the scene and character choices from two
 * template resources, clamps the saved selections, creates the entities linked to one another by
 * fixed EntityIDs, and registers a remote function and the message handlers. Incoming messages are
 * routed through HandleMessages to the commands and property setters. Every write to an entity
 * goes through SetItemProperty, which sets a named property's InitValue. Current time is read from
 * the player's m_fAnimTime RuntimeValue; when that changes, OnAnimTimeChanged broadcasts the new
 * time, stops a finished non-looping take and passes the frame number to the controller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RENNOTIX.Windows.Controls;
using RENNOTIX.Windows;
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Animation.Model;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
    /// <summary>
    /// Shared creation policy makes MEF return one instance for the "EngineViewModel" contract, so
    /// every importer sees the same playback state and entity list.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export("EngineViewModel", typeof(EngineViewModel))]
    public class EngineViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Tracks whether the application window is active; the Activated/Deactivated handlers flip
        /// it and EngineUpdateState exposes it read-only.
        /// </summary>
        private bool _engineUpdateState;

        /// <summary>
        /// Indices into _scenes and _characters; the constructor keeps them in range by clamping
        /// the saved user settings.
        /// </summary>
        private int _selectedSceneIndex;
        private int _selectedCharacterIndex;

        /// <summary>
        /// Fixed IDs used both as the entities' own IDs and as references inside other entities'
        /// properties (play list contents, player links, controller character), so an ID and every
        /// reference to it must change together.
        /// </summary>
        private EntityID _sceneId = new EntityID("Plane");
        private EntityID _characterId = new EntityID("Character");
        private EntityID _animResourceId = new EntityID("AnimResource");
        private EntityID _animPlayListId = new EntityID("AnimPlayList");
        private EntityID _animPlayerId = new EntityID("AnimPlayer");
        /// <summary>
        /// The current character and scene items; a change of selection removes them from _entities
        /// and replaces them with new items that keep the same IDs.
        /// </summary>
        private EngineViewItem _character;
        private EngineViewItem _scene;
        private List<NamedResource> _scenes;
        private List<NamedResource> _characters;

        private ApplicationService _applicationService;

        /// <summary>
        /// MEF fills this import after the importing constructor has run, so the constructor does
        /// not use it; only message handling and the frame arithmetic read it.
        /// </summary>
        [Import]
        AnimationModelService _modelService;

        private bool _manualEngineConnect;

        /// <summary>
        /// The collection the view binds to; entities are appended in the order the constructor
        /// builds them.
        /// </summary>
        private ObservableCollection<EngineViewItem> _entities;
        private EngineViewItem _animPlayer;
        private EngineViewItem _animResource;
        private EngineViewItem _animController;

        private double _timeScale;
        private double _timeOffset;
        private bool _orthographicProjection;
        private bool _lockCameraTranslation;
        private bool _lockCameraRotation;
        private bool _displayCharacterPosition;
        private bool _displayCharacterFootsteps;
        /// <summary>
        /// _playing is the requested play state; the player's m_bPlaying receives _playing
        /// &amp;&amp; !_viewControllingTime (see UpdatePlayingInternal).
        /// </summary>
        private bool _playing;
        private bool _viewControllingTime;

        #endregion

        #region Properties

        public ICommand PlayCommand { get; private set; }

        public ICommand PauseCommand { get; private set; }

        public ICommand RewindCommand { get; private set; }

        public ICommand ToggleLoopCommand { get; private set; }

        public ICommand ResetAnimationSpeedCommand { get; private set; }

        /// <summary>
        /// Pushes a TextBox's current text into its bound source, so a value takes effect without
        /// waiting for the binding's usual update trigger.
        /// </summary>
        public ICommand UpdateTextBoxBindingOnEnterCommand { get; private set; }

        #endregion

        /// <summary>
        /// The scene and character templates must each list at least one entry, because the clamped
        /// selection index is used to index those lists directly.
        /// </summary>
        [ImportingConstructor]
        public EngineViewModel(ApplicationService applicationService)
        {
            _applicationService = applicationService;

            _scenes = new List<NamedResource>();
            // Scenes and characters are listed from template sub-resources. The display name is
            // the entry's own name without extension, and the entity type is derived as ".pc_entitytype".
            ResourceScanData scenesResource = Singleton<ResourceDatabase>.Instance.GetResourceScanData(new ResourceID(@"assembly:/_pro/Animation/at2_scenes.template"));
            foreach (SubResourceScanData subResource in scenesResource.subResources)
            {
                ResourceID resource = subResource.id.CreateDerivedResourceID(".pc_entitytype");
                string name = Path.GetFileNameWithoutExtension(subResource.id.CharacteristicName);
                NamedResource characterResource = new NamedResource(name, resource);
                _scenes.Add(characterResource);
            }

            // Characters are listed from their own template in the same way as scenes, with
            // display name and derived ".pc_entitytype" resource.
            _characters = new List<NamedResource>();
            ResourceScanData charactersResource = Singleton<ResourceDatabase>.Instance.GetResourceScanData(new ResourceID(@"assembly:/_pro/Animation/at2_characters.template"));
            foreach (SubResourceScanData subResource in charactersResource.subResources)
            {
                ResourceID resource = subResource.id.CreateDerivedResourceID(".pc_entitytype");
                string name = Path.GetFileNameWithoutExtension(subResource.id.CharacteristicName);
                NamedResource characterResource = new NamedResource(name, resource);
                _characters.Add(characterResource);
            }

            _entities = new ObservableCollection<EngineViewItem>();

            // Clamped into 0..Count-1, so a saved index of 7 with three scenes becomes 2 and a
            // negative saved index becomes 0.
            _selectedSceneIndex = G2Math.Clamp(applicationService.UserSettings.SelectedSceneIndex, 0, _scenes.Count - 1);
            _scene = new EngineViewItem(_sceneId, "Scene", _scenes[_selectedSceneIndex].Resource);
            _entities.Add(_scene);

            _selectedCharacterIndex = G2Math.Clamp(applicationService.UserSettings.SelectedCharacterIndex, 0, _characters.Count - 1);
            _character = new EngineViewItem(_characterId, "Character", _characters[_selectedCharacterIndex].Resource);
            _entities.Add(_character);

            // The animation resource entity holds the animation name and resource ID; its
            // m_animationResourceID property object is the one watched by OnAnimResourceChanged.
            _animResource = new EngineViewItem(_animResourceId, "AnimResource", new ResourceID(@"[modules:/runtime.morpheme.moduleinfo?ZAnimResourceEntity.class].pc_entitytype"));
            _animResource.Properties.Add(new EngineViewItemProperty(_animResource, "m_sAnimName", "Default", false));
            {
                var property = new EngineViewItemProperty(_animResource, "m_animationResourceID", new ResourceID(""), false);
                // Any PropertyChanged from this property object rewinds the current time to 0,
                // whatever property name it reports.
                property.PropertyChanged += OnAnimResourceChanged;
                _animResource.Properties.Add(property);
                _entities.Add(_animResource);
                {
                    var item = new EngineViewItem(_animPlayListId, "AnimPlayList", new ResourceID(@"[modules:/runtime.morpheme.moduleinfo?ZAnimPlayListEntity.class].pc_entitytype"));
                    // The play list refers to the animation resource entity only by its ID, so it
                    // relies on _animResourceId matching the entity created above.
                    item.Properties.Add(new EngineViewItemProperty(item, "m_AnimList", new List<EntityID>() {_animResourceId}, false));
                    _entities.Add(item);

                    _animPlayer = new EngineViewItem(_animPlayerId, "AnimPlayer", new ResourceID(@"[modules:/runtime.morpheme.moduleinfo?ZAnimPlayerEntity.class].pc_entitytype"));
                    // The player starts stopped and looping, and is linked by ID to the play list
                    // and to the character it animates.
                    _animPlayer.Properties.Add(new EngineViewItemProperty(_animPlayer, "m_bPlaying", false, false));
                    _animPlayer.Properties.Add(new EngineViewItemProperty(_animPlayer, "m_bLoop", true, false));
                    _animPlayer.Properties.Add(new EngineViewItemProperty(_animPlayer, "m_AnimPlayListEntity", _animPlayListId, false));
                    _animPlayer.Properties.Add(new EngineViewItemProperty(_animPlayer, "m_LinkedEntity", _characterId, false));
                    {
                        // m_fAnimTime is the only property created with a true fourth argument;
                        // its RuntimeValue is what CurrentTime returns, and its PropertyChanged
                        // drives OnAnimTimeChanged.
                        var animPlayerProperty = new EngineViewItemProperty(_animPlayer, "m_fAnimTime", 0.0, true);
                        animPlayerProperty.PropertyChanged += OnAnimTimeChanged;
                        _animPlayer.Properties.Add(animPlayerProperty);
                        _entities.Add(_animPlayer);

                        // _animControlledId is declared further down the class, but field
                        // initializers run before the constructor body, so it is already set here.
                        _animController = new EngineViewItem(_animControlledId, "AnimController", new ResourceID(@"[modules:/runtime.morpheme.moduleinfo?ZAT2Controller.class].pc_entitytype"));
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_pCharacter", _characterId, false));
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_animationResourceID", new ResourceID(""), false));
                        // The footstep display flag starts from the saved user setting and is kept
                        // in step afterwards by the DisplayCharacterFootsteps setter.
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_bDisplayFootsteps", applicationService.UserSettings.DisplayCharacterFootsteps, false));
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_nCurrentFrame", 0, false));
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_bAnimationResourceLoading", false, false));
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_nFootstepsMovementType", 0, false));
                        _animController.Properties.Add(new EngineViewItemProperty(_animController, "m_bFootstepsLooping", false, false));
                        _entities.Add(_animController);
                        // Calls to the remote function "FootstepsChanged" are dispatched on the
                        // main thread to OnFootstepsChanged, which forwards the list as an
                        // "AddFootsteps" message.
                        Singleton<RemoteCallManager>.Instance.RegisterFunction ("FootstepsChanged", new GenericDelegates.VoidFunc<List<FootstepEvent>>(OnFootstepsChanged), "", RemoteCallManager.CallThreadPolicy.MainThread);

                        PlayCommand = new DelegateCommand(ExecutePlay);
                        PauseCommand = new DelegateCommand(ExecutePause);
                        RewindCommand = new DelegateCommand(ExecuteRewind);
                        ToggleLoopCommand = new DelegateCommand(ExecuteToggleLoop);
                        ResetAnimationSpeedCommand = new DelegateCommand(ExecuteResetAnimationSpeed);
                        UpdateTextBoxBindingOnEnterCommand = new DelegateCommand(ExecuteUpdateTextBoxBindingOnEnterCommand);

                        // _playSpeedModifier starts at 1.0, the same value
                        // ExecuteResetAnimationSpeed restores.
                        _timeOffset = -0.2;
                        _timeScale = 1.0;
                        _playSpeedModifier = 1.0;

                        // These settings are copied into the backing fields directly, bypassing
                        // the setters, so startup raises no change notifications and writes
                        // nothing back to UserSettings.
                        _orthographicProjection = applicationService.UserSettings.OrthographicProjection;
                        _lockCameraTranslation = applicationService.UserSettings.LockCameraTranslation;
                        _lockCameraRotation = applicationService.UserSettings.LockCameraRotation;
                        _displayCharacterPosition = applicationService.UserSettings.DisplayCharacterPosition;
                        _displayCharacterFootsteps = applicationService.UserSettings.DisplayCharacterFootsteps;
                        _manualEngineConnect = applicationService.UserSettings.ManualEngineConnect;

                        // Every name registered here must have a case in HandleMessages, since its
                        // default case throws.
                        RegisterMessageHandler("TogglePlay", HandleMessages);
                        RegisterMessageHandler("CurrentTime", HandleMessages);
                        RegisterMessageHandler("CurrentAnimation", HandleMessages);
                        RegisterMessageHandler("CurrentFootstepsMovementType", HandleMessages);
                        RegisterMessageHandler("CurrentFootstepsLooping", HandleMessages);
                        RegisterMessageHandler("PreviewEvents", HandleMessages);
                        RegisterMessageHandler("IsViewControllingTime", HandleMessages);
                        RegisterMessageHandler("PreviousFrame", HandleMessages);
                        RegisterMessageHandler("NextFrame", HandleMessages);
                        RegisterMessageHandler("FirstFrame", HandleMessages);
                        RegisterMessageHandler("LastFrame", HandleMessages);
                        RegisterMessageHandler("SetManualEngineConnect", HandleMessages);
                        RegisterMessageHandler("ToggleLoop", HandleMessages);
                        RegisterMessageHandler("PauseAnimation", HandleMessages);
                        RegisterMessageHandler("CalcFootsteps", HandleMessages);
                        // Window activation and deactivation switch EngineUpdateState between true
                        // and false.
                        System.Windows.Application.Current.Activated += OnApplicationActivated;
                        System.Windows.Application.Current.Deactivated += OnApplicationDeactivated;

                        // The flag starts true after construction; from then on only the
                        // activation handlers change it.
                        _engineUpdateState = true;
                    }
                }
            }
        }

        private void OnApplicationActivated(object sender, EventArgs e)
        {
            _engineUpdateState = true;
            RaisePropertyChanged("EngineUpdateState");
        }

        private void OnApplicationDeactivated(object sender, EventArgs e)
        {
            _engineUpdateState = false;
            RaisePropertyChanged("EngineUpdateState");
        }

        /// <summary>
        /// Read-only; changes are announced by the activation handlers raising "EngineUpdateState".
        /// </summary>
        public bool EngineUpdateState
        {
            get { return _engineUpdateState; }
        }

        /// <summary>
        /// Handle score timeline-related messages
        /// </summary>
        public void HandleMessages(string message, Object data)
        {
            // Each case casts data directly to the type it expects, so a message carrying the
            // wrong type throws an InvalidCastException; only "TogglePlay" tolerates missing or
            // non-bool data.
            switch (message)
            {
                case "TogglePlay":
                    // A true payload means "pause and also rewind"; any other payload, including
                    // null, counts as false.
                    bool reset = data is bool && (bool)data;
                    bool playing = _playing;
                    if (playing)
                    {
                        // Both times are rounded to three decimals, so a time of 1.9996 against a
                        // duration of 2.0 counts as finished; a finished non-looping take is
                        // rewound to 0 without changing the playing flag, instead of being paused.
                        if (!this.IsLooping && Math.Round(this.CurrentTime,3) >= Math.Round(this.Duration,3))
                            ExecuteRewind(null);
                        else
                        {
                            ExecutePause(null);
                            if (reset)
                                ExecuteRewind(null);
                        }
                    }
                    else
                        ExecutePlay(null);
                    break;
                case "CurrentAnimation":
                    // The duration is looked up among the take infos under the take's root
                    // resource and falls back to 0.0 when no take matches, before the new resource
                    // is sent to the engine and "Duration" is raised.
                    _currentTake = (ResourceID)data;
                    {
                        var animationTakes = _modelService.GetAnimationTakeInfo (_currentTake.Root);
                        var takeInfo = animationTakes.FirstOrDefault (i => i.ResourceID == _currentTake);
                        if (takeInfo != null)
                        {
                            _currentDuration = takeInfo.Duration;
                        }
                        else
                        {
                            _currentDuration = 0.0;
                        }
                    }
                    UpdateCurrentAnimationInternal ();
                    RaisePropertyChanged ("Duration");
                    break;
                case "CurrentFootstepsMovementType":
                    int footstepsMovementType = (int)data;
                    UpdateFootstepsMovementTypeInternal(footstepsMovementType);
                    break;
                case "CurrentFootstepsLooping":
                    bool footstepsLooping = (bool)data;
                    UpdateFootstepsLoopingInternal(footstepsLooping);
                    break;
                case "CurrentTime":
                    // Writes m_fAnimTime through the CurrentTime setter, which forces the write
                    // even when the value is unchanged.
                    this.CurrentTime = (double)data;
                    break;
                case "IsViewControllingTime":
                    this.IsViewControllingTime = (bool)data;
                    break;
                case "PreviewEvents":
                    List<PreviewEventInfo> events = (List<PreviewEventInfo>)data;
                    // Each preview event is signalled to the controller's "PreviewEvent" input pin
                    // separately, in list order.
                    foreach (PreviewEventInfo e in events)
                    {
                        _animController.SignalInputPin("PreviewEvent", e);
                    }                    
                    break;
                case "PreviousFrame":
                    // The frame navigation cases pause first so the player does not keep advancing
                    // away from the time being set.
                    if (this.IsPlaying)
                        ExecutePause(null);
                    StepFrame(false);
                    break;
                case "NextFrame":
                    if (this.IsPlaying)
                        ExecutePause(null);
                    StepFrame(true);
                    break;
                case "FirstFrame":
                    if (this.IsPlaying)
                        ExecutePause(null);
                    ExecuteRewind(null);
                    break;
                case "LastFrame":
                    if (this.IsPlaying)
                        ExecutePause(null);
                    // Jumps to the duration cached by the last "CurrentAnimation" message, 0.0 if
                    // none was found.
                    this.CurrentTime = _currentDuration;
                    break;
                case "SetManualEngineConnect":
                    ManualEngineConnect = (bool)data;
                    break;
                case "ToggleLoop":
                    this.ExecuteToggleLoop(null);
                    break;
                case "PauseAnimation":
                    if (this.IsPlaying)
                        this.ExecutePause(null);
                    break;
                case "CalcFootsteps":
                    _animController.SignalInputPin("CalcFootsteps",null);
                    break;
                default:
                    // Reached only by a name registered with HandleMessages but not handled above.
                    throw new InvalidOperationException("Unexpected message: " + message);
            }
        }

        public bool ManualEngineConnect
        {
            get { return _manualEngineConnect; }
            set { SetPropertyInternal(ref _manualEngineConnect, value, "ManualEngineConnect"); }
        }

        #region ScoreEvent Properties

        /// <summary>
        /// Stored and announced for binding only; nothing in this class sends it to an engine
        /// entity.
        /// </summary>
        public double PlaySpeedModifier
        {
            get { return _playSpeedModifier; }
            set { this.SetPropertyInternal(ref _playSpeedModifier, value, "PlaySpeedModifier"); }
        }

        public bool OrthographicProjection
        {
            get { return _orthographicProjection; }
            set
            {
                // The user setting is written only when SetPropertyInternal returns true, so
                // assigning the current value leaves UserSettings untouched; the other camera and
                // display setters follow the same pattern.
                if (this.SetPropertyInternal(ref _orthographicProjection, value, "OrthographicProjection"))
                    _applicationService.UserSettings.OrthographicProjection = value;
            }
        }

        public EntityID LockCameraToEntity
        {
            // Always the fixed character ID; a new character selection replaces the item but keeps
            // this ID, so the binding never needs to refresh.
            get { return _characterId; }
        }

        public bool LockCameraTranslation
        {
            get { return _lockCameraTranslation; }
            set
            {
                if (this.SetPropertyInternal(ref _lockCameraTranslation, value, "LockCameraTranslation"))
                    _applicationService.UserSettings.LockCameraTranslation = value;
            }
        }

        public bool LockCameraRotation
        {
            get { return _lockCameraRotation; }
            set
            {
                if (this.SetPropertyInternal(ref _lockCameraRotation, value, "LockCameraRotation"))
                    _applicationService.UserSettings.LockCameraRotation = value;
            }
        }

        public bool DisplayCharacterPosition
        {
            get { return _displayCharacterPosition; }
            set
            {
                if (this.SetPropertyInternal(ref _displayCharacterPosition, value, "DisplayCharacterPosition"))
                    _applicationService.UserSettings.DisplayCharacterPosition = value;
            }
        }

        public bool DisplayCharacterFootsteps
        {
            get { return _displayCharacterFootsteps; }
            set
            {
                if (this.SetPropertyInternal(ref _displayCharacterFootsteps, value, "DisplayCharacterFootsteps"))
                {
                    _applicationService.UserSettings.DisplayCharacterFootsteps = value;
                    // Also mirrors the flag into the controller's m_bDisplayFootsteps so the
                    // engine shows or hides footsteps.
                    SetItemProperty(_animController, "m_bDisplayFootsteps", DisplayCharacterFootsteps);
                }
            }
        }

        public ObservableCollection<EngineViewItem> Entities
        {
            get { return _entities; }
        }

        public double Duration
        {
            get
            {
                if (_currentTake != null)
                    return _currentDuration;
                return 0.0; // Shouldn't be the case, as _currentDuration is being calculated when _currentTake changes
            }
        }

        private ResourceID _currentTake = ResourceID.Empty;

        public double TimeScale
        {
            get { return _timeScale; }
            set { this.SetPropertyInternal(ref _timeScale, value, "TimeScale"); }
        }

        public double TimeOffset
        {
            get { return _timeOffset; }
            set { this.SetPropertyInternal(ref _timeOffset, value, "TimeOffset"); }
        }

        /// <summary>
        /// Setting true on a non-looping take that sits at its end (compared at three decimals),
        /// while the view is not controlling time, first resets the time to 0.0, so Play restarts
        /// from the start; for example, duration 2.0 and time 2.0004 both round to 2.000 and
        /// trigger the reset.
        /// </summary>
        public bool IsPlaying
        {
            get { return _playing; }
            set
            {
                if (value == true && _viewControllingTime == false && !IsLooping && Math.Round(this.CurrentTime,3) >= Math.Round(_currentDuration,3))
                    CurrentTime = 0.0;
                if (this.SetPropertyInternal(ref _playing, value, "IsPlaying"))
                {
                    // Only an actual change of _playing is pushed to the engine.
                    UpdatePlayingInternal();
                }
            }
        }

        public bool IsViewControllingTime
        {
            get { return _viewControllingTime; }
            // While the view controls time the player's m_bPlaying is held false even if _playing
            // is true; each change recomputes it.
            set { if (this.SetPropertyInternal(ref _viewControllingTime, value, "IsViewControllingTime")) UpdatePlayingInternal(); }
        }

        public bool IsLooping
        {
            get
            {
                // Reads the requested InitValue of m_bLoop, not a value reported back by the
                // engine.
                var looping = _animPlayer.Properties.First(p => p.Name == "m_bLoop");
                return (bool)looping.InitValue;
            }
            set
            {
                // "IsLooping" is raised only when SetItemProperty actually wrote a new value.
                if (SetItemProperty(_animPlayer, "m_bLoop", value))
                    RaisePropertyChanged("IsLooping");
            }
        }

        private double _currentDuration;
        private double _playSpeedModifier;

        public double CurrentTime
        {
            get
            {
                // The getter returns the engine-reported RuntimeValue, while the setter writes
                // InitValue with force=true, so the same time can be sent again.
                var t = _animPlayer.Properties.First(p => p.Name == "m_fAnimTime");
                return (double)t.RuntimeValue;
            }
            set
            {
                SetItemProperty(_animPlayer, "m_fAnimTime", value, true);
            }
        }

        public int SelectedSceneIndex
        {
            get { return _selectedSceneIndex; }
            set
            {
                // No range check is made here; the value is used directly to index _scenes, so it
                // must be a valid index.
                if (_selectedSceneIndex != value)
                {
                    _selectedSceneIndex = value;
                    _applicationService.UserSettings.SelectedSceneIndex = value;

                    // The scene item is rebuilt before the change is announced, so listeners see
                    // the new entity already in Entities.
                    UpdateSceneInternal();

                    RaisePropertyChanged("SelectedSceneIndex");
                }
            }
        }

        public int SelectedCharacterIndex
        {
            get { return _selectedCharacterIndex; }
            set
            {
                // As for scenes, the value indexes _characters directly and must be in range.
                if (_selectedCharacterIndex != value)
                {
                    _selectedCharacterIndex = value;
                    _applicationService.UserSettings.SelectedCharacterIndex = value;

                    UpdateCharacterInternal();

                    RaisePropertyChanged("SelectedCharacterIndex");
                }
            }
        }

        public IList<NamedResource> Scenes
        {
            get { return _scenes; }
        }

        public IList<NamedResource> Characters
        {
            get { return _characters; }
        }

        #endregion

        private void OnAnimResourceChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The int 0 is converted to the double the setter takes, rewinding the new animation
            // to its start.
            CurrentTime = 0;
        }

        private void OnAnimTimeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only RuntimeValue changes count, that is times reported back from the engine, not
            // requested InitValue writes.
            if (e.PropertyName == "RuntimeValue")
            {
                SendMessage("CurrentTimeChanged", CurrentTime);
                RaisePropertyChanged("CurrentTime");
                // A non-looping take that reaches its duration (compared at three decimals) stops
                // playback, unless the view is controlling time.
                if (!_viewControllingTime && !IsLooping && Math.Round(CurrentTime,3) >= Math.Round(_currentDuration,3))
                {
                    IsPlaying = false;
                }

                int currentFrame = GetCurrentFrame();
                // Written without force, so the controller's frame is only updated when the frame
                // number changes.
                SetItemProperty(_animController, "m_nCurrentFrame", currentFrame, false);
            }
        }

        private void OnFootstepsChanged(List<FootstepEvent> footsteps)
        {
            // Runs on the main thread because of the call policy used when it was registered; the
            // footsteps list is passed on unchanged.
            SendMessage("AddFootsteps", footsteps);
        }

        #region ICommands


        private void ExecutePlay(object parameter)
        {
            IsPlaying = true;
        }

        private void ExecutePause(object parameter)
        {
            IsPlaying = false;
        }

        private void ExecuteRewind(object parameter)
        {
            // Forced so a rewind is written even when the requested time is already 0.0; the
            // broadcast and notification then report whatever CurrentTime reads back.
            SetItemProperty(_animPlayer, "m_fAnimTime", 0.0, true);
            SendMessage("CurrentTimeChanged", CurrentTime);
            RaisePropertyChanged("CurrentTime");
        }

        private void ExecuteToggleLoop(object parameter)
        {
            IsLooping = !IsLooping;
        }

        private void ExecuteResetAnimationSpeed(object parameter)
        {
            PlaySpeedModifier = 1.0;
        }

        public void ExecuteUpdateTextBoxBindingOnEnterCommand(object parameter)
        {
            // Anything other than a TextBox, including null, is ignored, as is a TextBox whose
            // Text has no binding.
            System.Windows.Controls.TextBox textBox = parameter as System.Windows.Controls.TextBox;
            if (textBox != null)
            {
                System.Windows.DependencyProperty property = System.Windows.Controls.TextBox.TextProperty;
                System.Windows.Data.BindingExpression binding = System.Windows.Data.BindingOperations.GetBindingExpression(textBox, property);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
            }
        }

        #endregion

        #region Internal

        private void UpdatePlayingInternal()
        {
            // For example, _playing true with the view controlling time sends m_bPlaying false;
            // playback resumes on its own once the view releases time.
            var isPlaying = _playing && !_viewControllingTime;
            SetItemProperty(_animPlayer, "m_bPlaying", isPlaying);
        }

        private void UpdateCurrentAnimationInternal()
        {
            // The take's ID is turned into a "pc_animation" resource with a "CutSequence"
            // parameter and sent to both the animation resource and the controller.
            ResourceID resource = _currentTake.CreateDerivedResourceID("pc_animation");
            resource = resource.AddParameter("CutSequence");
            SetItemProperty(_animResource, "m_animationResourceID", resource);
            // The controller's loading flag is forced true, even if it already was, before it
            // receives the new resource ID.
            SetItemProperty(_animController, "m_bAnimationResourceLoading", true, true);
            SetItemProperty(_animController, "m_animationResourceID", resource);
        }

        /// <summary>
        /// Declared here but already used by the constructor, since field initializers run first.
        /// </summary>
        private EntityID _animControlledId = new EntityID("AnimController");

        private void UpdateSceneInternal()
        {
            // The replacement keeps _sceneId, so no other entity's reference needs updating.
            _entities.Remove(_scene);
            _scene = new EngineViewItem(_sceneId, "Scene", _scenes[_selectedSceneIndex].Resource);
            _entities.Add(_scene);
        }

        private void UpdateFootstepsMovementTypeInternal(int footstepsMovementType)
        {
            SetItemProperty(_animController, "m_nFootstepsMovementType", footstepsMovementType);
        }

        private void UpdateFootstepsLoopingInternal(bool footstepsLooping)
        {
            SetItemProperty(_animController, "m_bFootstepsLooping", footstepsLooping);
        }

        private void UpdateCharacterInternal()
        {
            // The player and controller links are set to EntityID.Empty while the character item
            // is swapped and then back to _characterId, so each goes through a real value change
            // instead of keeping the same ID throughout.
            var animPlayerProperty = _animPlayer.Properties.First(p => p.Name == "m_LinkedEntity");
            animPlayerProperty.InitValue = EntityID.Empty;

            var controllerProperty = _animController.Properties.First(p => p.Name == "m_pCharacter");
            controllerProperty.InitValue = EntityID.Empty;

            _entities.Remove(_character);
            _character = new EngineViewItem(_characterId, "Character", _characters[_selectedCharacterIndex].Resource);
            _entities.Add(_character);

            animPlayerProperty.InitValue = _characterId;
            controllerProperty.InitValue = _characterId;
        }

        bool SetItemProperty<T>(EngineViewItem item, string propertyName, T value, bool force = false)
        {
            bool changed = false;

            // First throws if no property has that name, so property names passed here must match
            // those created in the constructor.
            var property = item.Properties.First(p => p.Name == propertyName);
            if (property != null)
            {
                // InitValue must hold a T; the value is written when force is set or when Equals
                // reports a difference, for example m_bLoop already true and true passed returns
                // false and writes nothing.
                T currentValue = (T)property.InitValue;
                if (force || !currentValue.Equals(value))
                {
                    property.InitValue = value;
                    changed = true;
                }
            }

            return changed;
        }

        void StepFrame(bool forward)
        {
            // Nothing happens if the current take has no matching take info.
            var animationTakes = _modelService.GetAnimationTakeInfo (_currentTake.Root);
            var takeInfo = animationTakes.FirstOrDefault (i => i.ResourceID == _currentTake);
            if (takeInfo != null)
            {
                // Frame = round(round(time,3) * FPS); at 30 FPS a time of 0.5 gives frame 15, and
                // stepping forward sets the time to 16/30, about 0.5333.
                double currentFrame = Math.Round(Math.Round(CurrentTime,3) * takeInfo.FPS, 0);
                if (forward)
                {
                    // A 2.0 second take at 30 FPS has last frame 60; stepping forward from there
                    // wraps to 0.0 only when looping, otherwise the time stays put.
                    double maxFrame = Math.Round(Math.Round(takeInfo.Duration,3) * takeInfo.FPS, 0);
                    if (currentFrame >= maxFrame)
                    {
                        if (IsLooping)
                            CurrentTime = 0.0;
                    }
                    else
                    {
                        CurrentTime = (currentFrame + 1.0) / takeInfo.FPS;
                    }
                }
                else
                {
                    // Stepping back from frame 0 wraps to the take's full duration only when
                    // looping.
                    if (currentFrame <= 0.0)
                    {
                        if (IsLooping)
                            CurrentTime = takeInfo.Duration;
                    }
                    else
                    {
                        CurrentTime = (currentFrame - 1.0) / takeInfo.FPS;
                    }
                }
            }
        }

        int GetCurrentFrame ()
        {
            int frame = 0;
            var animationTakes = _modelService.GetAnimationTakeInfo (_currentTake.Root);
            var takeInfo = animationTakes.FirstOrDefault (i => i.ResourceID == _currentTake);
            if (takeInfo != null)
            {
                // Same rounding as StepFrame: at 30 FPS, time 1.0166 gives 30.498, rounded to
                // frame 30; 0 when the take info is not found.
                frame = (int)Math.Round(Math.Round(CurrentTime,3) * takeInfo.FPS, 0);                
            }
            return frame;
        }

        #endregion

        /// <summary>
        /// Pairs a display name with a resource; ToString returns the name, so list controls bound
        /// to Scenes or Characters show it.
        /// </summary>
        public class NamedResource
        {
            public NamedResource(string name, ResourceID resource)
            {
                this.Name = name;
                this.Resource = resource;
            }

            public string Name { get; private set; }
            public ResourceID Resource { get; private set; }

            public override string ToString()
            {
                return this.Name;
            }
        }
    }
}
