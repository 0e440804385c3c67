/*
 * Wraps one event track of a take and keeps a list of event view models in step with the track
 * model: each add, re-add and delete updates the model and then the list. The list is exposed
 * read-only so changes go through these methods. Track-type data such as allowed event types,
 * shortcuts and resources is read straight from the model, and a command adds an event for a
 * chosen resource at the take's current time with an undo record.
 */
using RENNOTIX.Windows.MVVM;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using RENNOTIX.Animation.Model;
using System.Windows.Input;
using RENNOTIX.Windows;
using RENNOTIX.Tools.G2Utility;
using System;
using System.ComponentModel.Composition;
using RENNOTIX.ComponentModel.Composition;
using System.Windows.Media.Animation;
using RENNOTIX.Windows.Undo;
using System.Linq;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
	public class AnimationEventTrackViewModel : BaseViewModel
	{
		#region Commands

		public ICommand		AddResourceEventCommand { get; private set; }

		#endregion

		public AnimationEventTrackViewModel(AnimationTakeViewModel owner, AnimationEventTrack model) : base(owner)
		{
			_owner	= owner;
			_model	= model;

			// The read-only wrapper reflects changes to _events, so UI bound to Events sees each
			// add and remove.
			_events			= new ObservableCollection<AnimationEventViewModel>();
			_eventsReadOnly	= new ReadOnlyObservableCollection<AnimationEventViewModel>(_events);

			// Populate events based on type.
			foreach (var e in _model.Events)
			{
				var evm = new AnimationEventViewModel(e, this);
				_events.Add(evm);
			}

			AddResourceEventCommand = new DelegateCommand(ExecuteAddResourceEvent);
		}

		#region Properties

		private bool _selected;
		private AnimationTakeViewModel _owner;
		private AnimationEventTrack _model;
		private ObservableCollection<AnimationEventViewModel> _events;
		private ReadOnlyObservableCollection<AnimationEventViewModel> _eventsReadOnly;


		#endregion

		#region Callbacks

		/// <summary>
		/// Expects a tuple of event-type display name and resource. The first allowed resource
		/// whose event type has that name is used; the new event starts at the take's current time
		/// as a fraction of its duration, e.g. time 1.5 of 3.0 gives 0.5, is selected, and its
		/// matching resource property receives the resource.
		/// </summary>
		private void ExecuteAddResourceEvent(object parameter)
		{
			// Clearing first leaves the new event as the only selection.
			_owner.ClearSelection();

			var tuple = parameter as Tuple<string, ResourceID>;

			var allowedResource = _model.TrackType.AllowedResources.First(re => re.EventType.DisplayName == tuple.Item1);
			if (allowedResource != null)
			{
				var c = _owner.CurrentTime / _owner.Duration;
				var e = AddEvent(allowedResource.EventType, c, 0.0);

				UndoContext.AddOperation(new UndoAddEventOperation(this, e));

				if (e != null)
				{
					e.IsSelected = true;

					var prop = e.Model.Properties.Find(ap => ap.Name == allowedResource.PropertyDefinition.Name);
					if (prop != null)
					{
						prop.Value = tuple.Item2;
					}
				}
			}
		}

		#endregion


		#region Data Properties

		public AnimationTakeViewModel				Take { get { return _owner; } }
		public string								DisplayName { get { return _model.TrackType.DisplayName; } }

		public bool IsSelected
		{
			get	{ return _selected; }
			set
			{
				if (_selected != value)
				{
					_selected = value;
					RaisePropertyChanged("IsSelected");
				}
			}
		}

		public IReadOnlyList<AnimationEventType> AllowedEventTypes { get { return _model.TrackType.AllowedEventTypes; } }

		public IReadOnlyList<AnimationEventTrackShortcut> Shortcuts { get { return _model.TrackType.Shortcuts; } }

		public IReadOnlyList<AnimationEventTrackAllowedResources> AllowedResources { get { return _model.TrackType.AllowedResources; } }

		public List<string> AllowedResourceExtensions
		{
			get
			{
				List<string> result = new List<string>();

				// Duplicates are dropped while first-seen order is kept, e.g. wav, wav, ogg yields
				// wav, ogg; AllowedResourceEventTypes does the same for display names.
				foreach (var res in _model.TrackType.AllowedResources)
				{
					// only add extension to result if it doesn't exist in the list already
					if (!result.Contains(res.Extension))
					{
						result.Add(res.Extension);
					}
				}

				return result;
			}
		}

		public List<string> AllowedResourceEventTypes
		{
			get
			{
				List<String> result = new List<string>();

				foreach (var res in _model.TrackType.AllowedResources)
				{
					if (!result.Contains(res.EventType.DisplayName))
					{
						result.Add(res.EventType.DisplayName);
					}
				}

				return result;
			}

		}


		public ReadOnlyObservableCollection<AnimationEventViewModel>	Events { get { return _eventsReadOnly; } }
		public AnimationEventTrack										Model { get { return _model; } }

		#endregion

		public AnimationEventViewModel AddEvent(AnimationEventType type, double startFraction, double duration = 0.0)
		{
			var e = new AnimationEventViewModel(_model.AddEvent(type, startFraction, duration), this);
			_events.Add(e);

			return e;
		}

		public AnimationEventViewModel AddEvent(AnimationEvent animationEvent)
		{
			var e = new AnimationEventViewModel(_model.AddEvent(animationEvent), this);
			_events.Add(e);

			return e;
		}

		/// <summary>
		/// Puts back an event view model removed from this track, reusing the same instance so
		/// existing references stay valid; throws when it belongs to another track or is already
		/// listed.
		/// </summary>
		internal void ReAddEvent(AnimationEventViewModel evm)
		{
			if (evm.Track != this || _events.Contains(evm))
			{
				throw new InvalidOperationException("Invalid event to readd");
			}

			_model.AddEvent(evm.Model);
			_events.Add(evm);
		}

		public bool CanDeleteEvent(AnimationEventViewModel evm)
		{
			return _model.CanDeleteEvent(evm.Model);
		}

		public void DeleteEvent(AnimationEventViewModel evm)
		{
			if (!_events.Contains(evm))
			{
				throw new InvalidOperationException("Invalid event to delete");
			}

			// Deselected before removal so selection listeners do not keep a removed event; events
			// not in this track throw above.
			if (evm.IsSelected == true)
			{
				evm.IsSelected = false;
			}

			_model.DeleteEvent(evm.Model);
			_events.Remove(evm);
		}
	}

}
