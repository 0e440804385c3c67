/*
 * Describes one take of an animation resource, whose properties and event tracks are reshaped to
 * fit its current AnimationTakeType. The constructor, a change of TakeType and JSON reading all
 * run UpdateModel. UpdateModel moves properties and tracks the type does not define into side
 * lists instead of dropping them, so switching back to a type that defines them restores them. The
 * log and model services come from the composition container in the constructor, before the take
 * types are read. On write, the type is stored by name and only properties that have a value are
 * kept. On read, the name is resolved, valid values are converted and defaults are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using System.ComponentModel.Composition;

using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Windows;

using Newtonsoft.Json;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AnimationTake
    {
        /// <summary>
        /// Set only through UpdateDuration and never serialized, as with _fps and _resourceID.
        /// </summary>
        private double _fps;
        private double _duration;
        private AnimationTakeType _takeType;

        [Import]
        private LogService _logService;

        [Import]
        private AnimationModelService _modelService;

        private ResourceID _resourceID;

        [JsonProperty(PropertyName = "Name")]
        private string _name;

        /// <summary>
        /// Written from _takeType.Name when serializing. On reading, it is looked up among the
        /// model service's take types.
        /// </summary>
        [JsonProperty(PropertyName = "TakeType")]
        private string _serializedTakeTypeName;

        /// <summary>
        /// Holds data only during a write, or after reading until OnDeserialized has used it.
        /// </summary>
        [JsonProperty(PropertyName = "Properties")]
        private List<AnimationProperty> _serializedProperties;

        private List<AnimationProperty> _properties; // current properties
        private List<AnimationProperty> _invalidProperties; // properties which could not be associated with current type

        /// <summary>
        /// Only tracks valid for the current type live here, so tracks parked in _invalidTracks are
        /// not written.
        /// </summary>
        [JsonProperty(PropertyName = "EventTracks")]
        private List<AnimationEventTrack> _tracks;

        /// <summary>
        /// Tracks whose type the current take type does not define. UpdateEventTracks restores them
        /// when a later type defines that track type again.
        /// </summary>
        private List<AnimationEventTrack> _invalidTracks;

        [JsonProperty(PropertyName = "FootstepsType")]
        private AnimationFootstepsType _footstepsType;
        [JsonProperty(PropertyName = "FootstepsMovementType")]
        private AnimationFootstepsMovementType _footstepsMovementType;
        [JsonProperty(PropertyName = "FootstepsLooping")]
        private bool _footstepsLooping;

        public AnimationTake(string name)
        {
            // Must come before the take type lookup below, which reads _modelService.
            CompositionHost.Container.SatisfyImportsOnce(this);

            _name = name;
            _properties = new List<AnimationProperty>();
            _invalidProperties = new List<AnimationProperty>();
            _tracks = new List<AnimationEventTrack>();
            _invalidTracks = new List<AnimationEventTrack>();

            _takeType = _modelService.AnimationTakeTypes[0]; // first takeType is the default one!
            // A new take thus starts with an empty property for each definition of the default
            // type and with each of that type's required tracks.
            UpdateModel();
        }

        public string Name
        {
            get { return _name; }
        }

        public ResourceID ResourceID
        {
            get { return _resourceID; }
        }

        public double FramesPerSecond
        {
            get { return _fps; }
        }

        public double Duration
        {
            get { return _duration; }
        }

        public AnimationTakeType TakeType
        {
            get { return _takeType; }
            set
            {
                // UpdateModel runs only on a real change. Assigning the same type again does not
                // recheck properties.
                if(_takeType != value)
                {
                    _takeType = value;
                    UpdateModel();
                }
            }
        }

        /// <summary>
        /// These footsteps values are stored and serialized as given, with no checks.
        /// </summary>
        public AnimationFootstepsType FootstepsType { get { return _footstepsType; } set { _footstepsType = value; } }
        public AnimationFootstepsMovementType FootstepsMovementType { get { return _footstepsMovementType; } set { _footstepsMovementType = value; } }
        public bool FootstepsLooping { get { return _footstepsLooping; } set { _footstepsLooping = value; } }

        /// <summary>
        /// Returns the list itself, not a copy.
        /// </summary>
        public List<AnimationProperty> Properties { get { return _properties; } }
        public IReadOnlyList<AnimationEventTrack> EventTracks { get { return _tracks; } }

        /// <summary>
        /// The type must be defined by the current take type, and each type may appear at most once
        /// per take. Example: a type with no definition throws, and adding it twice throws on the
        /// second call.
        /// </summary>
        public AnimationEventTrack AddEventTrack(AnimationEventTrackType type)
        {
            var trackDef = _takeType.EventTrackDefinitions.FirstOrDefault(d => d.TrackType == type);
            if(trackDef == null)
                throw new ArgumentException("Invalid event track type!");

            var track = _tracks.FirstOrDefault(t => t.TrackType == type);
            if(track != null)
                throw new ArgumentException("Track is already added!");

            track = new AnimationEventTrack(trackDef);
            _tracks.Add(track);

            return track;
        }

        /// <summary>
        /// Adds a track that already exists, after the same two checks as the overload above,
        /// without creating a new one.
        /// </summary>
        public void AddEventTrack(AnimationEventTrack track)
        {
            var trackDef = _takeType.EventTrackDefinitions.FirstOrDefault(d => d.TrackType == track.TrackType);
            if(trackDef == null)
                throw new ArgumentException("Definition not found?!");

            if(_tracks.FirstOrDefault(t => t.TrackType == track.TrackType) != null)
                throw new ArgumentException("Track is already added!");

            _tracks.Add(track);
        }

        /// <summary>
        /// Required tracks cannot be deleted. A track whose type has no definition throws
        /// ApplicationException rather than ArgumentException.
        /// </summary>
        public void DeleteEventTrack(AnimationEventTrack track)
        {
            if(!_tracks.Contains(track))
                throw new ArgumentException("Track is not defined for take!");

            AnimationEventTrackDefinition trackDef = _takeType.EventTrackDefinitions.FirstOrDefault(d => d.TrackType == track.TrackType);
            if(trackDef == null)
                throw new ApplicationException("Definition not found?!");

            if(trackDef.IsRequired)
                throw new ArgumentException("Track is required!");

            _tracks.Remove(track);
        }

        #region private members

        internal void UpdateDuration(double duration, double fps)
        {
            _duration = duration;
            _fps = fps;
        }

        internal void UpdateResourceID(ResourceID resourceID)
        {
            _resourceID = resourceID;
        }

        private void UpdateModel()
        {
            UpdateProperties();
            UpdateEventTracks();
        }

        /// <summary>
        /// Runs in three passes. Example: the type defines A and B; _properties holds A and C;
        /// _invalidProperties holds a valid B. Pass one moves B back. Pass two checks A and B and
        /// adds nothing. Pass three parks C. The result is properties A and B, and invalid C.
        /// </summary>
        private void UpdateProperties()
        {
            var validProps = new List<AnimationProperty>();
            foreach(var prop in _invalidProperties)
            {
                // A parked property comes back only if a definition matches its name and accepts
                // its value. Otherwise it stays parked, and the next loop adds a fresh empty
                // property under that name.
                var propDef = _takeType.PropertyDefinitions.FirstOrDefault(d => d.Name == prop.Name && d.IsPropertyValid(prop));
                if(propDef != null) // invalid property is now valid, move it to properties
                {
                    _properties.Add(prop);
                    validProps.Add(prop);
                }
            }

            validProps.ForEach(p => _invalidProperties.Remove(p));

            // add new properties or check existing valid properties
            foreach(var def in _takeType.PropertyDefinitions)
            {
                var prop = _properties.FirstOrDefault(p => p.Name == def.Name);
                if(prop != null) // property exists... check if still valid (may change when type changes)
                {
                    // A value that fails the new type's rules is cleared, not removed, so the
                    // property keeps its slot.
                    if(!def.IsPropertyValid(prop))
                    {
                        _logService.LogMessage("Property value cannot be retained due to constraint differences:" + def.Name);
                        prop.Value = null;
                    }
                }
                else
                {
                    _properties.Add(new AnimationProperty(def.Name));
                }
            }

            // check remaining props
            var invalidProps = _properties.Where(p => _takeType.PropertyDefinitions.FirstOrDefault(d => d.Name == p.Name) == null).ToList();
            // Properties with no matching definition move to _invalidProperties so their values
            // survive a later switch back.
            _invalidProperties.AddRange(invalidProps); invalidProps.ForEach(p => _properties.Remove(p));
        }

        /// <summary>
        /// Walks the type's definitions in order. A current track gets the definition; a parked
        /// track of that type comes back; otherwise a track is created only when it is required.
        /// Tracks left over are parked. The final sort puts a higher SortKey first and breaks ties
        /// by name: keys 5 and 2 give 5 then 2.
        /// </summary>
        private void UpdateEventTracks()
        {
            var validTracks = new List<AnimationEventTrack>();
            foreach(var eventTrackDef in _takeType.EventTrackDefinitions)
            {
                var track = _tracks.FirstOrDefault(t => t.TrackType == eventTrackDef.TrackType);
                if(track == null)
                {
                    track = _invalidTracks.FirstOrDefault(t => t.TrackType == eventTrackDef.TrackType);
                    if(track == null)
                    {
                        if(eventTrackDef.IsRequired)
                        {
                            track = new AnimationEventTrack(eventTrackDef);
                            _tracks.Add(track);
                        }
                    }
                    else
                    {
                        _invalidTracks.Remove(track);
                        _tracks.Add(track);
                    }
                }
                else
                {
                    track.UpdateDefinition(eventTrackDef);
                }

                if(track != null)
                    validTracks.Add(track);
            }

            // Collected before the removal below, so the parked tracks are exactly those that
            // leave _tracks.
            var invalidTracks = _tracks.Except(validTracks).ToList();
            _invalidTracks.AddRange(invalidTracks);

            _tracks.RemoveWhere(t => !validTracks.Contains(t));

            // sort events, newly added ones may sit at last position
            _tracks.Sort((a, b) => a.TrackType.SortKey == b.TrackType.SortKey ? a.TrackType.Name.CompareTo(b.TrackType.Name) : (b.TrackType.SortKey - a.TrackType.SortKey));
        }

        [global::System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            _serializedTakeTypeName = _takeType.Name;
            // Properties with a null value are not written, so empty defaults are not stored.
            _serializedProperties = _properties.Where(p => p.Value != null).ToList();
        }

        [global::System.Runtime.Serialization.OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            _serializedProperties = null;
        }

        [global::System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // An unknown or missing name keeps the type set by the constructor, the first in the
            // service's list.
            var takeType = _modelService.AnimationTakeTypes.FirstOrDefault(t => t.Name == _serializedTakeTypeName);
            if(takeType != null)
            {
                _takeType = takeType;
            }
            else
            {
                _logService.LogMessage($"Invalid type {_serializedTakeTypeName}, reverting to default type");
            }


            // _properties holds the empty defaults the constructor created before fields were
            // filled, so it is cleared first. Only valid, convertible values are added. Others are
            // logged and lost.
            _properties.Clear();
            // Follows the definitions' order, so _properties comes out in the type's order.
            foreach(var def in _takeType.PropertyDefinitions)
            {
                var prop = _serializedProperties.FirstOrDefault(p => p.Name == def.Name);
                if(prop != null)
                {
                    try
                    {
                        if(def.IsPropertyValid(prop))
                        {
                            // ConvertValue may throw. The catch below logs this, and the value is
                            // lost.
                            prop.Value = def.ConvertValue(prop.Value);
                            _properties.Add(prop);
                        }
                        else
                            _logService.LogMessage("Serialized property value no longer valid: " + def.Name);
                    }
                    catch(Exception)
                    {
                        _logService.LogMessage("Could not deserialize/convert property: " + def.Name);
                    }
                }
            }

            // Serialized properties that the resolved type does not define are only logged here.
            // They are not kept as invalid properties.
            var ignProps = _serializedProperties.Where(p => _takeType.PropertyDefinitions.FirstOrDefault(d => d.Name == p.Name) == null).ToList();
            if(ignProps.Count > 0)
                _logService.LogMessage($"Ignored old properties: {string.Join(", ", ignProps.Select(p => p.Name))}");

            // Adds empty properties for definitions that got no value, and brings tracks in line
            // with the resolved type.
            UpdateModel();
        }

        #endregion
    }
}
