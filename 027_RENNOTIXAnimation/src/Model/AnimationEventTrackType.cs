/*
 * Defines a kind of event track loaded from JSON: its names, description, sort key, sync flag, the
 * event types its tracks accept, and its shortcuts and accepted resources. After loading, allowed
 * event names are resolved through the imported model service, so event types must be registered
 * before track types are read. Shortcuts and resources are child objects that resolve their own
 * event types while loading. This type then checks that each of them refers to an allowed event
 * type.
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
    public class AnimationEventTrackType
    {
        [Import]
        private AnimationModelService _modelService;

        [Import]
        private LogService _logService;

        [JsonProperty(PropertyName = "Name")]
        private String _name;

        [JsonProperty(PropertyName = "DisplayName")]
        private String _displayName;

        [JsonProperty(PropertyName = "RuntimeName")]
        private String _runtimeName;

        [JsonProperty(PropertyName = "Description")]
        private String _description;

        [JsonProperty(PropertyName = "IsSyncTrack")]
        private bool _isSyncTrack;

        [JsonProperty(PropertyName = "SortKey")]
        private int _sortKey;

        [JsonProperty(PropertyName = "AllowedEvents")]
        private List<String> _serializedEventTypes;

        /// <summary>
        /// Resolved from _serializedEventTypes in OnDeserialized and null until then.
        /// </summary>
        private List<AnimationEventType> _allowedEventTypes;

        [JsonProperty(PropertyName = "Shortcuts")]
        private List<AnimationEventTrackShortcut> _shortcuts;

        [JsonProperty(PropertyName = "AllowedResources")]
        private List<AnimationEventTrackAllowedResources> _allowedResources;

        /// <summary>
        /// The description defaults to a placeholder and the lists start empty; JSON values replace
        /// them when present.
        /// </summary>
        public AnimationEventTrackType()
        {
            CompositionHost.Container.SatisfyImportsOnce(this);
            _description = "(No description)";
            _shortcuts = new List<AnimationEventTrackShortcut>();
            _allowedResources = new List<AnimationEventTrackAllowedResources>();
        }

        public String Name
        {
            get { return _name; }
        }

        public String DisplayName
        {
            get { return _displayName; }
        }

        public String RuntimeName
        {
            get { return _runtimeName; }
        }

        public String Description
        {
            get { return _description; }
        }

        public bool IsSyncTrack
        {
            get { return _isSyncTrack; }
        }

        public int SortKey
        {
            get { return _sortKey; }
        }

        public IReadOnlyList<AnimationEventType> AllowedEventTypes
        {
            get { return _allowedEventTypes; }
        }

        public IReadOnlyList<AnimationEventTrackShortcut> Shortcuts
        {
            get { return _shortcuts; }
        }

        public IReadOnlyList<AnimationEventTrackAllowedResources> AllowedResources
        {
            get { return _allowedResources; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Name is the only mandatory field, and DisplayName and RuntimeName fall back to it.
            // Example: {Name: "Foot"} gives all three as Foot.
            if (_name == null)
            {
                throw new SerializationException("No name!");
            }

            if (_displayName == null)
            {
                _displayName = _name;
            }

            if (_runtimeName == null)
            {
                _runtimeName = _name;
            }

            _allowedEventTypes = new List<AnimationEventType>();
            AnimationEventType type;

            // A missing AllowedEvents list gives no allowed types. Unknown names are logged and
            // skipped rather than failing the load.
            foreach (var eventTypeName in _serializedEventTypes ?? Enumerable.Empty<String>())
            {
                type = _modelService.AnimationEventTypes.FirstOrDefault(et => et.Name == eventTypeName);

                if (type != null)
                {
                    _allowedEventTypes.Add(type);
                }
                else
                {
                    _logService.LogMessage("INVALID EVENT TYPE IN LIST OF ALLOWED EVENT TYPES: " + eventTypeName);
                }
            }

            // Event types are matched by EventId, not by reference. A shortcut whose event type is
            // not in the allowed list fails the whole track type with a SerializationException,
            // and allowed resources below follow the same rule.
            foreach (var shortcut in _shortcuts)
            {
                if (_allowedEventTypes.FindIndex(et => et.EventId == shortcut.EventType.EventId) == -1)
                {
                    throw new SerializationException("Track shortcut event type not allowed in track!");
                }
            }

            foreach (var resource in _allowedResources)
            {
                if (_allowedEventTypes.FindIndex(et => et.EventId == resource.EventType.EventId) == -1)
                {
                    throw new SerializationException("Track allowed resource event type not allowed in track!");
                }
            }
        }
    }
}
