/*
 * Describes a required event whose type is stored in JSON by name and resolved to an
 * AnimationEventType once loading ends. The model service is imported in the constructor, before
 * Json.NET fills the fields, so it is ready when OnDeserialized runs. All three values are
 * read-only and are set only by deserialization.
 */
using RENNOTIX.ComponentModel.Composition;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// An event a track definition must always contain, with the start and duration it is added
    /// with when missing.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationRequiredEventDefinition
    {
        [Import]
        private AnimationModelService _modelService;

        private AnimationEventType _eventType;

        [JsonProperty(PropertyName = "EventType")]
        private String _serializedEventType;

        [JsonProperty(PropertyName = "DefaultStartFraction")]
        private double _defaultStartFraction;

        [JsonProperty(PropertyName = "DefaultDuration")]
        private double _defaultDuration;

        public AnimationRequiredEventDefinition()
        {
            // Fills _modelService, which OnDeserialized needs to resolve the event type name.
            CompositionHost.Container.SatisfyImportsOnce(this);
        }

        public AnimationEventType EventType
        {
            get { return _eventType; }
        }

        public double DefaultStartFraction
        {
            get { return _defaultStartFraction; }
        }

        public double DefaultDuration
        {
            get { return _defaultDuration; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The match is exact and case-sensitive, and the first type with that name wins.
            _eventType = _modelService.AnimationEventTypes.FirstOrDefault(et => et.Name == _serializedEventType);
            if (_eventType == null)
            {
                throw new SerializationException(String.Format("Event type '{0}' not defined!", _serializedEventType));
            }
        }
    }
}
