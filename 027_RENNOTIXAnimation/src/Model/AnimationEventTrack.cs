/*
 * Holds the events of one animation track and keeps them consistent with the track's definition.
 * Required event types are created with default timing, and events whose type the track type
 * disallows are set aside instead of being lost. The track type is stored in JSON by name and
 * resolved through the model service after loading. The definition is not serialized and is
 * supplied through UpdateDefinition, which also restores set-aside events that fit again.
 * CanDeleteEvent reads the definition, so the track needs one before it is called.
 */
using RENNOTIX.ComponentModel.Composition;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationEventTrack
    {
        [Import]
        private AnimationModelService _modelService;

        private AnimationEventTrackDefinition _def;

        private AnimationEventTrackType _type;

        [JsonProperty(PropertyName = "TrackType")]
        private String _serializedTrackType;

        [JsonProperty(PropertyName = "Events")]
        private List<AnimationEvent> _events;

        /// <summary>
        /// Events taken off the track because their type is not allowed; they are kept so that a
        /// later definition can bring them back.
        /// </summary>
        private List<AnimationEvent> _invalidEvents;

        /// <summary>
        /// With a null definition, no track type or required events are set up here; for loaded
        /// tracks, OnDeserialized fills in the type.
        /// </summary>
        public AnimationEventTrack(AnimationEventTrackDefinition def)
        {
            CompositionHost.Container.SatisfyImportsOnce(this);

            _events = new List<AnimationEvent>();
            _invalidEvents = new List<AnimationEvent>();
            _def = def;

            if (_def != null)
            {
                _type = _def.TrackType;
                UpdateModel();
            }
        }

        public AnimationEventTrackDefinition Definition
        {
            get { return _def; }
        }

        public AnimationEventTrackType TrackType
        {
            get { return _type; }
        }

        public IReadOnlyList<AnimationEvent> Events
        {
            get { return _events; }
        }

        public bool CanAddEvent(AnimationEventType type)
        {
            // Requires TrackType, which is only set by the constructor with a non-null definition,
            // by UpdateDefinition or after deserialization.
            return TrackType.AllowedEventTypes.Contains(type);
        }

        public AnimationEvent AddEvent(AnimationEventType type, double startFraction, double duration = 0)
        {
            if (!CanAddEvent(type))
            {
                throw new InvalidOperationException("Cannot add event!");
            }

            var e = new AnimationEvent(type, startFraction, duration);
            _events.Add(e);
            return e;
        }

        /// <summary>
        /// Adds the given event with no CanAddEvent check; a later UpdateDefinition sets it aside
        /// if its type is not allowed.
        /// </summary>
        public AnimationEvent AddEvent(AnimationEvent e)
        {
            _events.Add(e);
            return e;
        }

        /// <summary>
        /// An event of a type that the definition requires can be removed only while another event
        /// of that type stays. Example: with two events of a required type, one can be deleted but
        /// not the last.
        /// </summary>
        public bool CanDeleteEvent(AnimationEvent e)
        {
            if (!_events.Contains(e))
            {
                return false;
            }

            var required_event_count = _def.RequiredEvents.Count(r => r.EventType == e.EventType);

            if (required_event_count > 0)
            {
                return (_events.Count(i => i.EventType == e.EventType) > 1);
            }

            return true;
        }

        /// <summary>
        /// Uses the same check as DeleteEvent, but reports a refusal by returning false instead of
        /// throwing.
        /// </summary>
        public bool TryDeleteEvent(AnimationEvent e)
        {
            if (CanDeleteEvent(e))
            {
                DeleteEvent(e);
                return true;
            }

            return false;
        }

        public void DeleteEvent(AnimationEvent e)
        {
            if (!CanDeleteEvent(e))
            {
                throw new InvalidOperationException("Cannot delete event!");
            }

            _events.Remove(e);
        }

        internal void UpdateDefinition(AnimationEventTrackDefinition def)
        {
            _def = def;
            _type = def.TrackType;
            UpdateModel();
        }

        private void UpdateModel()
        {
            // This uses the new definition's track type, which UpdateDefinition also stores in
            // _type.
            var invalid_events_now_fit_the_track = _invalidEvents.Where(e => _def.TrackType.AllowedEventTypes.Contains(e.EventType)).ToList();
            _invalidEvents = _invalidEvents.Except(invalid_events_now_fit_the_track).ToList();
            _events.AddRange(invalid_events_now_fit_the_track);

            AnimationEvent evnt;

            // This runs after the restore, so a restored event of a required type counts as
            // present and no duplicate is made. AddEvent checks CanAddEvent, so a required type
            // that the track type disallows throws InvalidOperationException.
            foreach (var requiredEventDef in _def.RequiredEvents)
            {
                evnt = _events.FirstOrDefault(e => e.EventType == requiredEventDef.EventType);

                if (evnt == null)
                {
                    // Events without duration get 0, whatever DefaultDuration holds.
                    if (requiredEventDef.EventType.HasDuration)
                    {
                        AddEvent(requiredEventDef.EventType, requiredEventDef.DefaultStartFraction, requiredEventDef.DefaultDuration);
                    }
                    else
                    {
                        AddEvent(requiredEventDef.EventType, requiredEventDef.DefaultStartFraction, 0);
                    }
                }
            }

            // Filtering last sets aside every disallowed event, including ones added directly or
            // loaded from JSON.
            var invalid_events_on_the_track = _events.Where(e => !_def.TrackType.AllowedEventTypes.Contains(e.EventType)).ToList();
            _events = _events.Except(invalid_events_on_the_track).ToList();
            _invalidEvents.AddRange(invalid_events_on_the_track);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            _serializedTrackType = _type.Name;
        }

        /// <summary>
        /// Throws SerializationException if no track type with the stored name is registered in the
        /// model service.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _type = _modelService.AnimationEventTrackTypes.FirstOrDefault(tt => tt.Name == _serializedTrackType);
            if (_type == null)
            {
                throw new SerializationException(String.Format("Track type '{0}' not defined!", _serializedTrackType));
            }
        }
    }
}
