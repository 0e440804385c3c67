/*
 * Models one timed event on an animation track: its event type, start fraction, optional duration
 * and a property list kept in step with the type's property definitions. The type is stored in
 * JSON by name and resolved again through the imported model service after loading, so event types
 * must be registered there before events are read. Properties without a value are left out when
 * saving and come back as null placeholders after loading.
 */
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Windows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationEvent
    {
        [Import]
        private AnimationModelService _modelService;

        [Import]
        private LogService _logService;

        private AnimationEventType _type;

        [JsonProperty(PropertyName = "EventType")]
        private String _serializedEventTypeName;

        [JsonProperty(PropertyName = "StartFraction")]
        private double _startFraction;

        [JsonProperty(PropertyName = "Duration")]
        private double _duration;

        [JsonProperty(PropertyName = "Properties")]
        private List<AnimationProperty> _serializedProperties;

        private List<AnimationProperty> _properties;

        /// <summary>
        /// Imports are satisfied first because OnDeserialized later needs the model service and the
        /// log service. A null type skips the property sync here; for a loaded event,
        /// OnDeserialized resolves the type and syncs the properties then.
        /// </summary>
        public AnimationEvent(AnimationEventType type, double startFraction, double duration)
        {
            CompositionHost.Container.SatisfyImportsOnce(this);

            _type = type;
            _startFraction = startFraction;
            _duration = duration;
            _properties = new List<AnimationProperty>();

            if (_type != null)
            {
                UpdateModel();
            }
        }

        public AnimationEventType EventType
        {
            get { return _type; }
        }

        public string DisplayName
        {
            get { return _type.DisplayName; }
        }

        public bool HasDuration
        {
            get { return _type.HasDuration; }
        }

        public double StartFraction
        {
            get { return _startFraction; }
            set { _startFraction = value; }
        }

        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public List<AnimationProperty> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Adds a null-valued placeholder for each definition that has no property of that name, so
        /// every definition gets an entry and existing entries are kept. Example: with definitions
        /// A and B and only property A present, only B is added.
        /// </summary>
        private void UpdateModel()
        {
            foreach (var def in _type.PropertyDefinitions)
            {
                if (_properties.FirstOrDefault(p => p.Name == def.Name) == null)
                {
                    _properties.Add(new AnimationProperty(def.Name, null));
                }
            }
        }

        /// <summary>
        /// Writes the type name and only the properties with a non-null value into the JSON fields;
        /// OnSerialized then drops this temporary list.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            _serializedEventTypeName = _type.Name;
            _serializedProperties = this._properties.Where(p => (p.Value != null)).ToList();
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            _serializedProperties = null;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _type = _modelService.AnimationEventTypes.FirstOrDefault(t => t.Name == _serializedEventTypeName);

            if (_type == null)
            {
                throw new SerializationException(String.Format("Event type '{0}' not defined!", _serializedEventTypeName));
            }

            AnimationProperty property;

            // Only properties that match a definition are kept, after their raw JSON value is
            // converted through that definition. A failed conversion is logged and the property
            // dropped, and UpdateModel then refills it as a null placeholder.
            foreach (var def in _type.PropertyDefinitions)
            {
                property = _serializedProperties.FirstOrDefault(p => p.Name == def.Name);

                if (property != null)
                {
                    try
                    {
                        property.Value = def.ConvertValue(property.Value);
                        _properties.Add(property);
                    }
                    catch (Exception)
                    {
                        _logService.LogMessage("Could not deserialize/convert property: " + def.Name);
                    }
                }
            }

            var invalid_properties = _serializedProperties.Where(p => _type.PropertyDefinitions.FirstOrDefault(d => d.Name == p.Name) == null).ToList();

            if (invalid_properties.Count > 0)
            {
                _logService.LogMessage("Ignored old properties in file: " + String.Join(", ", invalid_properties.Select(p => p.Name)));
            }

            UpdateModel();
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize plus the member name, so a zero duration is left out of
        /// the JSON.
        /// </summary>
        public bool ShouldSerialize_duration()
        {
            return (_duration != 0.0);
        }
    }
}
