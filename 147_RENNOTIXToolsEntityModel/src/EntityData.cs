/*
 * Each EntityData is one node in a tree of entities. A node holds its ID, name, type resource,
 * parent and children, and per-entity data: property values, extra data, attribute overrides, pin
 * connections, and exposed pins, entities, properties and interfaces. Nearly every mutator changes
 * local state first and then, only when the node has a Scene, calls a matching Raise method on
 * EntitySceneData so the scene learns of the change. Scene membership follows the parent: setting
 * Parent or TemporaryParent pushes the parent's scene down the whole subtree, and the Scene setter
 * removes the node from the old scene's tables and adds it to the new one's. A flat list of
 * entities can be linked into a tree through ParentId with ResolveParents. Attribute overrides
 * store extra values under "+name" keys and removed values under "-name" keys next to plain "name"
 * keys.
 */
namespace RENNOTIX.Tools.EntityModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.EntityModel.Debugger;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.TypeSystem;

    /// <summary>
    /// The debugger shows the entity's name and direct child count, and the visualizer attribute
    /// hooks the custom entity visualizer into the debugger.
    /// </summary>
    [DebuggerDisplay("EntityData {Name}, {ChildCount} children")]
    [DebuggerVisualizer(typeof(EntityDataVisualDebugger), typeof(EntityDataVisualizerObjectSource))]
    public class EntityData : INotifyPropertyChanged
    {
        /// <summary>
        /// May be null or empty; CollectUsedTypeResources skips such entities when gathering type
        /// resources.
        /// </summary>
        private ResourceID typeResource;
        /// <summary>
        /// Holds either the true parent or a temporary one; ParentIsTemporary tells which, and
        /// TemporaryParent writes this same field.
        /// </summary>
        private EntityData parent;
        private string name;
        /// <summary>
        /// The ID setter changes this field between unregistering from and re-registering with the
        /// scene.
        /// </summary>
        private EntityID id;
        private EntitySceneData scene;
        /// <summary>
        /// Holds only explicitly set values; SetDefaultPropertyValue removes the key, so a missing
        /// key means the property is at its default.
        /// </summary>
        private Dictionary<string, object> propertyValues = new Dictionary<string, object>();
        /// <summary>
        /// SetExtraData removes the key instead of storing null, so this map never gains a null
        /// value through that method.
        /// </summary>
        private Dictionary<string, object> extraData = new Dictionary<string, object>();
        /// <summary>
        /// Keys are a plain attribute name, "+name" for added values or "-name" for removed values;
        /// each key maps to several strings.
        /// </summary>
        private MultiMap<string, string> attributeOverrides = new MultiMap<string, string>();
        /// <summary>
        /// Each connection names its two ends by entity ID and pin name, so it does not hold
        /// references to EntityData objects.
        /// </summary>
        private List<PinConnectionData> pinConnections = new List<PinConnectionData>();
        /// <summary>
        /// Insertion order is kept; the Insert methods throw on duplicate names, which keeps names
        /// unique here and in exposedOutputPins.
        /// </summary>
        private List<PinInfo> exposedInputPins = new List<PinInfo>();
        private List<PinInfo> exposedOutputPins = new List<PinInfo>();
        /// <summary>
        /// List of ExposedPropertyInfo which contain information about how how aliased properties are exposed.
        /// </summary>
        private List<ExposedPropertyInfo> exposedPropertyInfos = new List<ExposedPropertyInfo>();
        /// <summary>
        /// Kept in step with exposedEntities: AddExposedEntity adds to both and RemoveExposedEntity
        /// removes from both, and HasExposedEntity reads only this list.
        /// </summary>
        private List<ExposedEntityInfo> exposedEntityInfos = new List<ExposedEntityInfo>();
        /// <summary>
        /// Maps (exposed-) alias name -> property references
        /// </summary>
        private MultiMap<string, PropertyReferenceData> propertyAliases = new MultiMap<string, PropertyReferenceData>();
        /// <summary>
        /// Maps an exposed interface name to the entity reference behind it; Add asserts the name
        /// is new.
        /// </summary>
        private Dictionary<string, EntityReference> exposedInterfaces = new Dictionary<string, EntityReference>();
        /// <summary>
        /// Maps an exposed entity name to its current target; a freshly added name maps to a new
        /// empty EntityReference until SetExposedEntity assigns one.
        /// </summary>
        private Dictionary<string, EntityReference> exposedEntities = new Dictionary<string, EntityReference>();
        /// <summary>
        /// Observable so that views bound to the children list see additions and removals.
        /// </summary>
        private IObservableList<EntityData> children = new ObservableList<EntityData>();
        /// <summary>
        /// Extra data key read by IsStickyIncludeRoot; the stored value must be a bool.
        /// </summary>
        public static readonly string StickyIncludeRootExtraDataKey = "StickyIncludeRoot";
        /// <summary>
        /// Joins names in Path and PathTo, so a grandchild of root "R" under "A" named "B" gets
        /// "R\A\B".
        /// </summary>
        public static readonly string EntityPathSeparator = "\\";
        /// <summary>
        /// Editor type overrides are stored as "propertyName;typeID" strings under "+EDITORTYPE"
        /// and read back under the plain key.
        /// </summary>
        private const string EDITORTYPE_KEY = "EDITORTYPE";

        /// <summary>
        /// Depth-first walk that adds this entity's type resource and then recurses into each
        /// child, all into the one collection passed down.
        /// </summary>
        private void CollectUsedTypeResources(Set<ResourceID> typeIds)
        {
            if (!typeResource.IsNullOrEmpty())
            {
                typeIds.Add(typeResource);
            }
            foreach (EntityData child in children)
            {
                child.CollectUsedTypeResources(typeIds);
            }
        }
        /// <summary>
        /// The scene type yields an EntitySceneData and the name argument is not used for it; every
        /// other type gets a plain EntityData with a fresh unique ID.
        /// </summary>
        public static EntityData CreateEntity(ResourceID typeResource, String name)
        {
            if (typeResource == EntityType.SCENE_TYPE_RESOURCE)
            {
                return new EntitySceneData();
            }
            return new EntityData(name, typeResource);
        }
        /// <summary>
        /// Changing the ID keeps the scene tables, the children's ParentId values and listeners
        /// consistent.
        /// </summary>
        public EntityID ID
        {
            get { return id; }
            set 
            {
                // Kept so the scene can be told both the new and the old ID at the end.
                EntityID previousID = id;

                // updated the instance tables
                if (Scene != null)
                {
                    // Unregisters while id still holds the old value, so the scene can find the
                    // old entry before the new ID is stored.
                    Scene.RemoveEntityFromScene(this);
                }
                id = value;
                if (Scene != null)
                {
                    Scene.AddEntityToScene(this);
                }

                // The unregister/register pair above runs even when the value is unchanged; only
                // the child updates and events are skipped.
                if (id == previousID)
                {
                    return;
                }

                // handle children
                foreach (EntityData child in Children)
                {
                    // Temporary children keep a ParentId that points at their real parent
                    // elsewhere, so only true children follow the new ID.
                    if (child.ParentIsTemporary == false)
                    {
                        child.ParentId = id;
                    }
                }

                RaisePropertyChanged("ID");
                if (Scene != null)
                {
                    Scene.RaiseEntityIDChanged(this, id, previousID);
                }
            }
        }
        public String Name
        {
            get { return name; }
            // No equality check is made, so listeners and the scene are notified on every
            // assignment, with the old name passed to the scene.
            set 
            {
                string previousName = name;
                name = value;
                RaisePropertyChanged("Name");
                if (Scene != null)
                {
                    Scene.RaiseEntityRenamed(this, name, previousName);
                }
            }
        }
        /// <summary>
        /// Full path from the root, root name included; a root entity's path is just its name.
        /// </summary>
        public String Path 
        {
            get
            {
                if (Parent == null)
                {
                    return Name;
                }
                else
                {
                    return Parent.Path + EntityPathSeparator + Name;
                }
            }
        }
        /// <summary>
        /// Path relative to an ancestor, which is excluded: for R\A\B, B.PathTo(R) gives "A\B". If
        /// entityData is not an ancestor (or is this entity itself), the walk runs to the root and
        /// the full path "R\A\B" is returned.
        /// </summary>
        public String PathTo(EntityData entityData)
        {
            if (Parent == null || Parent == entityData)
            {
                return Name;
            }
            else
            {
                return Parent.PathTo(entityData) + EntityPathSeparator + Name;
            }
        }
        /// <summary>
        /// Names from just below the root down to this entity, top first: for R\A\B it yields
        /// ["A","B"], and for the root an empty list. The root is left out because the loop stops
        /// at the entity whose Parent is null.
        /// </summary>
        public IEnumerable<string> PathWithoutSceneAsList
        {
            get
            {
                List<string> names = new List<string>();
                for (EntityData entity = this; entity.Parent != null; entity = entity.Parent)
                {
                    names.Add(entity.Name);
                }
                // The loop collects names bottom-up, so reversing puts them in the order
                // FindEntityByName expects when called on the root.
                names.Reverse();
                return names;
            }
        }
        public ResourceID TypeResource
        {
            get { return typeResource; }
            // Plain assignment: no PropertyChanged or scene event is raised when the type changes.
            set
			{
				typeResource = value;
			}
        }
        /// <summary>
        /// The persistent link to the parent, used by ResolveParents; the Parent and ID setters
        /// keep it current, while TemporaryParent leaves it alone.
        /// </summary>
        public EntityID ParentId { get; set; }
        /// <summary>
        /// True while the entity sits under a parent set through TemporaryParent; the ID setter
        /// reads it to leave such children's ParentId untouched.
        /// </summary>
        protected bool ParentIsTemporary { get; set; }
        /// <summary>
        /// Properties <see cref="Parent"/> and <see cref="TemporaryParent"/> have special accessors (See below) which will
        /// change the value of corresponding field of this object.
        /// 
        /// The <see cref="Scene"/> of the entity and of its <see cref="Children"/> will also be changed, in order to ensure that
        /// children of an entity share the same scene as their parent, be it true or temporary.
        /// 
        /// This pair of properties aim to provide a way to transiently place an entity as the parent of a list of entities,
        /// whose own's <see cref="ParentId"/> refers to another entity.
        /// </summary>
        public EntityData Parent
        {
            get { return parent; }
            set
            {
                // The flag is cleared even when the parent is unchanged, so reassigning the same
                // parent turns a temporary parent into a true one.
                ParentIsTemporary = false;
                if (parent != value)
                {
                    parent = value;
                    if (parent == null)
                    {
                        // Detaching takes the whole subtree out of its scene and clears the parent
                        // link to EntityID.Empty.
                        Scene = null;
                        ParentId = EntityID.Empty;
                    }
                    else
                    {
                        // The scene is set before ParentId, so the subtree is registered with the
                        // new parent's scene before the parent link changes.
                        Scene = parent.Scene;
                        ParentId = parent.ID;
                    }
                    RaisePropertyChanged("Parent");
                }
            }
        }
        /// <summary>
        /// Write-only; the temporary parent is read back through Parent. It moves the subtree into
        /// the parent's scene but does not touch ParentId.
        /// </summary>
        public EntityData TemporaryParent
        {
            set
            {
                ParentIsTemporary = true;
                if (parent != value)
                {
                    parent = value;
                    Scene = (parent != null) ? parent.Scene : null;
                    RaisePropertyChanged("Parent");
                }
            }
        }
        /// <summary>
        /// Virtual with a protected setter; outside code changes it only through Parent,
        /// TemporaryParent or CopyTo.
        /// </summary>
        public virtual EntitySceneData Scene
        {
            get { return scene; }
            protected set
            {
                // Setting the same scene again does nothing, which also stops the recursion into
                // children.
                if (value != scene)
                {
                    if (scene != null)
                    {
                        scene.RemoveEntityFromScene(this);
                    }
                    scene = value;
                    if (scene != null)
                    {
                        scene.AddEntityToScene(this);
                    }
                    foreach (EntityData entity in Children)
                    {
                        // Recursing makes every descendant leave the old scene and join the new
                        // one, so a subtree never spans two scenes.
                        entity.Scene = value;
                    }
                }
            }
        }

        /// <summary>
        /// Walks from this entity to the root and compares IDs, not references, so an entity with
        /// the same ID as an ancestor also matches. A null argument throws NullReferenceException.
        /// </summary>
        public bool IsSelfOrDescendantOf(EntityData entity)
        {
            for (EntityData cur = this; cur != null; cur = cur.Parent)
            {
                if (cur.ID == entity.id)
                {
                    return true;
                }
            }
            return false;
        }
        public IEnumerable<EntityData> DescendantsAndSelf { get { return AllEntitiesRecursive; } }
        /// <summary>
        /// Excludes the case where both share an ID, so an entity is not its own descendant.
        /// </summary>
        public bool IsDescendantOf(EntityData entity) { return entity.id != id && IsSelfOrDescendantOf(entity); }
        public IEnumerable<EntityData> Descendants { get { return ChildrenRecursive; } }

        /// <summary>
        /// Checks the relation from the other side, so it walks up from the argument.
        /// </summary>
        public bool IsSelfOrAncestorOf(EntityData entity) { return entity.IsSelfOrDescendantOf(this); }
        /// <summary>
        /// Lazy sequence from this entity up to the root; it is re-read on each enumeration, so it
        /// follows later parent changes.
        /// </summary>
        public IEnumerable<EntityData> AncestorsAndSelf
        {
            get
            {
                for (EntityData node = this; node != null; node = node.Parent)
                {
                    yield return node;
                }
            }
        }
        public bool IsAncestorOf(EntityData entity) { return entity.IsDescendantOf(this); }
        /// <summary>
        /// Starts at the parent; a root gets an empty array.
        /// </summary>
        public IEnumerable<EntityData> Ancestors
        {
            get
            {
                if (Parent == null)
                {
                    return new EntityData[0];
                }
                return Parent.AncestorsAndSelf;
            }
        }
        public bool IsStickyIncludeRoot
        {
            get
            {
                object value;
                // Missing key gives false; a stored value that is not a bool makes the unboxing
                // cast throw InvalidCastException.
                return TryGetExtraData(StickyIncludeRootExtraDataKey, out value) && (bool)value;
            }
        }
        public int ChildCount
        {
            get { return children.Count; }
        }
        public bool HasChildren
        {
            get { return children.Count != 0; }
        }

        public IEnumerable<EntityData> Children
        {
            get { return children; }
        }
        /// <summary>
        /// Pre-order, depth-first, excluding this entity: for R with children A(B) and C it yields
        /// A, B, C.
        /// </summary>
        public IEnumerable<EntityData> ChildrenRecursive
        {
            get
            {
                foreach (EntityData entity in Children)
                {
                    yield return entity;
                    foreach (EntityData child in entity.ChildrenRecursive)
                    {
                        yield return child;
                    }
                }
            }
        }
        /// <summary>
        /// The entities overrides the Type's attributes, to allow them being modified
        /// only in a few requisited cases.
        /// 
        /// Will be used in <seealso cref="GetEntityAttributes(EntityType)"/>
        /// </summary>
        public MultiMap<string, string> AttributeOverrides
        {
            get { return attributeOverrides; }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each new entity gets a distinct
        /// ID string.
        /// </summary>
        public static EntityID GetUniqueEntityID()
        {
            return new EntityID(Guid.NewGuid().ToString("N"));
        }
        /// <summary>
        /// Starts from a copy of the type's overrides (none when entityType is null), merges this
        /// entity's overrides on top through EntityType.MergeAttributeOverrides, and returns the
        /// flattened result of EntityType.FlattenAttributeOverrides.
        /// </summary>
        public MultiMap<string, string> GetEntityAttributes(EntityType entityType)
        {
            MultiMap<string, string> result = new MultiMap<string, string>();
            if (entityType != null)
            {
                result.Assign(entityType.AttributeOverrides);
            }

            EntityType.MergeAttributeOverrides(result, AttributeOverrides);

            return EntityType.FlattenAttributeOverrides(result);
        }
        /// <summary>
        /// Counts this entity's own overrides only, not those of its type.
        /// </summary>
        public int GetNumInstanceAttributes()
        {
            return attributeOverrides.Count;
        }
        /// <summary>
        /// Appends to the caller's list. Type values under "name" and "+name" come first, with no
        /// duplicate check. Instance values under "name" and "+name" follow, skipping ones already
        /// present. Last, every value under "-name" is removed once. Example: type EDITOR=[a],
        /// instance +EDITOR=[b] and -EDITOR=[a] give [b].
        /// </summary>
        public void GetAttributeValues(EntityType entityType, string attrName, List<string> values)
        {
            String addPostfix = "+" + attrName;

            if (entityType != null)
            {
                foreach (string entityTypeValue in entityType.AttributeOverrides[attrName])
                {
                    values.Add(entityTypeValue);
                }

                foreach (string entityTypeValue in entityType.AttributeOverrides[addPostfix])
                {
                    values.Add(entityTypeValue);
                }
            }

            // Without instance overrides the result is the type's values unchanged, including
            // duplicates.
            if (AttributeOverrides.Count > 0)
            {
                foreach (string instanceValue in AttributeOverrides[attrName])
                {
                    if (!values.Contains(instanceValue))
                    {
                        values.Add(instanceValue);
                    }
                }

                foreach (string instanceValue in AttributeOverrides[addPostfix])
                {
                    if (!values.Contains(instanceValue))
                    {
                        values.Add(instanceValue);
                    }
                }

                // last step, remove all
                string remPostFix = "-" + attrName;
                foreach (string instanceValue2 in AttributeOverrides[remPostFix])
                {
                    // List.Remove drops only the first match, so a value listed twice by the type
                    // keeps one copy; values the caller had put in the list before the call can be
                    // removed too.
                    values.Remove(instanceValue2);
                }
            }
        }
        /// <summary>
        /// Precedence is instance "-name" (false), then instance "+name" (true), then the type's
        /// "name" or "+name". The instance's plain "name" key is not consulted here. entityType is
        /// dereferenced without a null check whenever the instance overrides do not decide the
        /// answer.
        /// </summary>
        public bool HasAttributeValue(EntityType entityType, string attrName, string attrValue)
        {
            string addPostfix = "+" + attrName;

            if (AttributeOverrides.Count > 0)
            {
                string removePostfix = "-" + attrName;
                if (AttributeOverrides[removePostfix].Contains(attrValue))
                {
                    return false;
                }

                if (AttributeOverrides[addPostfix].Contains(attrValue))
                {
                    return true;
                }
            }

            if (entityType.AttributeOverrides[attrName].Contains(attrValue))
            {
                return true;
            }

            if (entityType.AttributeOverrides[addPostfix].Contains(attrValue))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// True if the type or instance declares the attribute under "name" or "+name". If the type
        /// declares it and the instance has a "-name" key, the full value list is built and must
        /// stay non-empty. Example: type EDITOR=[a] with instance -EDITOR=[a] gives false.
        /// </summary>
        public bool HasAttribute(EntityType entityType, string attrName)
        {
            bool result = false;
            string addPostfix = "+" + attrName;

            if (entityType != null)
            {
                result = (entityType.AttributeOverrides.ContainsKey(attrName) || entityType.AttributeOverrides.ContainsKey(addPostfix));
            }

            if (AttributeOverrides.Count > 0)
            {
                if (!result)
                {
                    result = (AttributeOverrides.ContainsKey(attrName) || AttributeOverrides.ContainsKey(addPostfix));
                }
                else if (AttributeOverrides.ContainsKey("-" + attrName))
                {
                    List<string> values = new List<string>();
                    GetAttributeValues(entityType, attrName, values);
                    result = (values.Count > 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the live dictionary; writes through it bypass SetPropertyValue and raise no
        /// scene events.
        /// </summary>
        public IDictionary<string, object> PropertyValues
        {
            get { return propertyValues; }
        }
        public IEnumerable<string> PropertyNames
        {
            get { return propertyValues.Keys; }
        }
        /// <summary>
        /// Starts with an empty handler so RaisePropertyChanged can invoke it without a null check;
        /// it fires only for ID, Name and Parent, while property values are reported to the scene
        /// instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public bool TryGetPropertyValue(string propertyName, out object value)
        {
            return propertyValues.TryGetValue(propertyName, out value);
        }
        /// <summary>
        /// Returns null both for an unset property and for one explicitly set to null; use
        /// TryGetPropertyValue to tell them apart.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            if (propertyValues.TryGetValue(propertyName, out value))
            {
                return value;
            }
            return null;
        }
        public void SetPropertyValue(string propertyName, object newValue)
        {
            object value;
            // The old value is read first (null when unset) so the scene can be given it after the
            // overwrite.
            propertyValues.TryGetValue(propertyName, out value);
            // A null newValue is stored as a key with null, unlike SetDefaultPropertyValue, which
            // removes the key.
            propertyValues[propertyName] = newValue;
            RaisePropertyChanged(propertyName, newValue, value, true);
        }
        /// <summary>
        /// Leaves the stored values untouched and only forwards a change to the scene with
        /// raiseModified false, for callers that have already updated the data.
        /// </summary>
        public void NotifyPropertyChangedNotModified(string propertyName, object newValue, object oldValue)
        {
            RaisePropertyChanged(propertyName, newValue, oldValue, false);
        }
        /// <summary>
        /// Picks the scene event by the exact runtime type of the new value, or of the old value
        /// when the new one is null. Only EntityReference and List&lt;EntityReference&gt; count,
        /// not subclasses. The scene is given the old value; the new one stays readable on the
        /// entity.
        /// </summary>
        private void RaisePropertyChanged(string propertyName, object value, object oldValue, bool raiseModified)
        {
            if (Scene != null)
            {
                bool isEntityReference = false;
                if (value != null)
                {
                    Type type = value.GetType();
                    isEntityReference = (type == typeof(EntityReference) || type == typeof(List<EntityReference>));
                }
                else if (oldValue != null)
                {
                    Type type = oldValue.GetType();
                    isEntityReference = (type == typeof(EntityReference) || type == typeof(List<EntityReference>));
                }

                if (isEntityReference)
                {
                    Scene.RaiseEntityReferenceChanged(this, propertyName, oldValue, raiseModified);
                }
                else
                {
                    Scene.RaiseEntityPropertyValueChanged(this, propertyName, oldValue, raiseModified);
                }
            }
        }
        /// <summary>
        /// Removes an explicit value so the property falls back to its default. No event is raised
        /// when the key was absent or the old value was null, though the key is still removed in
        /// the latter case.
        /// </summary>
        public void SetDefaultPropertyValue(string propertyName)
        {
            object oldValue;
            bool isSet = propertyValues.TryGetValue(propertyName, out oldValue);
            if (isSet)
            {
                propertyValues.Remove(propertyName);
                if (Scene != null && oldValue != null)
                {
                    Type type = oldValue.GetType();
                    if (type == typeof(EntityReference) || type == typeof(List<EntityReference>))
                    {
                        Scene.RaiseEntityReferenceChanged(this, propertyName, oldValue, true);
                    }
                    else
                    {
                        Scene.RaiseEntityPropertyValueChanged(this, propertyName, oldValue, true);
                    }
                }
            }
        }
        /// <summary>
        /// Live view of the extra data keys; changing extra data while enumerating it throws.
        /// </summary>
        public IEnumerable<string> ExtraDataKeys
        {
            get { return extraData.Keys; }
        }
        public IEnumerable<KeyValuePair<string, object>> ExtraData
        {
            get { return extraData; }
        }
        
        public bool TryGetExtraData(string key, out object value)
        {
            return extraData.TryGetValue(key, out value);
        }

        /// <summary>
        /// The field is replaced by a new MultiMap built from the argument, so a map obtained
        /// earlier from AttributeOverrides no longer reflects this entity.
        /// </summary>
        public void SetAttributeOverrides(MultiMap<string, string> newAttributeOverrides)
        {
            attributeOverrides = new MultiMap<string, string>(newAttributeOverrides);
            if (Scene != null)
            {
                Scene.RaiseEntityAttributeOverridesChanged(this);
            }
        }
        public void SetExtraData(string key, object value)
        {
            // Null means remove, so storing null is the same as RemoveExtraData except that the
            // scene event is raised either way.
            if (value == null)
            {
                extraData.Remove(key);
            }
            else
            {
                extraData[key] = value;
            }
            if (Scene != null)
            {
                Scene.RaiseEntityExtraDataChanged(this, key);
            }
        }
        public void RemoveExtraData(string key)
        {
            extraData.Remove(key);
            if (Scene != null)
            {
                Scene.RaiseEntityExtraDataChanged(this, key);
            }
        }
        /// <summary>
        /// Works on a copy of the overrides and stores it back through SetAttributeOverrides.
        /// Entries under "+EDITORTYPE" are "propertyName;typeID". The first entry whose text before
        /// the first ';' equals propertyName is dropped, then a new one is added unless typeID is
        /// null. Example: "Color" with typeID X becomes "Color;X". A null typeID only clears the
        /// override.
        /// </summary>
        public void SetPropertyEditorType(String propertyName, ResourceID typeID)
        {
            MultiMap<string, string> attrOverrides = new MultiMap<string, string>(this.AttributeOverrides);
            List<string> typePropOverrides = attrOverrides["+" + EntityData.EDITORTYPE_KEY];

            // find an existing +EDITORTYPE in this entity
            string existingOverride = typePropOverrides.FirstOrDefault(e => (e.Split(';')).First() == propertyName);
            if (existingOverride != null)
            {
                typePropOverrides.Remove(existingOverride);
            }

            // and add a new override for this property
            if (typeID != null)
            {
                string val = String.Join(";", new string[] { propertyName, typeID.ToString() });
                typePropOverrides.Add(val);
            }

            // Raises the attribute-overrides event; the modified and editor-type events below
            // follow it.
            SetAttributeOverrides(attrOverrides);

            if (Scene != null)
            {
                Scene.RaiseEntitiesModified(new EntityData[] { this });
                Scene.RaisePropertyEditorTypeChanged(this);
            }
        }
        /// <summary>
        /// Reads EDITORTYPE from the merged and flattened attributes of type and instance. When
        /// several entries name the property, the last one wins, and the text after the last ';'
        /// becomes the ResourceID. Example: "Color;X" gives X. Returns null when the key or a match
        /// is missing.
        /// </summary>
        public ResourceID GetPropertyEditorType(EntityType entityType, string propertyName)
        {
            List<string> typeOverrides;
            this.GetEntityAttributes(entityType).TryGetValues(EntityData.EDITORTYPE_KEY, out typeOverrides);
            if (typeOverrides == null)
            {
                return null;
            }
            var foundOverride = typeOverrides.Select(new Func<string, string[]>(e => e.Split(new char[] { ';' }))).LastOrDefault(t => t.First() == propertyName);
            if (foundOverride != null)
            {
                return new ResourceID(foundOverride.Last());
            }
            return null;
        }

        /// <summary>
        /// Public constructor; every entity built this way gets a new unique ID.
        /// </summary>
        public EntityData(string name, ResourceID typeResource) : this(GetUniqueEntityID(), name, typeResource) { }
        /// <summary>
        /// Starts with no parent, no scene, no children and an empty ParentId; subclasses that must
        /// keep a given ID use this one.
        /// </summary>
        protected EntityData(EntityID id, string name, ResourceID typeResource)
        {
            this.id = id;
            this.name = name;
            this.typeResource = typeResource;
            ParentId = EntityID.Empty;
            ParentIsTemporary = false;
        }
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Converts entitySoup to a dictionary like { entity.ID => entity for entity in entitySoup } and invokes
        /// ResolveParents(IDictionary, IEnumerable) with that dictionary. Note that a new dictionary is created for every invocation.
        /// </summary>
        public static IEnumerable<EntityData> ResolveParents(IEnumerable<EntityData> entitySoup, IEnumerable<EntityData> entitiesToResolve)
        {
            // Empty input returns early, so the lookup dictionary is not built.
            if (EnumerableUtil.IsEmpty(entitiesToResolve))
            {
                return new EntityData[0];
            }
            // ToDictionary throws ArgumentException if the soup has two entities with the same ID.
            var entityLookup = entitySoup.ToDictionary((e) => e.ID);
            return ResolveParents(entityLookup, entitiesToResolve);
        }

        /// <summary>
        /// Creates a parent-child relationship between the elements of entitiesToResolve, using the
        /// entitiesToResolve.ParentId field as a pointer to an entity keyed by the keys of entityLookup.
        /// Every entity is added as a child of the entity it resolves to. Any entities (roots) for which ParentId 
        /// was not found in the entityLookup will be returned.
        /// </summary>
        public static IEnumerable<EntityData> ResolveParents(IDictionary<EntityID, EntityData> entityLookup, IEnumerable<EntityData> entitiesToResolve)
        {
            if (EnumerableUtil.IsEmpty(entitiesToResolve))
            {
                return new EntityData[0];
            }
            
            // Groups entities by the entity their ParentId resolves to; those whose ParentId is
            // not in the lookup, including EntityID.Empty, gather under the null key. ToLookup
            // runs at once, so all linking below happens before the method returns.
            ILookup<EntityData, EntityData> entityResolvedByParent =
                entitiesToResolve.ToLookup(entity => entityLookup.GetValueOrDefault(entity.ParentId));
            foreach (var entry in entityResolvedByParent)
            {
                if (entry.Key != null)
                {
                    // Each child must be parentless (asserted); the scene gets a hierarchy-add
                    // event but no modified event.
                    entry.Key.AddChildrenNotModified(entry.ToArray());
                }
            }
            // A missing key yields an empty sequence, so with every entity resolved the result is
            // empty.
            return entityResolvedByParent[null];
        }
        /// <summary>
        /// Copies every collection into new containers, with the same elements, and rebuilds the
        /// children recursively with their original IDs and ParentIds. parent and scene are set on
        /// the fields directly, so no scene registration or events happen. The destination's own
        /// ID, name and type are left to the caller.
        /// </summary>
        protected virtual void CopyTo(EntitySceneData sceneDestination, EntityData parentDestination, EntityData destination)
        {
            destination.parent = parentDestination;
            destination.propertyValues = new Dictionary<string, object>(propertyValues);
            destination.extraData = new Dictionary<string, object>(extraData);
            destination.attributeOverrides = new MultiMap<string, string>(attributeOverrides);
            destination.scene = sceneDestination;
            destination.pinConnections = new List<PinConnectionData>(pinConnections);
            destination.exposedInputPins = new List<PinInfo>(exposedInputPins);
            destination.exposedOutputPins = new List<PinInfo>(exposedOutputPins);
            destination.exposedPropertyInfos = new List<ExposedPropertyInfo>(exposedPropertyInfos);
            destination.exposedEntityInfos = new List<ExposedEntityInfo>(exposedEntityInfos);
            destination.propertyAliases = new MultiMap<string, PropertyReferenceData>(propertyAliases);
            destination.exposedInterfaces = new Dictionary<string, EntityReference>(exposedInterfaces);
            destination.exposedEntities = new Dictionary<string, EntityReference>(exposedEntities);
            destination.children = new ObservableList<EntityData>();
            foreach (var entity in children)
            {
                // Each child copy is a plain EntityData. ID is assigned while the copy has no
                // scene or children yet, so the ID setter only stores it.
                EntityData childDestination = new EntityData(entity.name, entity.typeResource)
                {
                    ID = entity.id,
                    ParentId = entity.ParentId
                };
                // Recurses with the copy as parent, so the whole subtree is wired to the same
                // destination scene.
                entity.CopyTo(sceneDestination, destination, childDestination);
                destination.children.Add(childDestination);
            }
        }
        /// <summary>
        /// Returns the type resources used by this entity and all its descendants.
        /// </summary>
        public Set<ResourceID> CollectUsedTypeResources()
        {
            Set<ResourceID> typeIds = new Set<ResourceID>();
            CollectUsedTypeResources(typeIds);
            return typeIds;
        }
        /// <summary>
        /// Each entity must currently be a child of oldParent (asserted). Removing sets its Parent
        /// and Scene to null, and adding puts it back into destination's scene. One Move event and
        /// one modified event then cover the whole batch, through oldParent's scene, which must be
        /// non-null.
        /// </summary>
        public static void MoveEntities(IEnumerable<EntityData> entities, EntityData oldParent, EntityData destination)
        {
            foreach (EntityData entity in entities)
            {
                G2Debug.Assert(entity.Parent == oldParent);
                oldParent.RemoveChildInternal(entity);
                destination.AddChildInternal(entity);
            }
            EntitySceneData Scene = oldParent.Scene;
            G2Debug.Assert(Scene != null);
            Scene.RaiseHierarchyChanged(EntitySceneData.HierarchyChangeType.Move, oldParent, destination, entities);
            Scene.RaiseEntitiesModified(entities);
        }
        /// <summary>
        /// Raises the hierarchy-add event before the modified event, and only while this entity has
        /// a scene.
        /// </summary>
        public void AddChild(EntityData entity)
        {
            AddChildInternal(entity);
            RaiseAddedToScene(new EntityData[] { entity });
            RaiseEntitiesModified(new EntityData[] { entity });
        }
        /// <summary>
        /// Links all entities first and then raises one add event and one modified event for the
        /// whole batch.
        /// </summary>
        public void AddChildren(IEnumerable<EntityData> entities)
        {
            foreach (EntityData entity in entities)
            {
                AddChildInternal(entity);
            }
            RaiseAddedToScene(entities);
            RaiseEntitiesModified(entities);
        }
        /// <summary>
        /// Same as AddChildren without the modified event; ResolveParents uses it to rebuild a
        /// loaded tree.
        /// </summary>
        public void AddChildrenNotModified(IEnumerable<EntityData> entities)
        {
            foreach (EntityData entity in entities)
            {
                AddChildInternal(entity);
            }
            RaiseAddedToScene(entities);
        }
        /// <summary>
        /// Adds entities as temporary children; where
        /// <see cref="EntityData.TemporaryParent"/>/<see cref="EntityData.ParentIsTemporary"/> is set
        /// and no ID is established for the entities
        /// </summary>
        /// <param name="entities"></param>
        public void AddChildrenTemporary(IEnumerable<EntityData> entities)
        {
            // Each entity gets a temporary parent, taking this entity's scene but keeping its
            // ParentId; the list is appended afterward, and only the add event is raised.
            foreach (var entity in entities)
            {
                G2Debug.Assert(entity.Parent == null, "Can not add Entity that already has a parent");
                entity.TemporaryParent = this;
            }
            children.AddRange(entities);
            RaiseAddedToScene(entities);
        }
        /// <summary>
        /// Returns the first child entity having the same name as <paramref name="name"/>
        /// </summary>
        public EntityData FindChildByName(string name)
        {
            // Only direct children are searched, and with duplicate names the first in child order
            // wins.
            return Children.FirstOrDefault(e => e.Name == name);
        }
        private void RaiseAddedToScene(IEnumerable<EntityData> entities)
        {
            if (Scene != null)
            {
                // Add events carry no old parent and this entity as the new one.
                Scene.RaiseHierarchyChanged(EntitySceneData.HierarchyChangeType.Add, null, this, entities);
            }
        }
        private void RaiseRemovedFromScene(IEnumerable<EntityData> entities, bool raiseModifiedEvent = true)
        {
            if (Scene != null)
            {
                // Remove events carry this entity as the old parent and none as the new one; the
                // modified event can be suppressed.
                Scene.RaiseHierarchyChanged(EntitySceneData.HierarchyChangeType.Remove, this, null, entities);
                if (raiseModifiedEvent) Scene.RaiseEntitiesModified(entities);
            }
        }
        private void RaiseEntitiesModified(IEnumerable<EntityData> entities)
        {
            if (Scene != null)
            {
                Scene.RaiseEntitiesModified(entities);
            }
        }
        /// <summary>
        /// After removal the child has no parent, no scene and an empty ParentId, through the
        /// Parent setter. raiseModifiedEvent false suppresses only the modified event.
        /// </summary>
        public void RemoveChild(EntityData entity, bool raiseModifiedEvent = true)
        {
            RemoveChildInternal(entity);
            RaiseRemovedFromScene(new EntityData[] { entity }, raiseModifiedEvent);
        }
        public void RemoveChildren(IEnumerable<EntityData> entities, bool raiseModifiedEvent = true)
        {
            foreach (EntityData entity in entities)
            {
                RemoveChildInternal(entity);
            }
            RaiseRemovedFromScene(entities, raiseModifiedEvent);
        }
        /// <summary>
        /// Searches direct children only; FindEntityRecursive searches the whole subtree.
        /// </summary>
        public EntityData FindChild(EntityID childID)
        {
            return Children.FirstOrDefault(entity => entity.ID == childID);
        }
        /// <summary>
        /// Includes this entity itself in the search, in pre-order.
        /// </summary>
        public EntityData FindEntityRecursive(EntityID descendantID)
        {
            return AllEntitiesRecursive.FirstOrDefault(entity => entity.ID == descendantID);
        }
        /// <summary>
        /// Follows one name per level, taking the first child with that name. An empty path returns
        /// this entity and any missing segment returns null. Example:
        /// root.FindEntityByName(["A","B"]) finds R\A\B.
        /// </summary>
        public EntityData FindEntityByName(IEnumerable<String> path)
        {
            EntityData entityData = this;
            foreach (string pathSegment in path)
            {
                entityData = entityData.Children.FirstOrDefault(child => child.Name == pathSegment);
                if (entityData == null)
                {
                    return null;
                }
            }
            return entityData;
        }

        /// <summary>
        /// Pre-order including this entity: for R with children A(B) and C it yields R, A, B, C.
        /// </summary>
        public IEnumerable<EntityData> AllEntitiesRecursive
        {
            get
            {
                yield return this;
                foreach (EntityData child in children)
                {
                    foreach (EntityData entity in child.AllEntitiesRecursive)
                    {
                        yield return entity;
                    }
                }
            }
        }
        #region Pin connections...
        /// <summary>
        /// No duplicate check is made; HasPinConnection can test first.
        /// </summary>
        public void AddPinConnection(PinConnectionData pinConnection)
        {
            pinConnections.Add(pinConnection);
            if (Scene != null)
            {
                Scene.RaisePinConnectionsAdded(this, new PinConnectionData[] { pinConnection });
            }
        }
        /// <summary>
        /// The scene receives the caller's collection as given, and is notified even when it is
        /// empty.
        /// </summary>
        public void AddPinConnections(ICollection<PinConnectionData> newPins)
        {
            pinConnections.AddRange(newPins);
            if (Scene != null)
            {
                Scene.RaisePinConnectionsAdded(this, newPins);
            }
        }
        /// <summary>
        /// Builds the connection from its four parts and adds it through the single-connection
        /// overload, so the same event is raised.
        /// </summary>
        public void AddPinConnection(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName)
        {
            PinConnectionData pinConnection = new PinConnectionData(fromEntity, fromPinName, toEntity, toPinName);
            AddPinConnection(pinConnection);
        }
        public void RemovePinConnection(PinConnectionData pinConnection)
        {
            // Removal matches by equality of PinConnectionData; a failure only triggers the
            // assertion, and the removed event is still raised.
            bool success = pinConnections.Remove(pinConnection);
            G2Debug.Assert(success, String.Format("Failed to remove pin connection '{0}'!", pinConnection));
            if (Scene != null)
            {
                Scene.RaisePinConnectionsRemoved(this, new PinConnectionData[] { pinConnection });
            }
        }
        public void RemovePinConnections(ICollection<PinConnectionData> connections)
        {
            foreach (PinConnectionData pinConnection in connections)
            {
                bool success = pinConnections.Remove(pinConnection);
                G2Debug.Assert(success, String.Format("Failed to remove pin connection '{0}'!", pinConnection));
            }
            // An empty collection raises no event; the caller's collection is passed to the scene
            // as given.
            if (Scene != null && connections.Count > 0)
            {
                Scene.RaisePinConnectionsRemoved(this, connections);
            }
        }
        public IEnumerable<PinConnectionData> GetPinConnectionsToFromEntity(EntityData entity)
        {
            // Matches either end by ID. ToList takes a snapshot, so the caller can remove those
            // connections from PinConnections while iterating.
            return this.pinConnections.Where(c => c.FromEntity == entity.ID || c.ToEntity == entity.ID).ToList();
        }
        /// <summary>
        /// All four parts must match exactly; the direction of the connection matters.
        /// </summary>
        public bool HasPinConnection(EntityID fromEntity, string fromPinName, EntityID toEntity, string toPinName)
        {
            return pinConnections.Any(c =>
                c.FromEntity == fromEntity && c.FromPinName == fromPinName &&
                c.ToEntity == toEntity && c.ToPinName == toPinName);
        }
        /// <summary>
        /// Live list; adding or removing through it raises no scene events.
        /// </summary>
        public List<PinConnectionData> PinConnections { get { return pinConnections; } }
        #endregion
        #region Exposed Pins...
        public bool HasExposedInputPin(string pinName)
        {
            return exposedInputPins.Contains(p => p.Name == pinName);
        }
        /// <summary>
        /// The position of <paramref name="pinInfo"/> in exposedInputPins is ultimately determined by 
        /// where the method has been invoked from (because exposedInputPins is a List and not SortedList.)
        /// </summary>
        public void AddExposedInputPin(PinInfo pinInfo)
        {
            // Appends at the end by inserting at index Count, so the same duplicate check and
            // event apply.
            InsertExposedInputPin(exposedInputPins.Count, pinInfo);
        }
        /// <summary>
        /// Linear search by name; -1 when absent.
        /// </summary>
        public int GetExposedInputPinIndex(string pinName)
        {
            for (int i = 0; i < exposedInputPins.Count; ++i)
            {
                if (exposedInputPins[i].Name == pinName)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Throws ArgumentException for a duplicate name before the list changes; List.Insert
        /// throws ArgumentOutOfRangeException for an index below 0 or above Count. The scene event
        /// carries the pin's name and data type.
        /// </summary>
        public void InsertExposedInputPin(int index, PinInfo pinInfo)
        {
            if (HasExposedInputPin(pinInfo.Name))
            {
                throw new ArgumentException(String.Format(
                    "Exposed input pin '{0}' already exists on entity '{1}'",
                    pinInfo.Name, this.Path));
            }
            exposedInputPins.Insert(index, pinInfo);
            if (Scene != null)
            {
                Scene.RaiseExposedInputPinAdded(this, pinInfo.Name, pinInfo.DataTypeID);
            }
        }
        public void RemoveExposedInputPin(string exposedPinName)
        {
            // Success means exactly one pin had that name; the removed event is raised whether or
            // not one was found.
            bool success = exposedInputPins.RemoveAll(p => p.Name == exposedPinName) == 1;
            G2Debug.Assert(success, String.Format("Failed to remove exposed input pin '{0}'!", exposedPinName));
            if (Scene != null)
            {
                Scene.RaiseExposedInputPinRemoved(this, exposedPinName);
            }
        }
        /// <summary>
        /// Returns the first pin with the name, or null when none matches.
        /// </summary>
        public PinInfo? FindExposedInputPin(string pinName)
        {
            foreach (PinInfo pin in exposedInputPins)
            {
                if (pin.Name == pinName)
                {
                    return pin;
                }
            }
            return null;
        }
        /// <summary>
        /// Output pins follow the same rules as input pins: unique names, ordered list, events only
        /// with a scene.
        /// </summary>
        public bool HasExposedOutputPin(string pinName)
        {
            return exposedOutputPins.Contains(p => p.Name == pinName);
        }
        public void AddExposedOutputPin(PinInfo pinInfo)
        {
            // Appends at the end through InsertExposedOutputPin, with its duplicate check and
            // event.
            InsertExposedOutputPin(exposedOutputPins.Count, pinInfo);
        }
        /// <summary>
        /// Linear search by name; -1 when absent.
        /// </summary>
        public int GetExposedOutputPinIndex(string pinName)
        {
            for (int i = 0; i < exposedOutputPins.Count; ++i)
            {
                if (exposedOutputPins[i].Name == pinName)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Throws ArgumentException for a duplicate name before inserting; an index outside
        /// 0..Count makes List.Insert throw.
        /// </summary>
        public void InsertExposedOutputPin(int index, PinInfo pinInfo)
        {
            if (HasExposedOutputPin(pinInfo.Name))
            {
                throw new ArgumentException(String.Format(
                    "Exposed output pin '{0}' already exists on entity '{1}'",
                    pinInfo.Name, this.Path));
            }
            exposedOutputPins.Insert(index, pinInfo);
            if (Scene != null)
            {
                Scene.RaiseExposedOutputPinAdded(this, pinInfo.Name, pinInfo.DataTypeID);
            }
        }
        public void RemoveExposedOutputPin(string exposedPinName)
        {
            // Exactly one matching pin counts as success; the removed event is raised either way.
            bool success = exposedOutputPins.RemoveAll(p => p.Name == exposedPinName) == 1;
            G2Debug.Assert(success, String.Format("Failed to remove exposed output pin '{0}'!", exposedPinName));
            if (Scene != null)
            {
                Scene.RaiseExposedOutputPinRemoved(this, exposedPinName);
            }
        }
        /// <summary>
        /// First pin with the name, or null.
        /// </summary>
        public PinInfo? FindExposedOutputPin(string pinName)
        {
            foreach (PinInfo pin in exposedOutputPins)
            {
                if (pin.Name == pinName)
                {
                    return pin;
                }
            }
            return null;
        }
        public IList<PinInfo> ExposedInputPins { get { return exposedInputPins; } }
        public IList<PinInfo> ExposedOutputPins { get { return exposedOutputPins; } }
        #endregion
        #region Exposed entities...
        /// <summary>
        /// Reads the info list, not the exposedEntities dictionary, so both must be kept in step.
        /// </summary>
        public bool HasExposedEntity(string exposedEntityName)
        {
            return exposedEntityInfos.Contains(e => e.Name == exposedEntityName);
        }
        /// <summary>
        /// Registers the info and an empty reference under the same name, then tells the scene
        /// about the new exposed entity and the changed interface.
        /// </summary>
        public void AddExposedEntity(string sExposingName, string sDisplayName, string sUpheldContract, string sHelpText)
        {
            G2Debug.Assert(
                !HasExposedEntity(sExposingName),
                String.Format("Exposed entity named '{0}' already exists!", sExposingName));
            exposedEntityInfos.Add(new ExposedEntityInfo(sExposingName, sDisplayName, sUpheldContract, sHelpText));
            exposedEntities[sExposingName] = new EntityReference();
            if (Scene != null)
            {
                Scene.RaiseExposedEntityAdded(this, sExposingName);
                Scene.RaiseEntityInterfaceChanged(this);
            }
        }

        /// <summary>
        /// Clears the value first, which raises a change event with the old target. The parent then
        /// drops its own exposings that point at this entity's exposed name. The dictionary entry
        /// and the info go last, because SetExposedEntity asserts through the info list. Parent
        /// must be non-null here.
        /// </summary>
        public void RemoveExposedEntity(string sExposingName)
        {
            SetExposedEntity(sExposingName, new EntityReference());
            Parent.RemoveAllEntityExposingsTo(Parent.FindAllEntityExposingsTo(new EntityReference(ID, sExposingName)));

            bool success = exposedEntities.Remove(sExposingName);
            G2Debug.Assert(success,
                String.Format("Failed to reset exposed entity '{0}' on entity '{1}'!", sExposingName, this));

            success = exposedEntityInfos.RemoveAll(p => p.Name == sExposingName) == 1;
            G2Debug.Assert(success, String.Format("Failed to remove entity exposing '{0}'!", sExposingName));
            if (Scene != null)
            {
                Scene.RaiseExposedEntityRemoved(this, sExposingName);
                Scene.RaiseEntityInterfaceChanged(this);
            }
        }

        /// <summary>
        /// Reading the old value through the indexer throws KeyNotFoundException if the name was
        /// never added; the scene gets single-element arrays of name and previous value.
        /// </summary>
        public void SetExposedEntity(string exposedName, EntityReference value)
        {
            G2Debug.Assert(value != null, String.Format("Invalid input '{0}'", value));
            G2Debug.Assert(
                HasExposedEntity(exposedName),
                String.Format("Exposed entity '{0}' does not exist on entity {1}.", exposedName, this));
            var previousValue = exposedEntities[exposedName];
            exposedEntities[exposedName] = value;

            if (Scene != null)
            {
                Scene.RaiseExposedEntityChanged(this, new[] { exposedName }, new[] { previousValue });
            }
        }
        /// <summary>
        /// Sets every name to the same reference and reports all of them in one event, with
        /// previous values in the same order as the names. No event is raised for an empty
        /// sequence.
        /// </summary>
        public void SetExposedEntity(IEnumerable<string> exposedNames, EntityReference value)
        {
            var isChanged = false;
            var previousValues = new List<EntityReference>();
            foreach (var exposedName in exposedNames)
            {
                G2Debug.Assert(HasExposedEntity(exposedName), String.Format("Exposed entity '{0}' does not exist on entity {1}.", exposedName, this));
                previousValues.Add(exposedEntities[exposedName]);
                exposedEntities[exposedName] = value;

                isChanged = true;
            }

            if (Scene != null && isChanged)
            {
                Scene.RaiseExposedEntityChanged(this, exposedNames, previousValues);
            }
        }

        /// <summary>
        /// Looks up the info by name in the info list.
        /// </summary>
        public ExposedEntityInfo GetExposedEntityInfo(string sExposedName)
        {
            return exposedEntityInfos.GetValue(e => e.Name == sExposedName);
        }
        /// <summary>
        /// Returns the names of this entity's exposed entities whose target equals the reference.
        /// RemoveExposedEntity calls it on the parent to find exposings that chain to a child's
        /// exposed name.
        /// </summary>
        public IEnumerable<string> FindAllEntityExposingsTo(EntityReference entityReference)
        {
            var entityExposings = new List<string>();
            foreach (var exposedEntity in exposedEntities)
            {
                if (exposedEntity.Value == entityReference)
                {
                    entityExposings.Add(exposedEntity.Key);
                }
            }

            return entityExposings;
        }

        /// <summary>
        /// Resets each named exposing to an empty reference, raising one change event per name, and
        /// returns the input for chaining.
        /// </summary>
        public IEnumerable<string> RemoveAllEntityExposingsTo(IEnumerable<string> removeList)
        {
            foreach (var propertyName in removeList)
            {
                SetExposedEntity(propertyName, new EntityReference());
            }

            return removeList;
        }
        /// <summary>
        /// Scans direct children only, and only properties whose value is exactly EntityReference,
        /// not lists of them. Matches are collected first and reset afterward, because
        /// SetDefaultPropertyValue removes keys from the dictionary being enumerated, which would
        /// otherwise throw InvalidOperationException. Returns the entity and property pairs that
        /// were reset.
        /// </summary>
        public IEnumerable<KeyValuePair<EntityData, string>> RemoveAllEntityReferencesTo(EntityReference entityReference)
        {
            var needToBeRemoved = new List<KeyValuePair<EntityData, string>>();

            foreach (EntityData entity in Children)
            {
                foreach (var propertyName in entity.PropertyNames)
                {
                    var value = entity.GetPropertyValue(propertyName);
                    if (value != null && value.GetType() == typeof(EntityReference))
                    {
                        var reference = (EntityReference)value;
                        if (reference == entityReference)
                        {
                            needToBeRemoved.Add(new KeyValuePair<EntityData, string>(entity, propertyName));
                        }
                    }
                }
            }

            foreach (var needRemoving in needToBeRemoved)
            {
                needRemoving.Key.SetDefaultPropertyValue(needRemoving.Value);
            }

            return needToBeRemoved;
        }

        /// <summary>
        /// An unknown name and an unset exposing both give an empty reference.
        /// </summary>
        public EntityReference GetExposedEntity(string sExposedName)
        {
            EntityReference result;
            bool success = exposedEntities.TryGetValue(sExposedName, out result);
            if (!success)
            {
                return new EntityReference();
            }
            return result;
        }
        public IList<ExposedEntityInfo> ExposedEntityInfos { get { return exposedEntityInfos; } }
        public Dictionary<string, EntityReference> ExposedEntities { get { return exposedEntities; } }
        #endregion
        #region Exposed properties...
        public bool HasExposedProperty(string propertyName)
        {
            return exposedPropertyInfos.Contains(p => p.Name == propertyName);
        }
        /// <summary>
        /// An existing property with the same name is removed first, raising its removed event, and
        /// the new one is appended. A replaced property therefore moves to the end: with [a, b, c],
        /// adding a new b gives [a, c, b].
        /// </summary>
        public void AddExposedProperty(ExposedPropertyInfo propertyInfo)
        {
			if (HasExposedProperty(propertyInfo.Name))
			{
				RemoveExposedProperty(propertyInfo.Name);
			}

            exposedPropertyInfos.Add(propertyInfo);
            if (Scene != null)
            {
                Scene.RaiseExposedPropertyAdded(this, propertyInfo.Name);
            }
        }
        /// <summary>
        /// Unlike AddExposedProperty, a duplicate name throws here instead of being replaced.
        /// </summary>
        public void InsertExposedProperty(int index, ExposedPropertyInfo propertyInfo)
        {
            if (HasExposedProperty(propertyInfo.Name))
            {
                throw new ArgumentException("Unable to add exposed property, as it already exists");
            }
            exposedPropertyInfos.Insert(index, propertyInfo);
            if (Scene != null)
            {
                Scene.RaiseExposedPropertyAdded(this, propertyInfo.Name);
            }
        }
        /// <summary>
        /// First info with the alias name, or null.
        /// </summary>
        public ExposedPropertyInfo? GetExposedProperty(string aliasName)
        {
            foreach (ExposedPropertyInfo exposedPropertyInfo in exposedPropertyInfos)
            {
                if (exposedPropertyInfo.Name == aliasName)
                {
                    return exposedPropertyInfo;
                }
            }
            return null;
        }
        /// <summary>
        /// Linear search by alias name; -1 when absent.
        /// </summary>
        public int GetExposedPropertyIndex(string aliasName)
        {
            for (int i = 0; i < exposedPropertyInfos.Count; ++i)
            {
                if (exposedPropertyInfos[i].Name == aliasName)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// A missing property only triggers the assertion; RemoveAll then removes nothing, and the
        /// removed event is still raised.
        /// </summary>
        public void RemoveExposedProperty(string aliasName)
        {
            if (!HasExposedProperty(aliasName))
            {
                G2Debug.Assert(false, "Exposed property '" + aliasName + "', was not found on entity '" + ID + "'");
            }
            exposedPropertyInfos.RemoveAll(p => p.Name == aliasName);

            if (Scene != null)
            {
                Scene.RaiseExposedPropertyRemoved(this, aliasName);
            }
        }
        /// <summary>
        /// One alias name can map to several property references; only the exact name and reference
        /// pair is asserted to be new.
        /// </summary>
        public void AddPropertyAlias(string aliasName, PropertyReferenceData propertyReference)
        {
            G2Debug.Assert(!propertyAliases.Contains(aliasName, propertyReference), "Property alias already exists");
            propertyAliases.Add(aliasName, propertyReference);
            if (Scene != null)
            {
                Scene.RaisePropertyAliasAdded(this, aliasName, propertyReference);
            }
        }
        public void RemovePropertyAlias(string aliasName, PropertyReferenceData propertyReference)
        {
            G2Debug.Assert(propertyAliases.Contains(aliasName, propertyReference), "Unknown property alias");
            // Reads the alias's value from this entity's own property values before removing, so
            // the scene event can carry it.
            object aliasValue = GetPropertyValue(aliasName);
            propertyAliases.Remove(aliasName, propertyReference);
            if (Scene != null)
            {
                Scene.RaisePropertyAliasRemoved(this, aliasName, propertyReference, aliasValue);
            }
        }
        public bool HasExposedPropertyAlias(string aliasName, PropertyReferenceData propertyReference)
        {
            return propertyAliases.Contains(aliasName, propertyReference);
        }
        /// <summary>
        /// Searches every alias for a reference to the target's ID and property name, whatever the
        /// alias name.
        /// </summary>
        public bool HasExposedPropertyAlias(EntityData targetEntity, string targetPropertyName)
        {
            foreach (var propertyReference in propertyAliases.Values)
            {
                if (propertyReference.entityID == targetEntity.ID && propertyReference.propertyName == targetPropertyName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns all exposed property aliases of <c>this</c> <see cref="EntityData"/>.
        /// The keys are the alias names and the values are the aliased properties, for which you can access the
        /// <see cref="EntityData"/>'s identifier using <see cref="PropertyReferenceData.entityID"/>, and its property name through
        /// <see cref="PropertyReferenceData.propertyName"/>
        /// </summary>
        public MultiMap<string,PropertyReferenceData> PropertyAliases
        {
            get { return propertyAliases; }
        }
        /// <summary>
        /// All references mapped to one alias name.
        /// </summary>
        public IEnumerable<PropertyReferenceData> GetPropertyAliases(string aliasName)
        {
            return PropertyAliases[aliasName];
        }
        public IList<ExposedPropertyInfo> ExposedPropertyInfos
        {
            get { return exposedPropertyInfos; }
        }
        /// <summary>
        /// Recursive traversal of the tree to collect the properties a 'property alias cluster' finally refers to
        /// </summary>
        /// <param name="exposedPropertyName">Name of the property alias</param>
        /// <param name="getType">A method that returns the <see cref="EntityType"/> of an <see cref="EntityData"/>.</param>
        public List<PropertyReferenceData> ResolveExposedPropertyReferences(string exposedPropertyName, GenericDelegates.Func<EntityType, EntityData> getType)
        {
            // Example: parent P exposes "Speed" aliased to child C's "MaxSpeed", and C's type has
            // MaxSpeed; the result is [(C.ID, "MaxSpeed")]. If C instead exposes MaxSpeed as
            // another alias, the walk continues into C's children.
            List<PropertyReferenceData> references = new List<PropertyReferenceData>();
            // Both the exposed property info and at least one alias must exist at the top level,
            // else the result is empty.
            if (!HasExposedProperty(exposedPropertyName) || !PropertyAliases.ContainsKey(exposedPropertyName))
            {
                return references;
            }

            ResolveExposedPropertyReferencesRecursive(references, exposedPropertyName, getType);
            return references;
        }
        /// <summary>
        /// If the <see cref="EntityType"/> of <c>this</c> (obtained through <paramref name="getType"/>) has a property named
        /// <paramref name="exposedPropertyName"/>, a reference to it is added to <paramref name="refs"/>. Otherwise, for every
        /// property aliased by <paramref name="exposedPropertyName"/>, the search continues on the child entity holding it.
        /// </summary>
        /// <param name="refs">Receives the references to the properties that are finally aliased.</param>
        /// <param name="exposedPropertyName"></param>
        /// <param name="getType">Function that returns the <see cref="EntityType"/> of an <see cref="EntityData"/>.</param>
        private void ResolveExposedPropertyReferencesRecursive(List<PropertyReferenceData> refs, string exposedPropertyName, GenericDelegates.Func<EntityType, EntityData> getType)
        {
            // getType may return null, which is treated as a type without the property.
            EntityType type = getType.Invoke(this);
            if (type != null && type.HasPropertyInfo(exposedPropertyName))
            {
                // A property defined on the entity's own type ends this branch, even if an alias
                // of the same name also exists.
                refs.Add(new PropertyReferenceData(ID, exposedPropertyName));
                return;
            }
            if (!HasExposedProperty(exposedPropertyName) || !PropertyAliases.ContainsKey(exposedPropertyName))
            {
                return;
            }
            foreach (var aliasRef in PropertyAliases[exposedPropertyName])
            {
                // Only direct children are searched, so an alias pointing at any other entity is
                // skipped silently.
                var childData = FindChild(aliasRef.entityID);
                if (childData != null)
                {
                    childData.ResolveExposedPropertyReferencesRecursive(refs, aliasRef.propertyName, getType);
                }
            }
        }
        public int ExposedPropertyCount
        {
            get { return exposedPropertyInfos.Count; }
        }
        #endregion
        #region Exposed interfaces...
        /// <summary>
        /// Dictionary.Add throws ArgumentException if the name is already exposed.
        /// </summary>
        public void AddExposedInterface(string interfaceName, EntityReference entity)
        {
            G2Debug.Assert(!exposedInterfaces.ContainsKey(interfaceName), "Interface is already exposed");
            exposedInterfaces.Add(interfaceName, entity);
            if (Scene != null)
            {
                Scene.RaiseExposedInterfaceAdded(this, interfaceName, entity);
            }
        }
        public void RemoveExposedInterface(string interfaceName)
        {
            G2Debug.Assert(exposedInterfaces.ContainsKey(interfaceName), "Interface is not exposed");
            // The indexer throws KeyNotFoundException if the interface is not exposed; the old
            // reference is read before removal so the event can carry it.
            EntityReference entity = exposedInterfaces[interfaceName];
            exposedInterfaces.Remove(interfaceName);
            if (Scene != null)
            {
                Scene.RaiseExposedInterfaceRemoved(this, interfaceName, entity);
            }
        }       
        /// <summary>
        /// Live dictionary; changes through it raise no scene events.
        /// </summary>
        public Dictionary<string, EntityReference> ExposedInterfaces
        {
            get
            {
                return exposedInterfaces;
            }
        }
        #endregion
        /// <summary>
        /// Same linking as AddChildrenTemporary for one entity, but no scene event is raised.
        /// </summary>
        public void AddChildTemporaryInternal(EntityData entity)
        {
            G2Debug.Assert(entity.Parent == null, "Can not add Entity that already has a parent");
            entity.TemporaryParent = this;
            children.Add(entity);
        }
        /// <summary>
        /// Setting Parent to null first clears the temporary flag, empties ParentId and takes the
        /// whole subtree out of the scene, before the entity leaves the list.
        /// </summary>
        protected void RemoveChildInternal(EntityData entity)
        {
            G2Debug.Assert(entity.Parent == this, "Can not remove Entity from different entityContainer");
            entity.Parent = null;
            children.Remove(entity);
        }
        /// <summary>
        /// Parent is set before the entity joins the list, so its subtree is already in this
        /// entity's scene when list observers see it.
        /// </summary>
        protected void AddChildInternal(EntityData entity)
        {
            G2Debug.Assert(entity.Parent == null, "Can not add Entity that already has a parent");
            entity.Parent = this;
            children.Add(entity);
        }
        /// <summary>
        /// Writes a DGML graph of this entity to a temporary file and opens it through
        /// VisualStudioInteraction, bringing the debugger to the front.
        /// </summary>
        public void ShowGraphInDebugger()
        {
            String filePath;
            using (var str = Dgml.CreateTemporaryFile(out filePath))
            {
                // The using block closes the stream before the file is opened, so the whole graph
                // has been written first.
                EntityDataGraph.SerializeGraphDgml(this, str);
            }
            VisualStudioInteraction.OpenFile(filePath);
            VisualStudioInteraction.BringDebuggerToFront();
        }
    }
}
