/*
 * Describes how a track is set up: which track type it uses, whether the track is required, and
 * which events it must contain. The track type is stored in JSON by name and resolved through the
 * imported model service after loading. A SerializationException is thrown when no type of that
 * name is registered.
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
    public class AnimationEventTrackDefinition
    {
        [Import]
        private AnimationModelService _modelService;

        private AnimationEventTrackType _trackType;

        [JsonProperty(PropertyName = "TrackType")]
        private String _serializedTrackType;

        [JsonProperty(PropertyName = "Required")]
        private bool _required;

        [JsonProperty(PropertyName = "RequiredEvents")]
        private List<AnimationRequiredEventDefinition> _requiredEvents;

        public AnimationEventTrackDefinition()
        {
            CompositionHost.Container.SatisfyImportsOnce(this);
            // Starts empty, so a definition whose JSON omits RequiredEvents still gives tracks an
            // empty list to iterate.
            _requiredEvents = new List<AnimationRequiredEventDefinition>();
        }

        public AnimationEventTrackType TrackType
        {
            get { return _trackType; }
        }

        public bool IsRequired
        {
            get { return _required; }
        }

        public IReadOnlyList<AnimationRequiredEventDefinition> RequiredEvents
        {
            get { return _requiredEvents; }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _trackType = _modelService.AnimationEventTrackTypes.FirstOrDefault(tt => tt.Name == _serializedTrackType);
            if (_trackType == null)
            {
                throw new SerializationException(String.Format("Track type '{0}' not defined!", _serializedTrackType));
            }
        }
    }
}
