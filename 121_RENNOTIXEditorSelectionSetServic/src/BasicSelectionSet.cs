/*
 * Serves as the common base for selection sets: subclasses supply membership, Contains and the
 * reactions to scene additions and removals. The base holds a settable name and a collapsed flag.
 * It derives hidden and frozen status by counting how many members satisfy a predicate. Setting
 * IsHidden or IsFrozen pushes the new state to every member through CoreEntityCommands, and the
 * getters read it back from the members. Serialization fails through a debug check unless a
 * subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.SelectionSetServices
{
    public abstract class BasicSelectionSet : ISelectionSet
    {
        /// <summary>
        /// Backing store for Name; subclasses that compute their name override the property and
        /// ignore it.
        /// </summary>
        string name = "";

        public abstract IEnumerable<Entity> Entities { get; }
        public abstract bool Contains(Entity entity);

        public abstract bool OnEntitiesAddedToScene(IEnumerable<Entity> entities);
        public abstract bool OnEntitiesRemovedFromScene(IEnumerable<Entity> entities);

        public virtual bool IsValid
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShouldSerialize
        {
            get 
            { 
                return true;
            }
        }

        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public virtual bool CanRename
        {
            get
            {
                return true;
            }
        }

        public bool IsCollapsed { get; set; }
        
        /// <summary>
        ///  Returns true if all entities of the set are hidden.
        ///  Note that a selection set that has no entities at all returns false.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return HiddenEntities == AffectedEntities.AllEntities;
            }
            set
            {
                // The value is not stored; the getter recomputes it from the members, so a read
                // reflects whatever state the entities report.
                CoreEntityCommands.SetEditorHiddenState(Entities, value);                  
            }
        }

        bool isFrozen = false;
        public bool IsFrozen
        {
            get
            {
                return FrozenEntities == AffectedEntities.AllEntities;
            }
            set
            {
                isFrozen = value;
                CoreEntityCommands.SetEditorFrozenState(Entities, isFrozen);
            }
        }

        public AffectedEntities HiddenEntities
        {
            get
            {
                return EntitiesToWhichCriterionApplies(entity => entity.IsHidden);
            }
        }

        public AffectedEntities FrozenEntities
        {
            get
            {
                return EntitiesToWhichCriterionApplies(entity => entity.IsFrozen);
            }
        }

        /// <summary>
        /// Enumerates Entities twice, once for the total and once for the matches. With 3 members
        /// all hidden it gives AllEntities, with 1 of 3 SomeEntities, and with 0 matches
        /// NoEntities.
        /// </summary>
        AffectedEntities EntitiesToWhichCriterionApplies(Func<Entity, bool> criterion)
        {
            int totalEntityCount = Entities.Count();
            int criterionCount = Entities.Count(criterion);

            // The totalEntityCount > 0 guard sends an empty set, where both counts are 0, on to
            // NoEntities rather than AllEntities.
            if(criterionCount == totalEntityCount && totalEntityCount > 0)
            {
                return AffectedEntities.AllEntities;
            }

            if(criterionCount == 0)
            {
                return AffectedEntities.NoEntities;
            }

            return AffectedEntities.SomeEntities;
        }



        public virtual void SerializeContent(SelectionSetManager manager, XmlWriter writer)
        {
            // Subclasses that write XML override this; the base only raises a debug failure.
            G2Debug.Fail("Nonserializable selection set");
        }
        public virtual void DeserializeContent(SelectionSetManager manager, XmlReader reader)
        {
            G2Debug.Fail("Nonserializable selection set");
        }


        /// <summary>
        /// Gathers each entity and all its descendants as dictionary keys, with every value true.
        /// Overlapping inputs collapse, e.g. a parent passed with its own child yields each entity
        /// once.
        /// </summary>
        protected Dictionary<Entity, bool> GetAllEntitiesUnder(IEnumerable<Entity> entities)
        {
            Dictionary<Entity, bool> entitySet = new Dictionary<Entity, bool>();

            foreach (Entity entity in entities)
            {
                entitySet[entity] = true;
                foreach (Entity childEntity in entity.ChildrenRecursive)
                {
                    entitySet[childEntity] = true;
                }
            }

            return entitySet;
        }
    }

}
