/*
 * An entry ties one variation to one definition of the same set, and the set is its owner. Attach
 * succeeds only when the definition is already attached; the entry then registers with its
 * variation, and Detach unregisters it. When saved, the definition is reduced to its name, and
 * OnDeserialized looks it up again among the set's definitions.
 */
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.G2Utility;

using Newtonsoft.Json;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// The animations and bone mask one variation gives an entry definition. The definition is
    /// stored by name.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AnimationSetEntry : DetachableModelBase<AnimationSet>
    {
        private AnimationSetVariation _variation;
        private AnimationSetEntryDefinition _definition;

        [JsonProperty("Definition")]
        private string _serializedDefinition;

        [JsonProperty("Animations")]
        private List<ResourceID> _animations = new List<ResourceID>();

        [JsonProperty("BoneMask")]
        private ResourceID _boneMask = ResourceID.Empty;

        /// <summary>
        /// For Json.NET only: the owner, variation and definition are set later by OnDeserialized.
        /// </summary>
        [JsonConstructor]
        private AnimationSetEntry()
        {
        }

        internal AnimationSetEntry(AnimationSet owner, AnimationSetVariation variation, AnimationSetEntryDefinition definition)
        {
            SetOwnerInternal(owner);
            _variation = variation;
            _definition = definition;
        }

        public AnimationSetEntryDefinition Definition
        {
            get { return _definition; }
        }

        public AnimationSetVariation Variation
        {
            get { return _variation; }
        }

        public List<ResourceID> Animations
        {
            get { return _animations; }
            set { SetPropertyInternal(ref _animations, value); }
        }

        public ResourceID BoneMask
        {
            get { return _boneMask; }
            set { SetPropertyInternal(ref _boneMask, value); }
        }

        /// <summary>
        /// An entry with no animation and no bone mask overrides nothing.
        /// </summary>
        public bool IsEmpty
        {
            // For example, no animations and an empty bone mask give true, while one animation or
            // a set bone mask gives false.
            get { return (_animations == null || _animations.Count == 0) && ResourceID.IsNullOrEmpty(_boneMask); }
        }

        protected override bool OnAttach()
        {
            // The definition must already belong to the set. This is why the set attaches its
            // definitions before it loads its variations.
            if(_definition == null || !_definition.IsAttached)
                return false;

            _variation.OnEntryAttach(this);
            return true;
        }

        protected override void OnDetach(IList<IDetachable> dependencies)
        {
            _variation.OnEntryDetach(this);
        }

        [global::System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(global::System.Runtime.Serialization.StreamingContext context)
        {
            // Only the current name of the definition is written, so _definition must be set when
            // saving.
            _serializedDefinition = _definition.Name;
        }

        /// <summary>
        /// Entries naming a definition the set does not hold are not attached.
        /// </summary>
        internal bool OnDeserialized(AnimationSet owner, AnimationSetVariation variation)
        {
            SetOwnerInternal(owner);
            _variation = variation;
            // This lookup is case-sensitive, unlike the set's name checks. With no match
            // _definition is null, OnAttach fails and the method returns false.
            _definition = owner.EntryDefinitions.FirstOrDefault(d => d.Name == _serializedDefinition);

            return Attach();
        }
    }
}
