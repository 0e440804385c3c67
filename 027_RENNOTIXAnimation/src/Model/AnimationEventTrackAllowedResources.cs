/*
 * Describes a kind of resource that a track type accepts: a file extension tied to an event type
 * and to one of that type's property definitions. The event type and the property are stored by
 * name and resolved through the imported model service once loading finishes, so event types must
 * already be registered there.
 */
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Windows;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationEventTrackAllowedResources
    {
        [Import]
        private AnimationModelService _modelService;

        [JsonProperty(PropertyName = "Extension")]
        private String _extension;

        [JsonProperty(PropertyName = "EventType")]
        private String _serializedEventType;

        private AnimationEventType _eventType;

        [JsonProperty(PropertyName = "PropertyName")]
        private String _serializedPropertyName;

        private AnimationPropertyDefinition _propertyDefinition;

        /// <summary>
        /// Imports are satisfied here because OnDeserialized needs the model service.
        /// </summary>
        public AnimationEventTrackAllowedResources()
        {
            CompositionHost.Container.SatisfyImportsOnce(this);
        }

        public String Extension
        {
            get { return _extension; }
        }

        public AnimationEventType EventType
        {
            get { return _eventType; }
        }

        public AnimationPropertyDefinition PropertyDefinition
        {
            get { return _propertyDefinition; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A missing or whitespace-only extension is rejected before any lookup is made.
            if (String.IsNullOrWhiteSpace(_extension))
            {
                throw new SerializationException("Track allowed resources has no key!");
            }

            _eventType = _modelService.AnimationEventTypes.First(et => et.Name == _serializedEventType);

            if (_eventType == null)
            {
                throw new SerializationException("Track allowed resources event type does not exist!");
            }

            // The property is looked up only among the resolved event type's definitions, so the
            // stored name must belong to that type.
            _propertyDefinition = _eventType.PropertyDefinitions.First(et => et.Name == _serializedPropertyName);

            if (_propertyDefinition == null)
            {
                throw new SerializationException("Track allowed resources event type does not have the property name!");
            }
        }
    }
}
