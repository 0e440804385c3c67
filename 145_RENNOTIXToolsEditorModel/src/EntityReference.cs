using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.Editor.Model
{
    /// <summary>
    /// An entity reference from one entity to another, and the property that contains the reference value.
    /// </summary>
    public sealed class EntityReferenceInfo
    {
        public EntityReferenceInfo(Entity fromEntity, string propertyName, EntityReference propertyValue)
        {
            this.fromEntity = fromEntity;
            this.propertyName = propertyName;
            this.refPropertyValue = propertyValue;
            this.refListPropertyValue = null;
        }

        public EntityReferenceInfo(Entity fromEntity, string propertyName, List<EntityReference> propertyValue, int refListIndex)
        {
            this.fromEntity = fromEntity;
            this.propertyName = propertyName;
            // An index of -1 stands for every element of the list and is recorded with the shared
            // marker reference.
            this.refPropertyValue = (refListIndex == -1) ? allIndicesMarker : propertyValue[refListIndex];
            // The list is copied, so later edits to the property's list do not change this record.
            this.refListPropertyValue = propertyValue.ToList();
        }

        public bool Equals(EntityReferenceInfo other)
        {
            // The list field is compared element by element.
            return Equals(other.fromEntity, fromEntity) && Equals(other.propertyName, propertyName) &&
                   Equals(other.refPropertyValue, refPropertyValue) &&
                   (other.refListPropertyValue == null ? refListPropertyValue == null
                       : refListPropertyValue != null && other.refListPropertyValue.SequenceEqual(refListPropertyValue));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(EntityReferenceInfo)) return false;
            return Equals((EntityReferenceInfo)obj);
        }

        public override int GetHashCode()
        {
            var hasher = new Hasher();
            hasher.AppendObject(fromEntity);
            hasher.Append(propertyName);
            hasher.AppendObject(refPropertyValue);
            if (refListPropertyValue != null)
                foreach (var r in refListPropertyValue)
                    hasher.AppendObject(r);
            return hasher.Value;
        }

        public static bool operator ==(EntityReferenceInfo left, EntityReferenceInfo right)
        {
            return ObjectUtil.SafeEquals(left, right);
        }

        public static bool operator !=(EntityReferenceInfo left, EntityReferenceInfo right)
        {
            return !ObjectUtil.SafeEquals(left, right);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} = {2}", fromEntity, propertyName, PropertyValueFormatting.ToFriendlyString(refListPropertyValue ?? (object)refPropertyValue));
        }

        // Used when creating a tracker, this returns all the references refereced by this reference
        public IEnumerable<EntityReference> GetEntityReferences()
        {
            // The marker expands to every element of the list. Otherwise, only the single recorded
            // reference is returned.
            if (IsRefList && refPropertyValue == allIndicesMarker)
                return refListPropertyValue;
            else
                return new[] { refPropertyValue };
        }

        // Used when deleting entities - this returns what the value of the property should be
        // when the reference is removed. Null means its OK that the property be removed.
        public object GetValueWithoutReferences(object currentPropertyValue)
        {
            // A single-reference property has nothing left once its reference goes, so null is
            // returned.
            if (!IsRefList)
                return null;

            var refPropertyValue = currentPropertyValue as List<EntityReference>;
            // Removing the marker removes the whole list, and an empty or non-list value has
            // nothing to keep. Both give null.
            if (this.refPropertyValue == allIndicesMarker || refPropertyValue == null || refPropertyValue.Count == 0)
                return null;

            var result = new List<EntityReference>(refPropertyValue.Count - 1);
            // Every occurrence of the reference is dropped. Repeated remaining references are kept.
            result.AddRange(refPropertyValue.Where(r => !Equals(r, this.refPropertyValue)));
            return result;
        }

        #region Private Variables
        private readonly Entity fromEntity;
        private readonly string propertyName;

        // for a reference list, refPropertyValue holds the referenced element or the all-indices marker
        private readonly EntityReference refPropertyValue;
        private readonly List<EntityReference> refListPropertyValue;
        #endregion

        #region Public Variables
        /// <summary>
        /// This returns true if this is a reference from a list of entity references
        /// (i.e. the property is of type List of EntityReference)
        /// </summary>
        public bool IsRefList { get { return refListPropertyValue != null; } }

        /// <summary>
        /// The entity containing the entity reference
        /// </summary>
        public Entity FromEntity { get { return fromEntity; } }

        /// <summary>
        /// The name of the property containing the reference. There may be more than one.
        /// </summary>
        public string PropertyName { get { return propertyName; } }

        /// <summary>
        /// The value of the reference for this property
        /// </summary>
        public EntityReference RefPropertyValue
        {
            get
            {
                G2Debug.Assert(!IsRefList, "This EntityReferenceInfo does not represent a single entity reference.");
                return refPropertyValue;
            }
        }

        /// <summary>
        /// The array of references for this property
        /// </summary>
        public List<EntityReference> RefListPropertyValue
        {
            get
            {
                G2Debug.Assert(IsRefList, "This EntityReferenceInfo does not represent an entity reference array.");
                return refListPropertyValue;
            }
        }

        /// <summary>
        /// Returns the value of the entity reference. Useful for comparing to other property values.
        /// </summary>
        public object PropertyValue { get { return IsRefList ? (object)RefListPropertyValue : RefPropertyValue; } }
        #endregion

        /// <summary>
        /// One static instance is shared by all records. It is matched by comparing against this
        /// field, so it must never be recreated.
        /// </summary>
        private static readonly EntityReference allIndicesMarker = new EntityReference(new EntityID("{All indices : C06C574B-E931-4fd9-A603-DEE3990D84BB}"));
    }

    public class EntityReferenceTracker
    {
        /// <summary>
        /// References are gathered eagerly, once for each given entity. Call
        /// AddReferencesFromEntities for any entities added later.
        /// </summary>
        public EntityReferenceTracker(Scene scene, IEnumerable<Entity> entities, Set<Entity> context)
        {
            G2Debug.Assert(scene != null);
            
            this.scene = scene;

            foreach (Entity e in entities)
            {
                AddReferencesFromEntity(e, context);
            }
        }

        /// <summary>
        /// Gets list of parent->child dependenices for specific order of initialization of entities
        /// </summary>
        public IEnumerable<KeyValuePair<Entity, Entity>> GetInitDependencies()
        {
            return references.GetInitDependencies();
        }

        /// <summary>
        /// Gets list of parent->child dependenices for specific order of resync of entities
        /// </summary>
        public IEnumerable<Entity> GetResyncReferencesTo( Entity e )
        {
            return references.GetResyncReferencesTo( e );
        }

        /// <summary>
        /// Gets list of references which can be broken by deleting or changing entity e on its own in undo/redo scenario
        /// </summary>
        public IEnumerable<Entity> GetBreakableReferencesTo( Entity e )
        {
            return references.GetBreakableReferencesTo( e );
        }
        
        public void AddReferencesFromEntities(IEnumerable<Entity> entities, Set<Entity> context)
        {
            foreach(Entity e in entities)
            {
                AddReferencesFromEntity(e, context);
            }   
        }

        /// <summary>
        /// Scan an entity for references to other entities, and add them to the reference tracker
        /// </summary>
        private void AddReferencesFromEntity(Entity entity, Set<Entity> context)
        {
            foreach (PropertyInfo property in entity.PropertyInfos)
            {
                // A property exposed as an alias on the parent makes the parent depend on this entity
                if ( entity.Parent != null && entity.Parent.HasExposedPropertyAlias( entity, property.Name ) )
                {
                    // The edge runs from the child to its parent with RESYNC, so the parent is
                    // resynced when the child changes.
                    references.AddReference( entity, entity.Parent, EReferenceType.RESYNC );
                }

                DynamicType propertyType = TypeInfoManager.GetDynamicType(property.DataTypeID);
                if (propertyType.CLRType == typeof(EntityReference))
                {
                    EntityReference r = (EntityReference)entity.GetEnginePropertyValue(property.Name);
                    if (r != null)
                    {
                        Entity target = FindEntityByID(r, context);
                        // A property that is runtime-editable or constant after start gives a BREAKABLE
                        // edge. Any other property gives a RESYNC edge.
                        references.AddReference(entity, target, property.IsRunTimeEditableOrConstAfterStart ? EReferenceType.BREAKABLE : EReferenceType.RESYNC);
                    }
                }
                else if (propertyType.CLRType == typeof(List<EntityReference>))
                {
                    List<EntityReference> entities = (List<EntityReference>)entity.GetEnginePropertyValue(property.Name);
                    if (entities != null)
                    {
                        // Each list element is resolved on its own, and null or unresolved
                        // elements go to AddReference as null targets.
                        foreach (EntityReference r in entities)
                        {
                            Entity target = FindEntityByID(r, context);
                            references.AddReference(entity, target, property.IsRunTimeEditableOrConstAfterStart ? EReferenceType.BREAKABLE : EReferenceType.RESYNC);
                        }
                    }
                }
            }

            // Exposed interfaces and exposed entities give INITANDRESYNC edges, which take part in
            // init ordering.
            foreach (var i in entity.ExposedInterfaces)
            {
                var ee = FindEntityByID(entity.GetExposedInterfaceEntity(i), context);
                references.AddReference(entity, ee, EReferenceType.INITANDRESYNC);
            }

            foreach (var i in entity.ExposedEntities)
            {
                var ee = FindEntityByID(i.Value, context);
                references.AddReference(entity, ee, EReferenceType.INITANDRESYNC);
            }

            foreach (var i in entity.PropertyAliases)
            {
                // Property alias targets and pin connection targets are looked up only in the
                // scene, never in the context set.
                var ee = scene.FindEntity(i.Value.EntityID);
                references.AddReference(entity, ee, EReferenceType.INITANDRESYNC);
            }

            foreach (var i in entity.PinConnections)
            {
                // Only connections that IsInputPinForward accepts add a dependency.
                if (PinConnection.IsInputPinForward(i, scene))
                {
                    var ee = scene.FindEntity(i.ToEntity);
                    references.AddReference(entity, ee, EReferenceType.INITANDRESYNC);
                }
            }
        }



        /// <summary>
        /// Find the entity referenced by this. Null is returned if the reference is null, invalid,
        /// or the entity cannot be found.
        /// </summary>
        private Entity FindEntityByID( EntityReference r, Set<Entity> context )
        {
            if (r != null && !r.IsNull && !r.entityID.IsInvalid)
            {
                // The scene is searched first. The context set is a fallback for entities that are
                // not in the scene yet, found by a linear scan on ID.
                Entity e = scene.FindEntity(r.entityID);
                if (e == null)
                {
                    foreach (Entity cand in context)
                    {
                        if (cand.ID == r.entityID)
                        {
                            return cand;
                        }
                    }
                }
                return e;
            }
            return null;
        }

        #region Private Variables
        private readonly Scene scene;
        private readonly EntityReferenceTrackerBase<Entity> references = new EntityReferenceTrackerBase<Entity>();
        #endregion
    }
}
