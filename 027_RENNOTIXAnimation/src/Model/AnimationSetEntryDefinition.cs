/*
 * A definition is one named slot of a set, with a category and an entry type. While it is
 * attached, a rename is checked by the owner for blank and duplicate names. A definition that is
 * not attached takes any name, and that name is checked when Attach calls OnDefinitionAttach.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// A named slot of an AnimationSet; each variation may fill it with an AnimationSetEntry.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AnimationSetEntryDefinition : DetachableModelBase<AnimationSet>
    {
        [JsonProperty("Name")]
        private string _name;

        [JsonProperty("Category")]
        private string _category;

        [JsonProperty("EntryType")]
        private AnimationSetEntryType _entryType;

        /// <summary>
        /// For Json.NET only: the owner is set later by OnDeserialized.
        /// </summary>
        [JsonConstructor]
        private AnimationSetEntryDefinition()
        {
        }

        internal AnimationSetEntryDefinition(AnimationSet owner, string name)
        {
            SetOwnerInternal(owner);
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // For example, renaming an attached "Walk" to an existing "walk" throws and leaves
                // the old name unchanged.
                if(IsAttached && !Owner.OnUpdateDefinitionName(this, value))
                    throw new ArgumentException("Invalid or duplicate definition name!");

                SetPropertyInternal(ref _name, value);
            }
        }

        public string Category
        {
            get { return _category; }
            set { SetPropertyInternal(ref _category, value); }
        }

        public AnimationSetEntryType EntryType
        {
            get { return _entryType; }
            set { SetPropertyInternal(ref _entryType, value); }
        }

        protected override bool OnAttach()
        {
            // Fails when the name is blank or already used in the set; on success the definition
            // joins EntryDefinitions.
            return Owner.OnDefinitionAttach(this);
        }

        /// <summary>
        /// The entries of every variation for this definition are detached with it and added to
        /// dependencies.
        /// </summary>
        protected override void OnDetach(IList<IDetachable> dependencies)
        {
            Owner.OnDefinitionDetach(this, dependencies);
        }

        internal bool OnDeserialized(AnimationSet owner)
        {
            SetOwnerInternal(owner);
            // Returns false when the name loaded from JSON is blank or already taken; the
            // definition then stays out of EntryDefinitions.
            return Attach();
        }
    }
}
