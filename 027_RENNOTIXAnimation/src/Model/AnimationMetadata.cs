/*
 * Holds the per-animation data saved as JSON, namely the list of takes and one review status per
 * review tag, and keeps both in step with the animation resource and the model service. The model
 * service calls UpdateResourceID after creating or deserializing the metadata. That call stores
 * the resource ID, rebuilds the take list from the resource's scan data, and rebuilds the review
 * entries from the service's tag list. Refresh repeats this with the stored ID. Takes that vanish
 * from the scan data are parked in a non-serialized list, so their objects and whatever state they
 * hold come back if the take reappears.
 */
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationMetadata
    {
        [Import]
        private AnimationModelService _modelService = null;

        [Import]
        private Windows.LogService _logService = null;

        /// <summary>
        /// Not serialized; null until UpdateResourceID runs, so Refresh before that passes null.
        /// </summary>
        private ResourceID _resourceID;

        [JsonProperty(PropertyName = "Takes")]
        private List<AnimationTake> _takes;

        [JsonProperty(PropertyName = "ReviewStatusEntries")]
        private List<AnimationReviewStatusEntry> _reviewStatusEntries;


        // Don't serialize these
        private List<AnimationTake> _invalidTakes;


        public AnimationMetadata()
        {
            ComponentModel.Composition.CompositionHost.Container.SatisfyImportsOnce(this);

            _reviewStatusEntries = new List<AnimationReviewStatusEntry>();
            _takes = new List<AnimationTake>();
            _invalidTakes = new List<AnimationTake>();
        }


        // Public API
        public IReadOnlyList<AnimationReviewStatusEntry> ReviewStatusEntries
        {
            get { return _reviewStatusEntries; }
        }

        public IList<AnimationTake> Takes
        {
            get { return _takes; }
        }

        public void Refresh()
        {
            UpdateResourceID(_resourceID);
        }


        // Internal API
        internal void UpdateResourceID(ResourceID resourceID)
        {
            _resourceID = resourceID;

            UpdateTakeList();
            UpdateReviewStatus();
        }


        // Private Helpers 
        private void UpdateTakeList()
        {
            var validTakes = new List<AnimationTake>();

            List<AnimationTakeInfo> takeInfoList = _modelService.GetAnimationTakeInfo(_resourceID);
            foreach (AnimationTakeInfo info in takeInfoList)
            {
                // Takes are matched by name. An existing take keeps its place, a parked take is
                // revived before a new one is made, and revived or new takes go to the end of the
                // list.
                AnimationTake take = _takes.FirstOrDefault(t => t.Name == info.Name);
                if (take == null)
                {
                    take = _invalidTakes.FirstOrDefault(t => t.Name == info.Name);
                    if (take == null)
                    {
                        take = new AnimationTake(info.Name);
                    }

                    _takes.Add(take);
                }

                take.UpdateResourceID(info.ResourceID);
                take.UpdateDuration(info.Duration, info.FPS);

                validTakes.Add(take);
            }

            // For example, with takes [A, B] and scan data for [B, C], C is new, A is parked here
            // and B stays. A revived take drops out of this list because it is in validTakes.
            _invalidTakes = _invalidTakes.Union(_takes).Except(validTakes).ToList();

            ListUtil.RemoveWhere(_takes, t => !validTakes.Contains(t));
        }

        private void UpdateReviewStatus()
        {
            var obsoleteEntries = new List<AnimationReviewStatusEntry>();
            foreach (var status in _reviewStatusEntries)
            {
                if (_modelService.AnimationReviewTags.FirstOrDefault(e => e == status.Tag) == null)
                {
                    obsoleteEntries.Add(status);
                }
            }

            // Removal happens after the scan because removing from a list while a foreach runs
            // over it throws.
            foreach (var status in obsoleteEntries)
            {
                _reviewStatusEntries.Remove(status);
            }

            // After this loop every service tag has an entry and no other tag has one.
            foreach (var tag in _modelService.AnimationReviewTags)
            {
                if (_reviewStatusEntries.FirstOrDefault(e => e.Tag == tag) == null)
                {
                    _reviewStatusEntries.Add(new AnimationReviewStatusEntry(tag));
                }
            }
        }
    }
}
