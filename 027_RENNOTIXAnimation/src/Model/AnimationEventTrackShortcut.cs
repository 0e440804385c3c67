/*
 * Describes a preset that a track type offers: a key bound to an event type, one of its properties
 * and a value for that property. The event type and property are stored by name and the value as a
 * string. After loading, they are resolved through the model service and the value is converted by
 * the property definition. A blank key or a value that converts to null fails the load.
 */
using RENNOTIX.ComponentModel.Composition;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationEventTrackShortcut
    {
        [Import]
        private AnimationModelService _modelService;

        [JsonProperty(PropertyName = "Key")]
        private String _key;

        [JsonProperty(PropertyName = "EventType")]
        private String _serializedEventType;

        private AnimationEventType _eventType;

        [JsonProperty(PropertyName = "PropertyName")]
        private String _serializedPropertyName;

        private AnimationPropertyDefinition _propertyDefinition;

        [JsonProperty(PropertyName = "PropertyValue")]
        private String _serializedPropertyValue;

        /// <summary>
        /// Holds the typed value produced by ConvertValue; DisplayName calls ToString on it.
        /// </summary>
        private object _propertyValue;

        public AnimationEventTrackShortcut()
        {
            CompositionHost.Container.SatisfyImportsOnce(this);
        }

        public string DisplayName
        {
            // Every underscore is doubled. Example: event type Sound, property Clip and value
            // step_1 give "Sound: Clip - step__1".
            get { return (_eventType.DisplayName + ": " + _propertyDefinition.DisplayName + " - " + _propertyValue.ToString()).Replace("_", "__"); }
        }

        public String Key
        {
            get { return _key; }
        }

        public AnimationEventType EventType
        {
            get { return _eventType; }
        }

        public AnimationPropertyDefinition PropertyDefinition
        {
            get { return _propertyDefinition; }
        }

        public object PropertyValue
        {
            get { return _propertyValue; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (String.IsNullOrWhiteSpace(_key))
            {
                throw new SerializationException("Track shortcut has no key!");
            }

            _eventType = _modelService.AnimationEventTypes.First(et => et.Name == _serializedEventType);

            if (_eventType == null)
            {
                throw new SerializationException("Track shortcut event type does not exist!");
            }

            _propertyDefinition = _eventType.PropertyDefinitions.First(et => et.Name == _serializedPropertyName);

            if (_propertyDefinition == null)
            {
                throw new SerializationException("Track shortcut event type does not have the property name!");
            }

            // The raw string goes through the property definition's conversion and a null result
            // is rejected, so a loaded shortcut always has a non-null PropertyValue.
            _propertyValue = _propertyDefinition.ConvertValue(_serializedPropertyValue);

            if (_propertyValue == null)
            {
                throw new SerializationException("Track shortcut event type property does not allow the selected property value!");
            }
        }
    }
}
