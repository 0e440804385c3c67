/*
 * Describes a take type read from JSON: a name, a display name, event track definitions, and an
 * engine data type from which property definitions are derived. After reading, a name is required,
 * and the display name falls back to it. Property definitions are never serialized. They come from
 * the model service when an engine data type is given; otherwise the empty list made by the
 * constructor stays.
 */
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AnimationTakeType
    {
        [Import]
        private AnimationModelService _modelService;

        [JsonProperty(PropertyName = "Name")]
        private string _name;

        [JsonProperty(PropertyName = "DisplayName")]
        private string _displayName;

        [JsonProperty(PropertyName = "EngineDataType")]
        private ResourceID _engineDataType;

        [JsonProperty(PropertyName = "EventTracks")]
        private List<AnimationEventTrackDefinition> _eventTrackDefinitions;

        /// <summary>
        /// Not serialized. It is filled in OnDeserialized from the engine data type.
        /// </summary>
        private List<AnimationPropertyDefinition> _propertyDefinitions;

        public AnimationTakeType()
        {
            // Imports come first so that _modelService is set by the time OnDeserialized runs.
            CompositionHost.Container.SatisfyImportsOnce(this);

            _propertyDefinitions = new List<AnimationPropertyDefinition>();
            _eventTrackDefinitions = new List<AnimationEventTrackDefinition>();
        }

        public string Name { get { return _name; } }
        public string DisplayName { get { return _displayName; } }
        public IReadOnlyList<AnimationPropertyDefinition> PropertyDefinitions { get { return _propertyDefinitions; } }
        public IList<AnimationEventTrackDefinition> EventTrackDefinitions { get { return _eventTrackDefinitions; } }

        public override string ToString()
        {
            return _displayName;
        }
        [global::System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if(_name == null)
                throw new SerializationException("No name?!");

            // Example: a JSON object with only a name gets that name as display name, which
            // ToString then shows.
            if(_displayName == null)
                _displayName = _name;

            if(_engineDataType != null)
                _propertyDefinitions = _modelService.GetPropertyDefintionsFromEngineType(_engineDataType);
        }
    }
}
