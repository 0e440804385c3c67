/*
 * Describes one kind of animation event that is read from JSON. Json.NET fills the opted-in
 * private fields, and the constructor supplies defaults for any fields the JSON leaves out. The
 * OnDeserialized hook then checks the name and asks the imported model service for the member
 * definitions of the engine data type. Every property is read-only, so after deserialization only
 * the contents of the PropertyDefinitions list can still change.
 */
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationEventType
    {
        /// <summary>
        /// Filled by SatisfyImportsOnce in the constructor, which must run before OnDeserialized
        /// uses it.
        /// </summary>
        [Import]
        private AnimationModelService _modelService = null;

        [JsonProperty(PropertyName = "Name")]
        private string _name;

        [JsonProperty(PropertyName = "DisplayName")]
        private string _displayName;

        [JsonProperty(PropertyName = "Description")]
        private string _description;

        [JsonProperty(PropertyName = "HideDisplayName")]
        private bool _hideDisplayName;

        [JsonProperty(PropertyName = "DisplayPropertyName")]
        private string _displayPropertyName;

        [JsonProperty(PropertyName = "DisplayPropertyFilterPattern")]
        private string _displayPropertyFilterPattern;

        [JsonProperty(PropertyName = "HasDuration")]
        private bool _hasDuration;

        [JsonProperty(PropertyName = "EventID")]
        private int _eventId;

        [JsonProperty(PropertyName = "ConsumerID")]
        private string _consumerId;

        [JsonProperty(PropertyName = "EngineDataType")]
        private ResourceID _engineDataType;
        
        // Not serialized properties are initialized dynamically
        private List<AnimationPropertyDefinition> _propertyDefinitions;

        /// <summary>
        /// Json.NET calls this constructor before it writes the JSON values, so Description stays
        /// "(No description)" and the filter pattern stays empty when the JSON omits them.
        /// </summary>
        public AnimationEventType()
        {
            // Get model service
            ComponentModel.Composition.CompositionHost.Container.SatisfyImportsOnce(this);

            _description = "(No description)";
            _displayPropertyFilterPattern = "";
            // This empty list stays in place when there is no engine data type or when its
            // definitions cannot be built.
            _propertyDefinitions = new List<AnimationPropertyDefinition>();
        }

        // Public API
        public string Name
        {
            get { return _name; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string Description
        {
            get { return _description; }
        }

        public bool HideDisplayName
        {
            get { return _hideDisplayName; }
        }

        public string DisplayPropertyName
        {
            get { return _displayPropertyName; }
        }

        public string DisplayPropertyFilterPattern
        {
            get { return _displayPropertyFilterPattern; }
        }

        public string ConsumerId
        {
            get { return _consumerId; }
        }

        public bool HasDuration
        {
            get { return _hasDuration; }
        }

        public int EventId
        {
            get { return _eventId; }
        }

        public ResourceID EngineDataType
        {
            get { return _engineDataType; }
        }

        public IList<AnimationPropertyDefinition> PropertyDefinitions
        {
            get { return _propertyDefinitions; }
        }

        // Private Helpers 
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (_name == null)
            {
                // The name is required; the exception leaves the deserializing call, so the whole
                // read that contains this event type fails.
                throw new SerializationException("Name missing on event type!");
            }

            if (_displayName == null)
            {
                // A missing display name falls back to Name.
                _displayName = _name;
            }

            // Get the properties based on the specified engine type
            if (_engineDataType != null)
            {
                // The service caches these lists per engine type, so event types with the same
                // engine type share one list object. A null result, from a type that cannot be
                // loaded or is not a structure, keeps the empty list.
                List<AnimationPropertyDefinition> properties =  _modelService.GetPropertyDefintionsFromEngineType(_engineDataType);

                if (properties != null)
                {
                    _propertyDefinitions = properties;
                }
            }
        }
    }
}
