/*
 * Presents one animation event to the timeline and property grid. Start and duration are fractions
 * of the take's length; their setters round to six decimals, clamp to [0, 1], ignore changes of
 * 1e-05 or less and record undo operations that target the Internal setters. Frame properties
 * convert through the take's duration and frame rate. DisplayName builds the label from the event
 * type, the user's property-event-name setting and an optional display property, while
 * DragFraction holds a separate position used during dragging.
 */
using RENNOTIX.Windows.MVVM;
using RENNOTIX.Animation.Model;
using System.ComponentModel;
using System;
using RENNOTIX.Tools.G2Utility;
using System.ComponentModel.Composition;
using RENNOTIX.ComponentModel.Composition;
using ActiproSoftware.Windows.Controls.PropertyGrid;
using RENNOTIX.Windows.Undo;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace RENNOTIX.Apps.AnimationTool2.ViewModels
{
	public class AnimationEventViewModel : BaseViewModel
	{
		[Import] private ApplicationService _applicationService;

		public AnimationEventViewModel(AnimationEvent model, AnimationEventTrackViewModel owner) : base(owner)
		{
			// Imports are satisfied here so _applicationService is set before DisplayName reads
			// user settings.
			CompositionHost.Container.SatisfyImportsOnce(this);

			_model = model;
			_owner = owner;
		}

		#region Data properties
		
		public string						DisplayName
        {
            get
            {
                // Non-modernized animations may contain events that contain empty or default display names.
                // Better assume that the encoded name is correct in such situations.
                // The modern animations must be re-exported in order to contain indexed animation property names.
                if (_model.EventType.Name.StartsWith("_Legacy"))
                {
                    var eventIDProperty = _model.Properties.FirstOrDefault(p => p.Name == "m_nEventID");

                    return (eventIDProperty != null && eventIDProperty.Value != null) ? eventIDProperty.Value.ToString() : "0";
                }

                if (!_applicationService.UserSettings.PropertyEventNames)
                {
                    return _model.DisplayName;
                }

                var name = _model.DisplayName; // default display name

                var eventType = _model.EventType;
                var propName = eventType.DisplayPropertyName;
                // With the setting on, the label adds the value of the property the event type
                // names for display; without that name or a matching property the default name is
                // returned.
                if (!String.IsNullOrWhiteSpace(propName))
                {
                    // find specified animation property in event
                    var property = _model.Properties.Find(animationProperty => animationProperty.Name == propName);
                    if (property != null)
                    {
                        // get animation property string
                        string propertyString = property.Value as string;
                        if (propertyString == null)
                        {
                            // can still be a ResourceID so try that
                            var propertyResourceID = property.Value as ResourceID;
                            if (propertyResourceID != null)
                            {
                                propertyString = propertyResourceID.DisplayName;
                                if (!String.IsNullOrWhiteSpace(propertyString))
                                {
                                    propertyString = propertyString.Replace("." + propertyResourceID.Extension, "");
                                }

                            }
                            else
                            {
                                // it's null too, so take the default value from the animation property definition
                                var property_def = eventType.PropertyDefinitions.First(animationPropertyDefinition => animationPropertyDefinition.Name == propName);
                                if (property_def != null)
                                {
                                    propertyString = property_def.DefaultValue as string;
                                }
                            }
                        }

                        if (!String.IsNullOrWhiteSpace(propertyString))
                        {
                            // Matches of the type's filter pattern are removed and the result is
                            // appended as "Name: value", e.g. Sound and step_01 give "Sound:
                            // step_01"; with HideDisplayName the label is the value alone.
                            var propString = Regex.Replace(propertyString, eventType.DisplayPropertyFilterPattern, "");
                            var separator = ": ";
                            var trailing = "";

                            if (eventType.HideDisplayName)
                            {
                                // if the entire display name needs to be overridden, just use the property
                                name = "";
                                separator = "";
                                trailing = "";
                            }

                            name = name + separator + propString + trailing;

                        }
                    }
                }

                return name;
            }
        }
		public AnimationEventTrackViewModel Track					{ get { return _owner; } }

		private bool _selected;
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

		[Browsable(false)]
		public  bool                        HasDuration { get { return _model.HasDuration; } }

		private double						_dragFraction;
		[DisplayName("Drag fraction")]
		[Description("The fraction of the animation where the event is currently dragged to")]
		[Category("General")]
		public double						DragFraction
		{
			get
			{
				return _dragFraction;
			}

			set
			{
				var oldFraction = _dragFraction;
				// Round to 6 decimal points and clamp to [0, 1]
				var newFraction = G2Math.Clamp(Math.Round(value, 6), 0.0, 1.0);
				if (Math.Abs(oldFraction - newFraction) > 1e-05)
				{
					_dragFraction = value;
					RaisePropertyChanged("DragFraction");
				}
			}
		}

		[Description("The fraction of the animation where the event is triggered (or starts for duration events)")]
		[Category("General")]
		[DisplayName("Start fraction")]
		public double						StartFraction
		{
			get
            {
                return _model.StartFraction;
            }

            set
            {
                var oldFraction = _model.StartFraction;
                // Round to 6 decimal points and clamp to [0, 1]
                var newFraction = G2Math.Clamp(Math.Round(value, 6), 0.0, 1.0);
                // Values are rounded to six decimals and clamped, so 1.2 becomes 1.0; a change
                // applies only when it moves the value by more than 1e-05, so 0.25 to 0.250004 is
                // ignored.
                if (Math.Abs(oldFraction - newFraction) > 1e-05)
                {
                    UndoTransaction transaction = null;
                    // When an outer UndoViewModelChangeTransaction is open the operation joins it;
                    // otherwise a transaction is opened and closed around this single change.
                    if (!(UndoContext.InnerTransaction is UndoViewModelChangeTransaction))
                    {
                        transaction = new UndoViewModelChangeTransaction(this, "Changed start fraction to " + newFraction);
                        UndoContext.BeginTransaction(transaction);
                    }

                    StartFractionInternal = newFraction;
                    UndoContext.AddOperation(new UndoViewModelPropertyChanged("Changed start fraction to " + newFraction, this, "StartFractionInternal", oldFraction, newFraction));

                    if (transaction != null)
                        UndoContext.EndTransaction(transaction);

                    // StartFrame derives from StartFraction, so its binding is refreshed too.
                    RaisePropertyChanged("StartFrame");
                }
            }
		}
		/// <summary>
		/// Write-only setter named in the undo record with old and new values; it writes the model
		/// without rounding, clamping or undo recording, sets the drag position to the same value
		/// and raises StartFraction.
		/// </summary>
		public double StartFractionInternal
		{
			set
			{
				_dragFraction = value;
				_model.StartFraction = value;
				RaisePropertyChanged("StartFraction");
			}
		}

        [Description("The start of the event expressed as a frames based on the exported fps/duration info")]
        [Category("General")]
        [DisplayName("Start frame")]
        public double						StartFrame
        {
            get
            {
                // Fraction times take duration times frame rate, rounded to three decimals: 0.5
                // with duration 2 and 30 fps gives 30. The setter reverses this, so 15 gives 15 /
                // 60 = 0.25, which then passes through StartFraction's rounding and undo.
                return Math.Round(StartFraction * _owner.Take.Duration * _owner.Take.FramesPerSecond, 3);
            }
            set
            {
                this.StartFraction = Math.Round(value, 3) / (_owner.Take.Duration * _owner.Take.FramesPerSecond);
            }
        }

		[Category("General")]
		[DisplayName("Duration")]
		[Description("The duration of the event expressed as a fraction of the animation duration")]
		public double						Duration
		{
			get
            {
                return _model.Duration;
            }

			set
            {
                var oldFraction = _model.Duration;
                // Round to 6 decimal points and clamp to [0, 1]
                var newFraction = G2Math.Clamp(Math.Round(value, 6), 0.0, 1.0);
                // Same rounding, clamping, threshold and undo handling as StartFraction;
                // DurationFrames is refreshed afterwards because it derives from Duration.
                if (Math.Abs(oldFraction - newFraction) > 1e-05)
                {
                    UndoTransaction transaction = null;
                    if (!(UndoContext.InnerTransaction is UndoViewModelChangeTransaction))
                    {
                        transaction = new UndoViewModelChangeTransaction(this, "Changed duration to " + newFraction);
                        UndoContext.BeginTransaction(transaction);
                    }

                    DurationInternal = newFraction;
                    UndoContext.AddOperation(new UndoViewModelPropertyChanged("Changed duration to " + newFraction, this, "DurationInternal", oldFraction, newFraction));

                    if (transaction != null)
                        UndoContext.EndTransaction(transaction);

                    RaisePropertyChanged("DurationFrames");
                }
            }
		}
		/// <summary>
		/// Counterpart of StartFractionInternal for undo records; writes the model duration
		/// directly and raises Duration.
		/// </summary>
		public double DurationInternal
		{
			set
			{
				_model.Duration = value;
				RaisePropertyChanged("Duration");
			}
		}

        [DisplayName("Duration (frames)")]
        [Category("General")]
        [Description("The duration of the event expressed as a frames based on the exported fps/duration info")]
        public double DurationFrames
        {
            get
            {
                return Math.Round(Duration * _owner.Take.Duration * _owner.Take.FramesPerSecond, 3);
            }
            set
            {
                // Frames are rounded to a whole number before conversion, e.g. 7.6 frames with
                // duration 2 and 30 fps becomes 8 / 60, about 0.1333.
                this.Duration = Math.Round(value) / (_owner.Take.Duration * _owner.Take.FramesPerSecond);
            }
        }

        [Category("General")]
		[Description("The unique ID of the event that identifies the event internally")]
		[DisplayName("Event ID")]
		public int EventId { get { return _model.EventType.EventId; } }

		public AnimationEvent				Model { get { return _model; } }


        internal void OnLegacyPropertyTypeChanged()
        {
            // we don't want to update the whole list, only this item has changed
            RaisePropertyChanged("DisplayName");
        }

        /// <summary>
        /// The document calls this on every event when event-name display options change, so labels
        /// are recomputed.
        /// </summary>
        public void OnDisplayNameOptionsChanged()
        {
            RaisePropertyChanged("DisplayName");
        }


        #endregion

        #region Member fields

        private AnimationEvent _model;
		private AnimationEventTrackViewModel _owner;

		#endregion
	}
}
