/*
 * Keeps a tree of variations that all belong to one AnimationSet. Each variation holds at most one
 * entry per entry definition, and lookups fall back to the parent when a variation has no entry of
 * its own. Children and entries are added by building an object and attaching it, and removed by
 * detaching it. _children changes only in the attach and detach hooks of OnAttach and OnDetach,
 * and _entries only in OnEntryAttach and OnEntryDetach. The owner is told about a variation only
 * when its whole chain of ancestors is attached. For JSON, children and non-empty entries are
 * copied into lists just for the write, and after reading, OnDeserialized(owner, parent) links and
 * attaches the tree from the top down.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.G2Utility;
using System;

using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Collections;

namespace RENNOTIX.Animation.Model
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AnimationSetVariation : DetachableModelBase<AnimationSet>
    {
        /// <summary>
        /// Null for a root variation. It is set by the constructor, or by the Parent setter while
        /// detached.
        /// </summary>
        private AnimationSetVariation _parent;

        /// <summary>
        /// Writable list that only child variations change, from their OnAttach and OnDetach.
        /// Callers see it through the read-only wrapper, which reflects every change.
        /// </summary>
        private ObservableCollection<AnimationSetVariation> _children;
        private ReadOnlyObservableCollection<AnimationSetVariation> _childrenReadOnly;

        /// <summary>
        /// Changed only through OnEntryAttach and OnEntryDetach. Callers see it through the
        /// read-only wrapper.
        /// </summary>
        private ObservableCollection<AnimationSetEntry> _entries;
        private ReadOnlyObservableCollection<AnimationSetEntry> _entriesReadOnly;

        [JsonProperty("Name")]
        private string _name;

        /// <summary>
        /// Holds data only between OnSerializing and OnSerialized, or after JSON reading until
        /// OnDeserialized has used it.
        /// </summary>
        [JsonProperty("Entries")]
        private List<AnimationSetEntry> _serializedEntries;

        [JsonProperty("Children")]
        private List<AnimationSetVariation> _serializedChildren;

        /// <summary>
        /// Used by JSON reading. Owner and parent stay unset until OnDeserialized(owner, parent)
        /// supplies them.
        /// </summary>
        [JsonConstructor]
        internal AnimationSetVariation(string name)
        {
            _name = name;

            _children = new ObservableCollection<AnimationSetVariation>();
            _childrenReadOnly = new ReadOnlyObservableCollection<AnimationSetVariation>(_children);

            _entries = new ObservableCollection<AnimationSetEntry>();
            _entriesReadOnly = new ReadOnlyObservableCollection<AnimationSetEntry>(_entries);
        }

        /// <summary>
        /// Sets owner and parent but does not attach. The object joins its parent's children only
        /// once it is attached.
        /// </summary>
        internal AnimationSetVariation(AnimationSet owner, string name, AnimationSetVariation parent = null)
            : this(name)
        {
            SetOwnerInternal(owner);

            _parent = parent;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // The owner checks the new name only while the variation is attached. A detached
                // variation takes any name without a check.
                if(IsAttached && !Owner.OnUpdateVariationName(this, value))
                    throw new ArgumentException("Invalid or duplicate variation name!");

                SetPropertyInternal(ref _name, value);
            }
        }

        public AnimationSetVariation Parent
        {
            get { return _parent; }
            set
            {
                // Null is allowed and makes the variation a root. A non-null parent must have the
                // same owner.
                if(value != null && value.Owner != Owner)
                    throw new InvalidOperationException("Cannot move variation between animation sets");

                // A move while attached would leave this object in the old parent's _children,
                // since that list changes only in OnAttach and OnDetach. To move a variation:
                // detach it, set Parent, then attach it again.
                if(IsAttached)
                    throw new InvalidOperationException("Cannot change parent while attached!");


                SetPropertyInternal(ref _parent, value);
            }
        }

        public ReadOnlyObservableCollection<AnimationSetVariation> Children
        {
            get { return _childrenReadOnly; }
        }

        public ReadOnlyObservableCollection<AnimationSetEntry> Entries
        {
            get { return _entriesReadOnly; }
        }

        /// <summary>
        /// The child is built with this variation as parent and with the current Owner. If
        /// attaching fails, the child is not returned and the call throws.
        /// </summary>
        public AnimationSetVariation AddChild(string name)
        {
            var child = new AnimationSetVariation(Owner, name, this);
            if(!child.Attach())
                throw new InvalidOperationException("Could not attach child");

            return child;
        }

        public void RemoveChild(AnimationSetVariation child)
        {
            // Only direct children can be removed this way. Detaching the child takes it out of
            // _children through its OnDetach.
            if(!_children.Contains(child))
                throw new ArgumentException("Invalid child");

            child.Detach();
        }

        public AnimationSetEntry AddEntry(AnimationSetEntryDefinition definition)
        {
            // The definition must be attached and belong to the same owner. A second entry for the
            // same definition is refused below.
            if(definition == null || Owner != definition.Owner || !definition.IsAttached)
                throw new ArgumentException("Invalid definition");

            if(_entries.FirstOrDefault(e => e.Definition == definition) != null)
                throw new ArgumentException("Entry already exists for this definition");

            AnimationSetEntry entry = new AnimationSetEntry(Owner, this, definition);
            if(!entry.Attach())
                throw new InvalidOperationException("Could not attach entry!");

            return entry;
        }

        public void RemoveEntry(AnimationSetEntry entry)
        {
            if(!_entries.Contains(entry))
                throw new ArgumentException("Entry is not part of this variation");

            entry.Detach();
        }

        /// <summary>
        /// The nearest entry wins, even if its list is empty. Example: the root has an entry for D
        /// with animations [A], and its child and grandchild have none; the grandchild returns [A].
        /// With no entry anywhere up the chain, a new empty list comes back.
        /// </summary>
        public List<ResourceID> GetAnimationsWithInheritance(AnimationSetEntryDefinition def)
        {
            var entry = _entries.FirstOrDefault(e => e.Definition == def);
            if(entry != null)
                return entry.Animations;

            if(_parent != null)
                return _parent.GetAnimationsWithInheritance(def);

            return new List<ResourceID>();
        }

        /// <summary>
        /// Same walk up the chain as GetAnimationsWithInheritance, but it ends with null instead of
        /// an empty list.
        /// </summary>
        public ResourceID GetBoneMaskWithInheritance(AnimationSetEntryDefinition def)
        {
            var entry = _entries.FirstOrDefault(e => e.Definition == def);
            if(entry != null)
                return entry.BoneMask;

            if(_parent != null)
                return _parent.GetBoneMaskWithInheritance(def);

            return null;
        }

        /// <summary>
        /// The owner is asked only when every ancestor is attached. If the owner refuses, the
        /// method returns false before the variation joins its parent's children. With a detached
        /// ancestor, the variation joins its parent's list without the owner hearing of it.
        /// </summary>
        protected override bool OnAttach()
        {
            if(IsAncestorsAttached)
            {
                if(!Owner.OnVariationAttach(this))
                    return false;
            }

            if(_parent != null)
                _parent._children.Add(this);

            return true;
        }

        /// <summary>
        /// Mirrors OnAttach: the owner is told only when all ancestors are attached, and the
        /// variation then leaves its parent's list.
        /// </summary>
        protected override void OnDetach(IList<IDetachable> dependencies)
        {
            if(IsAncestorsAttached)
                Owner.OnVariationDetach(this);

            if(_parent != null)
                _parent._children.Remove(this);
        }

        /// <summary>
        /// Works depth first, handling children before this variation's own entry. Each detached
        /// entry is appended to dependencies when a list is given, so the caller collects every
        /// removal across the subtree.
        /// </summary>
        internal void OnDefinitionDetach(AnimationSetEntryDefinition definition, IList<IDetachable> dependencies)
        {
            foreach(var child in _children)
            {
                child.OnDefinitionDetach(definition, dependencies);
            }

            var e = _entries.FirstOrDefault(entry => entry.Definition == definition);
            if(e != null)
            {
                e.Detach();

                if(dependencies != null)
                    dependencies.Add(e);
            }
        }

        internal void OnEntryAttach(AnimationSetEntry entry)
        {
            _entries.Add(entry);
        }

        internal void OnEntryDetach(AnimationSetEntry entry)
        {
            _entries.Remove(entry);
        }

        /// <summary>
        /// True for a root, which has no parent. Only ancestors are checked, never this variation
        /// itself.
        /// </summary>
        private bool IsAncestorsAttached
        {
            get
            {
                for(var parent = _parent; parent != null; parent = parent._parent)
                {
                    if(!parent.IsAttached)
                        return false;
                }

                return true;
            }
        }
        #region JSON


        [global::System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Entries whose IsEmpty is true are left out of the written JSON.
            _serializedEntries = new List<AnimationSetEntry>();
            foreach(var entry in _entries)
            {
                if(!entry.IsEmpty)
                    _serializedEntries.Add(entry);
            }

            _serializedChildren = new List<AnimationSetVariation>(_children);
        }

        [global::System.Runtime.Serialization.OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // Cleared after the write so these lists do not keep references between saves.
            _serializedEntries = null;
            _serializedChildren = null;
        }

        /// <summary>
        /// Order matters. This variation attaches first, then its entries, then its children. Each
        /// child therefore finds its ancestors attached, and its own attach reports to the owner.
        /// Returns false only if this variation's own attach fails.
        /// </summary>
        internal bool OnDeserialized(AnimationSet owner, AnimationSetVariation parent)
        {
            SetOwnerInternal(owner);
            _parent = parent;

            if(!Attach())
                return false;

            if(_serializedEntries != null)
            {
                foreach(var entry in _serializedEntries)
                {
                    entry.OnDeserialized(owner, this);
                }
            }

            if(_serializedChildren != null)
            {
                foreach(var child in _serializedChildren)
                {
                    child.OnDeserialized(owner, this);
                }
            }

            return true;
        }

        #endregion
    }
}
