/*
 * Presents one animation file as a dockable document. Initialize creates a new model from a path
 * and Deserialize loads an existing one. Both then build the take and review-status view models
 * and start watching the sibling .XMD file, whose changes refresh the model, rebuild every child
 * view model and clear undo history. Handlers registered in the constructor react to broadcast
 * messages, and most act only when this document is primary. Selecting a take, or becoming
 * primary, broadcasts the take's resource and footstep settings, while tab index and
 * snap-to-frames are static and shared by every document.
 */
using ActiproSoftware.Windows.Controls.Docking;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Windows.IO;
using RENNOTIX.Windows.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
	public class AnimationDocumentViewModel : DocumentViewModelBase
	{
		private bool _selected = false;
		/// <summary>
		/// Static, so the active tab and snap setting are shared by every open document; changing
		/// them on one instance raises PropertyChanged only on that instance.
		/// </summary>
		private static int _activeTabIndex = 0;
		private static bool _snapToFrames = true;

		public AnimationDocumentViewModel() : base(false)
		{
			_reviewStatusEntries = new Dictionary<string, AnimationReviewStatusEntryViewModel>();

			_takes = new ObservableCollection<AnimationTakeViewModel>();

			// Each message name maps to one handler; previous and next selection share a handler
			// that branches on the message string.
			RegisterMessageHandler("CurrentTimeChanged", OnEngineViewCurrentTimeChanged);
            RegisterMessageHandler("PropertyEventNamesChanged", OnPropertyEventNamesChanged);
			
			RegisterMessageHandler("SelectPreviousEvent", OnSelectPreviousNextEvent);
			RegisterMessageHandler("SelectNextEvent", OnSelectPreviousNextEvent);

			RegisterMessageHandler("AddFootsteps", OnAddFootsteps);
		}

		public override void Cleanup()
		{
			base.Cleanup();

			UnregisterMessageHandler("CurrentTimeChanged", OnEngineViewCurrentTimeChanged);

			// Detaching before disposal stops file-change callbacks from rebuilding a document
			// that is being closed; this needs Initialize or Deserialize to have created the
			// watcher first.
			_animationFileWatcher.FileChanged -= OnAnimationFileChanged;
			_animationFileWatcher.Dispose();
			_animationFileWatcher = null;
		}

		[Import]
		private AnimationModelService _modelService;

		private AnimationMetadata _model;

		private string _animationPath;
		private FileWatcherEx _animationFileWatcher;

		private Dictionary<string, AnimationReviewStatusEntryViewModel> _reviewStatusEntries;

		public override void Initialize(string path)
		{
			// A fresh model for the path, where Deserialize loads an existing one instead; one of
			// the two must run before use, since both set _model and the file watcher.
			_model = _modelService.CreateAnimation(path);

			Path = path;
			Title = System.IO.Path.GetFileName(path);

			InitializeViewModel();

			// The watched file is the document path with its extension swapped, e.g. a path ending
			// in walk.anim gives walk.XMD; AnimationLastModifiedTime reads the same file.
			_animationPath = System.IO.Path.ChangeExtension(path, ".XMD");
			_animationFileWatcher = new FileWatcherEx(_animationPath);
			_animationFileWatcher.FileChanged += OnAnimationFileChanged;
		}

		public override void Deserialize(string path)
		{
			_model = _modelService.DeserializeAnimation(path);

			Path = path;
			Title = System.IO.Path.GetFileName(path);

			InitializeViewModel();

			_animationPath = System.IO.Path.ChangeExtension(path, ".XMD");
			_animationFileWatcher = new FileWatcherEx(_animationPath);
			_animationFileWatcher.FileChanged += OnAnimationFileChanged;
		}

		public override void Serialize(Stream s)
		{
			_modelService.SerializeAnimation(_model, s);
		}

		private AnimationTakeViewModel _selectedTake;
		private ObservableCollection<AnimationTakeViewModel> _takes;

		/// <summary>
		/// Builds child view models from _model; both collections must be empty first, since
		/// Dictionary.Add throws on a tag already present, including duplicate tags within one
		/// model.
		/// </summary>
		private void InitializeViewModel()
		{
			// First initialize review status entries
			foreach (var reviewStatusEntry in _model.ReviewStatusEntries)
			{
				_reviewStatusEntries.Add(reviewStatusEntry.Tag, new AnimationReviewStatusEntryViewModel(this, reviewStatusEntry));
			}

			foreach (var take in _model.Takes)
			{
				Takes.Add(new AnimationTakeViewModel(take, this));
			}

			// Selects the first take through SelectedTake so its handler is attached and messages
			// are sent; with no takes only the index is reset to -1.
			if (Takes.Count > 0)
			{
				_selectedIndex = 0;
				SelectedTake = _takes[_selectedIndex];
			}
			else
			{
				_selectedIndex = -1;
			}
		}

		#region File Handling

		/// <summary>
		/// Order matters: the model is refreshed before the collections are cleared and rebuilt
		/// from it, and undo history is dropped because earlier operations refer to view models the
		/// rebuild replaces.
		/// </summary>
		private void OnAnimationFileChanged(FileWatcherEx watcher)
		{
			// Refresh the model and then update the VM.
			_model.Refresh();

			_takes.Clear();
			_reviewStatusEntries.Clear();

			InitializeViewModel();

			ClearUndo();
		}

		#endregion

		#region Event Handling

		private void OnSelectedTakePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Assigning null and then the same take makes the setter see two changes, so bindings
			// to SelectedTake are torn down and rebuilt for the new take type; the subscription is
			// removed and re-added along the way.
			if (e.PropertyName == nameof(AnimationTakeViewModel.TakeType))
			{
				// Force rebuilding UI for take.
				var take = SelectedTake;
				SelectedTake = null;
				SelectedTake = take;
			}
		}

		#endregion

		/// <summary>
		/// On becoming primary the selected take's state is broadcast, including the current time,
		/// which the SelectedTake setter does not send.
		/// </summary>
		protected override void OnPrimaryChanged()
		{
			if (IsPrimary && SelectedTake != null)
			{
				// Secondary windows send their own messages.
				SendMessage("CurrentAnimation", SelectedTake.ResourceID);
				SendMessage("CurrentTime", SelectedTake.CurrentTime);

				SendMessage("CurrentFootstepsMovementType", SelectedTake.FootstepsMovementType);

				SendMessage("CurrentFootstepsLooping", SelectedTake.FootstepsLooping);
			}
		}

		public bool IsSelected
		{
			get { return _selected; }
			set { SetPropertyInternal(ref _selected, value); }
		}

		public DateTime AnimationLastModifiedTime
		{
			// Before a path is set this reports the current time; afterwards it reads the .XMD
			// file's write time from disk on every get.
			get { return _animationPath == null ? DateTime.Now : new FileInfo(_animationPath).LastWriteTime; }
		}

		public Dictionary<string, AnimationReviewStatusEntryViewModel> ReviewStatusEntries => _reviewStatusEntries;

		public int ActiveTabIndex
		{
			// 0 shows animation properties and 1 shows events, as EnsureAnimationPropertiesVisible
			// and EnsureEventsVisible use them.
			get { return _activeTabIndex; }
			set
			{
				if (_activeTabIndex != value)
				{
					_activeTabIndex = value;
					RaisePropertyChanged(nameof(ActiveTabIndex));
				}
			}
		}

		public bool SnapToFrames
		{
			get { return _snapToFrames; }
			set
			{
				if (_snapToFrames != value)
				{
					_snapToFrames = value;
					RaisePropertyChanged(nameof(SnapToFrames));
				}
			}
		}



		public void OnEngineViewCurrentTimeChanged(string message, object data)
		{
			// Only the primary document forwards engine time to its take; data must be a boxed
			// double or the cast throws.
			if (message == "CurrentTimeChanged" && IsPrimary && _selectedTake != null)
			{
				_selectedTake?.OnEngineCurrentTimeChanged((double)data);
			}
		}
		
		/// <summary>
		/// Raises DisplayName changes on every event of every take, since labels depend on the
		/// user's property-event-name setting.
		/// </summary>
		public void OnPropertyEventNamesChanged(String message, Object data)
		{
            foreach(AnimationTakeViewModel takeViewModel in Takes)
            {
                foreach(AnimationEventTrackViewModel eventTrackViewModel in takeViewModel.EventTracks)
                {
                    foreach (AnimationEventViewModel animationEvent in eventTrackViewModel.Events)
                    {
                        animationEvent.OnDisplayNameOptionsChanged();
                    }
                }
            }
		}

		public void OnSelectPreviousNextEvent(String message, Object data)
		{
			if (IsPrimary && _selectedTake != null)
			{
				// we need all events from different tracks here in a sorted order
				List<AnimationEventViewModel> allEvents = new List<AnimationEventViewModel>();

				// Flattens all tracks of the selected take; the sort then orders by track position
				// in EventTracks and, within a track, by StartFraction, giving one navigation
				// order.
				foreach (AnimationEventTrackViewModel track_VM in _selectedTake.EventTracks)
				{
					foreach (AnimationEventViewModel animEvent in track_VM.Events)
					{
						allEvents.Add(animEvent);
					}
				}

				// sorted on track first, then on fraction/position
				allEvents.Sort((e1, e2) => {
					if (e1.Track == e2.Track)
					{
						// Math.Sign turns the double difference into -1, 0 or 1, e.g. 0.2 - 0.5
						// gives -1.
						return Math.Sign(e1.StartFraction - e2.StartFraction);
					}

					// the track itself is sorted too
					int track1Id = _selectedTake.EventTracks.IndexOf(e1.Track);
					int track2Id = _selectedTake.EventTracks.IndexOf(e2.Track);
					if (track1Id < track2Id)
					{
						return -1;
					}

					return 1;

				});

				if (allEvents.Count != 0)
				{
					// With nothing selected, previous starts at the last event and next at the
					// first.
					if (_selectedTake.SelectedEvents.Count == 0)
					{
						// choose first or last event and let it be selected
						if (message == "SelectPreviousEvent")
						{
							allEvents[allEvents.Count - 1].IsSelected = true;
						}
						else if (message == "SelectNextEvent")
						{
							allEvents[0].IsSelected = true;
						}
					}
					else
					{
						if (message == "SelectPreviousEvent")
						{
							// clear all selected events
							var curSelectedInd = allEvents.FindLastIndex(animEvent => animEvent.IsSelected == true);
							allEvents.ForEach(animEvent => animEvent.IsSelected = false);

							var nextSelectedId = (curSelectedInd + allEvents.Count - 1) % allEvents.Count;
							allEvents[nextSelectedId].IsSelected = true;
						}
						else if (message == "SelectNextEvent")
						{
							// clear all selected events
							var curSelectedInd = allEvents.FindLastIndex(animEvent => animEvent.IsSelected == true);
							allEvents.ForEach(animEvent => animEvent.IsSelected = false);

							// Steps forward with wrap: with 5 events and index 4 selected, (4 + 1)
							// % 5 = 0 returns to the first.
							var nextSelectedId = (curSelectedInd + 1) % allEvents.Count;
							allEvents[nextSelectedId].IsSelected = true;
						}
					}
				}
			}
		}

		public void OnAddFootsteps(String message, Object data)
		{
			// Payloads of another type become null and are ignored, as are requests while not
			// primary or with no selected take.
			List<FootstepEvent> stepList = data as List<FootstepEvent>;

			if (IsPrimary && SelectedTake != null && stepList != null)
			{
				SelectedTake.AddFootsteps(stepList);
			}
		}

		private int _selectedIndex = -1;
		public int SelectedTakeIndex
		{
			get { return _selectedIndex; }
			set
			{
				// Setting -1 only records the index and leaves SelectedTake as it is; an index
				// outside Takes throws from the collection indexer.
				if (_selectedIndex != value)
				{
					_selectedIndex = value;

					if (_selectedIndex != -1)
					{
						SelectedTake = Takes[_selectedIndex];
					}
					RaisePropertyChanged(nameof(SelectedTakeIndex));
				}
			}
		}







		public ObservableCollection<AnimationTakeViewModel> Takes => _takes;

		public AnimationTakeViewModel SelectedTake
		{
			get { return _selectedTake; }
			private set
			{
				// Moves the PropertyChanged subscription from the old take to the new one, so only
				// the selected take's TakeType changes trigger a rebuild.
				if (_selectedTake != value)
				{
					if (_selectedTake != null)
						_selectedTake.PropertyChanged -= OnSelectedTakePropertyChanged;

					_selectedTake = value;

					if (_selectedTake != null)
						_selectedTake.PropertyChanged += OnSelectedTakePropertyChanged;

					RaisePropertyChanged(nameof(SelectedTake));
					RaisePropertyChanged(nameof(SelectedTakeIndex));

					// Broadcasts resource and footstep settings of the newly selected take; the
					// current time is not sent here.
					if (SelectedTake != null && IsPrimary)
					{
						// Secondary windows send their own messages.
						SendMessage("CurrentAnimation", SelectedTake.ResourceID);

						SendMessage("CurrentFootstepsMovementType", SelectedTake.FootstepsMovementType);

						SendMessage("CurrentFootstepsLooping", SelectedTake.FootstepsLooping);
					}
				}
			}
		}

		public AnimationMetadata Model => _model;

		public void EnsureAnimationPropertiesVisible()
		{
			ActiveTabIndex = 0;
		}

		public void EnsureEventsVisible()
		{
			ActiveTabIndex = 1;
		}

		public void EnsureTakeSelected(AnimationTakeViewModel tvm)
		{
			var takeId = _takes.IndexOf(tvm);
			// Takes not in this document are ignored; otherwise selection goes through
			// SelectedTakeIndex so index and take both update.
			if (takeId != -1)
			{
				SelectedTakeIndex = takeId;
			}
		}
	}
}
