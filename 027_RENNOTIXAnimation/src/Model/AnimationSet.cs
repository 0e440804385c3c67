/*
 * An animation set holds a rig id, a list of entry definitions and a tree of variations under one
 * default variation. Definitions and variations join the set through their own Attach, which calls
 * back into OnDefinitionAttach or OnVariationAttach here so the set can enforce its name rules
 * before anything is added. Callers see the definitions only through a read-only view and add them
 * with AddDefinition. A set comes either from CreateAnimationSet or from JSON, whose callbacks
 * rebuild the same links in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

using RENNOTIX.Tools.G2Utility;

using Newtonsoft.Json;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// A set of entry definitions and a tree of variations rooted in the default variation; each
    /// variation fills the definitions with animations. Names of variations and of definitions
    /// are unique within the set, ignoring case, since resource ids are lowercased.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AnimationSet : ModelBase
    {
        /// <summary>
        /// The name of the root variation made by CreateAnimationSet.
        /// </summary>
        private const string DefaultVariationName = "Default";

        [JsonProperty("Rig")]
        private ResourceID _rig = ResourceID.Empty;

        [JsonProperty("EntryDefinitions")]
        private List<AnimationSetEntryDefinition> _serializedDefinitions;

        [JsonProperty("DefaultVariation")]
        private AnimationSetVariation _defaultVariation;

        private ObservableCollection<AnimationSetEntryDefinition> _entryDefinitions;
        private ReadOnlyObservableCollection<AnimationSetEntryDefinition> _entryDefinitionsReadOnly;

        /// <summary>
        /// Used by Json.NET and by CreateAnimationSet. It makes no default variation; JSON or the
        /// factory supplies one.
        /// </summary>
        [JsonConstructor]
        private AnimationSet()
        {
            _entryDefinitions = new ObservableCollection<AnimationSetEntryDefinition>();
            _entryDefinitionsReadOnly = new ReadOnlyObservableCollection<AnimationSetEntryDefinition>(_entryDefinitions);
        }

        public static AnimationSet CreateAnimationSet()
        {
            var set = new AnimationSet();
            set._defaultVariation = new AnimationSetVariation(set, DefaultVariationName);
            set._defaultVariation.Attach();
            return set;
        }

        public ResourceID Rig
        {
            get { return _rig; }
            set { SetPropertyInternal(ref _rig, value); }
        }

        public AnimationSetVariation DefaultVariation
        {
            get { return _defaultVariation; }
        }

        public ReadOnlyObservableCollection<AnimationSetEntryDefinition> EntryDefinitions
        {
            get { return _entryDefinitionsReadOnly; }
        }

        /// <summary>
        /// Names of all variations in the tree, parents before children.
        /// </summary>
        public IEnumerable<string> VariationNames
        {
            // Evaluated lazily each time, so it always reflects the tree as it is now.
            get { return Variations.Select(v => v.Name); }
        }

        public AnimationSetVariation FindVariation(string name)
        {
            // Compares names ignoring case and returns null when nothing matches.
            return Variations.FirstOrDefault(v => IsSameName(v.Name, name));
        }

        public bool ValidateVariationName(string name)
        {
            return IsValidName(name) && FindVariation(name) == null;
        }

        public bool ValidateDefinitionName(string name)
        {
            // For example, once "Idle" exists, "idle" and "IDLE" are rejected, and so are null and
            // blank names.
            return IsValidName(name) && _entryDefinitions.FirstOrDefault(d => IsSameName(d.Name, name)) == null;
        }

        public AnimationSetEntryDefinition AddDefinition(string name)
        {
            if(!ValidateDefinitionName(name))
                throw new ArgumentException("Invalid or duplicate definition name!");

            var definition = new AnimationSetEntryDefinition(this, name);
            // Attach calls back into OnDefinitionAttach, which checks the name again and adds the
            // definition to the list.
            if(!definition.Attach())
                throw new InvalidOperationException("Could not attach definition!");

            return definition;
        }

        internal bool OnUpdateVariationName(AnimationSetVariation variation, string name)
        {
            // The variation itself is left out, so renaming "Run" to "RUN" is allowed while taking
            // another variation's name is not.
            return IsValidName(name) && Variations.FirstOrDefault(v => v != variation && IsSameName(v.Name, name)) == null;
        }

        internal bool OnVariationAttach(AnimationSetVariation variation)
        {
            // Attaching uses the same rule as renaming, applied to the current name.
            return OnUpdateVariationName(variation, variation.Name);
        }

        internal void OnVariationDetach(AnimationSetVariation variation)
        {
        }

        internal bool OnUpdateDefinitionName(AnimationSetEntryDefinition definition, string name)
        {
            return IsValidName(name) && _entryDefinitions.FirstOrDefault(d => d != definition && IsSameName(d.Name, name)) == null;
        }

        internal bool OnDefinitionAttach(AnimationSetEntryDefinition definition)
        {
            // This is the only place a definition joins the list, and only after its name passes.
            if(!OnUpdateDefinitionName(definition, definition.Name))
                return false;

            _entryDefinitions.Add(definition);
            return true;
        }

        internal void OnDefinitionDetach(AnimationSetEntryDefinition definition, IList<IDetachable> dependencies)
        {
            // The default variation handles the definition first, then the definition leaves the
            // list.
            if(_defaultVariation != null)
                _defaultVariation.OnDefinitionDetach(definition, dependencies);

            _entryDefinitions.Remove(definition);
        }

        /// <summary>
        /// The variations reachable from the default variation.
        /// </summary>
        private IEnumerable<AnimationSetVariation> Variations
        {
            get
            {
                // Uses an explicit stack, with children pushed in reverse so they come out first
                // to last. For Default with children A and B, where A has child C, the order is
                // Default, A, C, B.
                var pending = new Stack<AnimationSetVariation>();
                if(_defaultVariation != null)
                    pending.Push(_defaultVariation);

                while(pending.Count > 0)
                {
                    var variation = pending.Pop();
                    yield return variation;

                    for(int i = variation.Children.Count - 1; i >= 0; i--)
                        pending.Push(variation.Children[i]);
                }
            }
        }

        private static bool IsValidName(string name)
        {
            // Rejects null, empty and whitespace-only names.
            return !string.IsNullOrWhiteSpace(name);
        }

        private static bool IsSameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }

        #region JSON

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Copies the definitions into a plain list for Json.NET to write. OnSerialized drops
            // the copy again.
            _serializedDefinitions = new List<AnimationSetEntryDefinition>(_entryDefinitions);
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            _serializedDefinitions = null;
        }

        /// <summary>
        /// Definitions are attached before the variations, so entries can find theirs by name.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if(_serializedDefinitions != null)
            {
                foreach(var definition in _serializedDefinitions)
                    definition.OnDeserialized(this);
            }
            // The copy is not kept once the definitions are attached.
            _serializedDefinitions = null;

            if(_defaultVariation != null)
                _defaultVariation.OnDeserialized(this, null);
        }

        #endregion
    }
}
