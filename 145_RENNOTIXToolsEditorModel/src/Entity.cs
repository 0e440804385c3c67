using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using EntityModel = RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;

using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Model.Debugger;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Editor.Model
{
    /// <summary>
    /// Entities contain several parts:
    /// - entity properties are defined by the entity type, both type and names of properties
    /// - entity attributes are also defined by the entity type; they have a key value format
    /// - entity data holds the effective state of the entity data based on: template data, brick data modifiers
    /// - context entity are the entity and it's children specified by a scene file
    /// 
    /// 
    /// Entity properties are defined by the entity type. One difference to entity data properties
    /// is that they do *not* distinguish NULL and Nil pointers. Entity type properties ignore
    /// this particularity of PropertyLists, SerializedValues or EntityReferences. What do you
    /// get as value, if the property definition says a entity reference should be there and none
    /// can be found in entity data? Well, you get a default value. The entity reference type has
    /// a Nil value as the default.
    /// </summary>
    [DebuggerVisualizer(typeof(EntityVisualDebugger), typeof(EntityVisualizerObjectSource))]
    [DebuggerDisplay("Entity {Name}, {ChildCount} children")]
    public partial class Entity : INotifyPropertyChanged
    {
        /// <summary>
        /// Extra-data key holding a bool; when true, MustShowInGraph makes the entity appear in the
        /// graph even if no pin connection in its parent references it.
        /// </summary>
        public const string ShownInGraphExtraDataKey = "ExposeInGraph";
        /// <summary>
        /// Extra-data key holding a bool that marks the entity as a system entity in addition to
        /// the SYSTEMENTITY attribute; the setter of IsSystemEntity removes it rather than storing
        /// false.
        /// </summary>
        public const string SystemEntityExtraDataKey = "SystemEntityExtraData";
        public const string GraphCommentExtraDataKey = "GraphComment";

        /// <summary>
        /// Non-null only on file roots; every other entity inherits its file through StorageManager
        /// from the nearest ancestor that has one.
        /// </summary>
        public RENNOTIX.Tools.Editor.Model.Files.EntityFile StorageManagerLocal { get; internal set; }

        #region Proxy management

        public class StorageManagerNotFoundException : Exception
        {
            public StorageManagerNotFoundException(Entity entity) : base(string.Format("Could not resolve storage manager for Entity '{0}'.", entity.Name))
            {
                
            }
        }

        /// <summary>
        /// One proxy per EntityData, shared by every scene. Entries are added only in
        /// CreateProxyInternal and removed only in ClearProxyMap.
        /// </summary>
        private static readonly Dictionary<EntityData, Entity> proxyMap = new Dictionary<EntityData, Entity>();

        /// <summary>
        /// Every entity passed must currently be registered, because the dictionary indexer throws
        /// for a missing key before the removal happens.
        /// </summary>
        public static void ClearProxyMap(IEnumerable<Entity> entities)
        {
            foreach (var entity in entities)
            {
                Entity removedEntity = proxyMap[entity.EntityData];
                proxyMap.Remove(entity.EntityData);
                Base.G2Debug.Assert(ReferenceEquals(removedEntity, entity));
            }
        }

        /// <summary>
        /// Creates a proxy for @entityData, unless one already exists.
        /// </summary>
        public static Entity CreateProxy(EntityData entityData, EntityType entityType)
        {
            if (entityData == null)
                return null;

            // A second proxy for the same data would make Dictionary.Add below throw, so callers
            // must check TryGetProxy first when unsure.
            Base.G2Debug.Assert(!proxyMap.ContainsKey(entityData));

            return CreateProxyInternal(entityData, entityType);
        }

        private static Entity CreateProxyInternal(EntityData entityData, EntityType entityType)
        {
            Entity result;
            // Scene data always gets a Scene proxy, so the casts in the Scene overloads of
            // CreateProxy and GetProxy hold.
            if (entityData is EntitySceneData)
                result = new Scene((EntitySceneData)entityData);
            else
                result = new Entity(entityData, entityType);

            proxyMap.Add(entityData, result);
            return result;
        }

        protected static Scene CreateProxy(EntitySceneData entityData)
        {
            return (Scene)CreateProxy((EntityData)entityData, null);
        }

        public static IEnumerable<Entity> GetProxy(IEnumerable<EntityData> entityData)
        {
            // ToArray resolves every proxy now, so a later change to the map does not alter the
            // returned sequence.
            return entityData.Select(GetProxy).ToArray();
        }

        /// <summary>
        /// Accesses the proxy for a EntityData.
        /// </summary>
        /// <remarks>
        /// This call asserts, if there is no proxy for the EntityData available.
        /// </remarks>
        public static Entity GetProxy(EntityData entityData)
        {
            if (entityData == null)
                return null;

            Entity result;
            if (!proxyMap.TryGetValue(entityData, out result))
                Base.G2Debug.Fail(string.Format("No proxy has been created for entity {0}", entityData.Name));
            return result;
        }

        /// <summary>
        /// Accesses the proxy for a EntityData, but returns null instead of asserting, if the proxy is not available.
        /// </summary>
        public static Entity TryGetProxy(EntityData entityData)
        {
            Entity result;
            if (entityData == null || !proxyMap.TryGetValue(entityData, out result))
                return null;
            return result;
        }

        public static Scene GetProxy(EntitySceneData entityData)
        {
            return (Scene)GetProxy((EntityData)entityData);
        }

        #endregion

        public static Entity CreateEntity(ResourceID typeResource, EntityType entityType, string name)
        {
            return CreateProxy(EntityData.CreateEntity(typeResource, name), entityType);
        }

        /// <summary>
        /// This entity is built directly and never enters the proxy map, so GetProxy and the
        /// hierarchy accessors do not find it. It has no type, so property lookups fall through to
        /// raw entity data.
        /// </summary>
        public static Entity CreateIdentityIdDummy(EntityID id, string name = "")
        {
            var entityData = new EntityData(name, ResourceID.Empty)
            {
                ID = id,
            };

            return new Entity(entityData, null);
        }

        public void RaiseStorageStatusChanged(EntityFile source, bool wasReadOnly)
        {
            // Only the file this entity resolves to may report a status change. The notification
            // is skipped when the read-only state did not actually flip.
            Base.G2Debug.Assert(source == StorageManager);
            if (wasReadOnly != IsReadOnly)
                RaisePropertyChanged("IsReadOnly");
        }

        private void RaiseStorageManagerChangedRecursively()
        {
            RaisePropertyChanged("IsReadOnly");
            RaisePropertyChanged("StorageExists");
            RaisePropertyChanged("StorageLastModified");
            RaisePropertyChanged("StoredInResource");
            RaisePropertyChanged("IsIncludeRoot");

            // Only children that resolve to the same file are notified; a child with its own local
            // file keeps its status and stops the recursion for its subtree.
            foreach (var child in Children)
            {
                if (child.StorageManager == StorageManager)
                    child.RaiseStorageManagerChangedRecursively();
            }
        }

        public void RaiseIsContextEntityChanged()
        {
            RaisePropertyChanged("IsContextEntity");
        }

        /// <summary>
        /// @remarks Returns null, if the entity is not part of an hierarchy with a file root.
        /// </summary>
        public Entity GetFileRoot()
        {
            Entity entity = this;
            // Walks up to the first entity with a local file, including this one. A hierarchy
            // without any file root returns null.
            while (entity != null && !entity.IsFileRoot)
                entity = entity.Parent;

            return entity;
        }

        public bool IsSelfOrDescendantOf(Entity entity)
        {
            return EntityData.IsSelfOrDescendantOf(entity.EntityData);
        }

        public IEnumerable<Entity> DescendantsAndSelf
        {
            get
            {
                // Data without a registered proxy is skipped silently, not asserted. The same
                // holds for the other hierarchy enumerations below.
                return EntityData.DescendantsAndSelf.Select(
                    descendantEntityData => TryGetProxy(descendantEntityData)).ExceptNull();
            }
        }

        public bool IsDescendantOf(Entity entity)
        {
            return EntityData.IsDescendantOf(entity.EntityData);
        }

        public IEnumerable<Entity> Descendants
        {
            get
            {
                return EntityData.Descendants.Select(descendantEntityData => TryGetProxy(descendantEntityData)).ExceptNull();
            }
        }

        public bool IsSelfOrAncestorOf(Entity entity)
        {
            return EntityData.IsSelfOrAncestorOf(entity.EntityData);
        }

        public IEnumerable<Entity> AncestorsAndSelf
        {
            get
            {
                return EntityData.AncestorsAndSelf.Select(ancestorEntityData => TryGetProxy(ancestorEntityData)).ExceptNull();
            }
        }

        public bool IsAncestorOf(Entity entity)
        {
            return EntityData.IsAncestorOf(entity.EntityData);
        }

        public IEnumerable<Entity> Ancestors
        {
            get
            {
                return EntityData.Ancestors.Select(ancestorEntityData => TryGetProxy(ancestorEntityData)).ExceptNull();
            }
        }

        /// <summary>
        /// The entity is deleted, if is not part of the Scene of the Composite (not a ancestor of the scene entity).
        /// </summary>
        public bool IsDeleted
        {
            get { return Scene == null; }
        }

        public Matrix43 GetObjectToParentMatrix()
        {
            // Uses the initial value, so a transform overwritten through an exposed property of an
            // enclosing composite takes effect. A missing or non-matrix value counts as identity.
            var mTransformAsObject = GetInitialPropertyValue("m_mTransform");

            if (!(mTransformAsObject is Matrix43))
            {
                return Matrix43.Identity;
            }

            var mTransform = (Matrix43)mTransformAsObject;
            return mTransform;
        }

        /// <summary>
        /// Finds the correct matrix to apply to this entity, if it was moved into @newParent
        /// </summary>
        /// <remarks>
        /// @newParent may not be null, as we need its transform parent anyway.
        /// </remarks>
        public Matrix43 GetNewObjectToParentMatrix(Entity newParent)
        {
            var newMatrixParent = newParent;
            // A non-spatial parent has no transform of its own, so the matrix is computed relative
            // to that parent's transform parent.
            if (!newParent.IsSpatial)
                newMatrixParent = newMatrixParent.TransformParent;

            var desiredObjectToWorld = GetObjectToWorldMatrix();

            // Keeps the entity's world placement unchanged across the move; only the local matrix
            // is recomputed.
            return GetParentMatrixForWorldMatrix(newMatrixParent, desiredObjectToWorld);
        }

        /// <summary>
        /// Calculates a matrix combining all known transform-properties of all parent entities (transform parent relationship)
        /// </summary>
        public Matrix43 GetObjectToWorldMatrix()
        {
            Matrix43 objectToWorld = Matrix43.Identity;

            var entity = this;
            // Products are built child first: for entity E under spatial A under the scene, the
            // result is M(E) * M(A). The scene's own transform is never included.
            while (entity != null && !(entity is Scene))
            {
                objectToWorld = objectToWorld * entity.GetObjectToParentMatrix();
                entity = entity.TransformParent;
            }

            return objectToWorld;
        }

        /// <summary>
        /// Calculates the parent matrix that would be needed to transfer an entity with @desiredObjectToWorldMatrix from
        /// outside of @parent into it.
        /// </summary>
        /// <remarks>
        /// This function is robust against spatial nesting of entities, which might happen in partially defective files.
        /// </remarks>
        public static Matrix43 GetParentMatrixForWorldMatrix(Entity parent, Matrix43 desiredObjectToWorldMatrix)
        {
            Matrix43 parentToWorldMatrix;

            if (parent != null)
                parentToWorldMatrix = parent.GetObjectToWorldMatrix().Inverse;
            else
                parentToWorldMatrix = Matrix43.Identity;

            // With a parent P this is desired * inverse(world(P)), so multiplying the result by
            // world(P) gives back the desired world matrix. Without a parent the desired matrix is
            // returned unchanged.
            return desiredObjectToWorldMatrix * parentToWorldMatrix;
        }

        /// <summary>
        /// Initialised with an empty handler so RaisePropertyChanged never needs a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        public event EntityPropertyChangedHandler EntityPropertyChanged;

        public delegate void EntityPropertyChangedHandler(Entity entity, string propertyName, object previousValue);

        public event ExtraDataChangedHandler ExtraDataChanged;

        public delegate void ExtraDataChangedHandler(Entity entity, string extraDataKey);

        public bool TryGetPropertyValue(string propertyName, out object propertyValue)
        {
            PropertyInfo propInfo;
            // Only names known to PropertyInfos count, which includes exposed properties. An
            // untyped entity has no infos and always returns false here.
            if (!TryGetPropertyInfo(propertyName, out propInfo))
            {
                propertyValue = null;
                return false;
            }

            propertyValue = GetPropertyValue(propertyName);
            return true;
        }

        /// <summary>
        /// Same logic as in RENNOTIX.Tools.EntityModel.EntityData.GetPropertyValue().
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            PropertyState ignoredState;
            return GetPropertyValue(propertyName, out ignoredState);
        }

        /// <summary>
        /// Same logic as in RENNOTIX.Tools.EntityModel.EntityData.GetPropertyValue().
        /// </summary>
        public object GetPropertyValue(string propertyName, out bool isDefault)
        {
            PropertyState state;
            var result = GetPropertyValue(propertyName, out state);

            // UNKNOWN is counted as default, so an entity without a type always reports isDefault
            // true, even when its data holds a value.
            isDefault = state == PropertyState.KNOWN_EXISTS || state == PropertyState.UNKNOWN;

            return result;
        }

        /// <summary>
        /// Bit flags combined into PropertyState: KNOWN_DOES_NOT_EXIST = 1, KNOWN_EXISTS = 3,
        /// KNOWN_EXISTS_HAS_NONDEFAULT_VALUE = 7.
        /// </summary>
        private const int PROPERTY_STATE_KNOWN = 1;
        private const int PROPERTY_STATE_EXISTS = 2;
        private const int PROPERTY_STATE_HAS_NONDEFAULT_VALUE = 4;

        [Flags]
        public enum PropertyState
        {
            UNKNOWN = 0,
            KNOWN_DOES_NOT_EXIST = PROPERTY_STATE_KNOWN,
            KNOWN_EXISTS = PROPERTY_STATE_KNOWN | PROPERTY_STATE_EXISTS,
            /// <summary>
            /// This member has the same value as KNOWN_EXISTS (3), so a state compares equal to
            /// both.
            /// </summary>
            KNOWN_EXISTS_HAS_DEFAULT_VALUE = PROPERTY_STATE_KNOWN | PROPERTY_STATE_EXISTS,
            KNOWN_EXISTS_HAS_NONDEFAULT_VALUE = PROPERTY_STATE_KNOWN | PROPERTY_STATE_EXISTS | PROPERTY_STATE_HAS_NONDEFAULT_VALUE,
        }

        /// <summary>
        /// Determines the current state of a property.
        /// </summary>
        public PropertyState GetPropertyState(string propertyName)
        {
            PropertyState state;
            GetPropertyValue(propertyName, out state);
            return state;
        }

        /// <summary>
        /// Determines, if property value is defined or not, besides apparent default value.
        /// Apparent default value, actual default value and non-default value values are considered to
        /// be defined.
        /// </summary>
        public object GetPropertyValue(string propertyName, out PropertyState state)
        {
            var myOverrideValue = GetPropertyOverrideValue(propertyName);
            // A brick override takes precedence over entity data. An override whose value is null
            // is treated as no override.
            if (myOverrideValue != null)
            {
                state = PropertyState.KNOWN_EXISTS_HAS_NONDEFAULT_VALUE;
                return myOverrideValue;
            }


            var value = GetPropertyValueInternal(propertyName, out state);
            return value;
        }




        public bool IsOverridden(string propertyName)
        {
            return FindPropertyOverridingBricks(propertyName).Any();
        }

        public object GetPropertyOverrideValue(string propertyName)
        {
            var overrideData = GetPropertyOverrideValueAndBrick(propertyName);
            return overrideData.Item1;
        }

        private static readonly Tuple<object, BrickFile> nullValueAndBrick = new Tuple<object, BrickFile>(null, null);

        public Tuple<object, BrickFile> GetPropertyOverrideValueAndBrick(string propertyName)
        {
            if (Scene == null)
            {
                // The shared tuple is immutable, so handing the same instance to every caller is
                // harmless.
                return nullValueAndBrick;
            }

            // Only the first override counts for reading, while SetPropertyOverrideValue writes to
            // every matching override.
            var overrideData = Scene.GetPropertyOverrides(ID, propertyName).FirstOrDefault();
            if (overrideData != null)
            {
                return new Tuple<object, BrickFile>(overrideData.Item2.PropertyValue, overrideData.Item1);
            }

            return nullValueAndBrick;
        }

        internal object GetPropertyValueInternal(string propertyName)
        {
            PropertyState ignoredState;
            return GetPropertyValueInternal(propertyName, out ignoredState);
        }

        internal object GetPropertyValueInternal(string propertyName, out PropertyState state)
        {
            if (entityType == null)
            {
                // Without a type no defaulting or validation happens; the raw data value is
                // returned, null included.
                state = PropertyState.UNKNOWN;
                return entityData.GetPropertyValue(propertyName);
            }

            RENNOTIX.Tools.TypeSystem.PropertyInfo propertyInfo;
            if (!TryGetPropertyInfo(propertyName, out propertyInfo))
            {
                state = PropertyState.KNOWN_DOES_NOT_EXIST;
                return null;
            }

            var value = entityData.GetPropertyValue(propertyName);
            var type = TypeInfoManager.GetDynamicType(propertyInfo.DataTypeID);

            EnumType enumType;
            string serializedValue;
            if (type is EnumType &&
                value is SerializedValue)
            {
                enumType = (EnumType)type;
                serializedValue = ((SerializedValue)value).Content;

                // The serialized text must name an existing enum item. Any other text falls back
                // to the type default and reports KNOWN_EXISTS.
                if (enumType.ItemNames.Contains(serializedValue))
                {
                    state = PropertyState.KNOWN_EXISTS_HAS_NONDEFAULT_VALUE;
                    return enumType.SerializedValueFromString(serializedValue);
                }

                // If the serialized value is not in the range of the enum, we default the value.
                state = PropertyState.KNOWN_EXISTS;
                return type.DefaultValue;
            }

            System.Type type_type = null;
            if (type != null)
                type_type = type.CLRType;

            // The stored value is kept only when the declared CLR type is assignable from its
            // runtime type. Otherwise it is treated as absent and the default below applies.
            if (value != null && type_type != null && type_type.IsAssignableFrom(value.GetType()))
            {
                state = PropertyState.KNOWN_EXISTS_HAS_NONDEFAULT_VALUE;
                return value;
            }

            state = PropertyState.KNOWN_EXISTS;
            // An empty default string in the property definition means the type's own default. A
            // non-empty string is parsed, and the type default is used when parsing fails.
            if (string.IsNullOrEmpty(propertyInfo.DefaultValueAsString))
            {
                return type.DefaultValue;
            }
            else
            {
                return type.FromStringOrTypeDefault(propertyInfo.DefaultValueAsString);
            }
        }

        public object GetInitialPropertyValue(string propertyName)
        {
            bool ignoredIsDefault ;
            bool ignoredIsOverwritten;
            return this.GetInitialPropertyValue(propertyName, out ignoredIsDefault, out ignoredIsOverwritten);
        }

        public object GetInitialPropertyValue(string propertyName, out bool isDefault, out bool isOverwritten)
        {
            object result;
            Entity entityCausingNonDefaultValue;
            string exposedPropertyName;

            // A value set on an enclosing composite through an exposed alias wins over this
            // entity's own value and over any brick override.
            if (FindExposedPropertyOverwrittenInParent(propertyName, out entityCausingNonDefaultValue, out exposedPropertyName))
            {
                isDefault = false;
                isOverwritten = true;
                result = entityCausingNonDefaultValue.GetPropertyValue(exposedPropertyName);
            }
            else
            {
                isOverwritten = false;
                PropertyState state;
                result = GetPropertyValue(propertyName, out state);
                // Here only KNOWN_EXISTS counts as default. UNKNOWN, from an untyped entity, is
                // not.
                isDefault = state == PropertyState.KNOWN_EXISTS;
            }

            // Alias resolution below only runs when this entity would otherwise report a default
            // value.
            if (isOverwritten || !isDefault)
                return result;

            var propertyInfo = FindExposedProperty(propertyName);
            if (propertyInfo == null)
                return result;

            if (!EntityData.PropertyAliases.Keys.Contains(propertyName))
                return result;

            // For an exposed property left at its default, the first aliased child that actually
            // defines the target property supplies the value.
            foreach (PropertyReference propertyReference in GetPropertyAliases(propertyName))
            {
                var child = FindChild(propertyReference.EntityID);
                if (child.HasPropertyInfo(propertyReference.PropertyName))
                {
                    bool isDefaultFromReference,
                        isOverwrittenFromReference;
                    result = child.GetInitialPropertyValue(propertyReference.PropertyName, out isDefaultFromReference, out isOverwrittenFromReference);
                    // This entity is the composite that exposes the alias and holds a default, so
                    // the child's value cannot come from a further enclosing override.
                    Base.G2Debug.Assert(!isOverwrittenFromReference);

                    break;
                }
            }

            return result;


        }


        /// <summary>
        /// Same logic as in RENNOTIX.Tools.EntityModel.EntityData.GetPropertyValue().
        /// </summary>
        public object GetEnginePropertyValue(string propertyName)
        {
            // Engine Hack: Spatial Entities => resolve to root-relative properties
            if (propertyName == "m_eidParent" && IsSpatial)
            {
                bool ignoredIsDefault;
                bool ignoredIsOverwritten;

                var value = GetInitialPropertyValue(propertyName, out ignoredIsDefault,
                    out ignoredIsOverwritten);

                // A default m_eidParent on a spatial entity resolves to the transform parent, or
                // to the scene when there is none. The value stays default only if both are null.
                if (ignoredIsDefault)
                {
                    if (TransformParent != null || Scene != null) // Might not be possible if the transform parent is deleted while in edit mode
                        return (TransformParent ?? Scene).Ref;
                }

                return value;
            }

            return GetInitialPropertyValue(propertyName);
        }

        public object GetEnginePropertyValue(string propertyName, out bool isDefault, out bool isOverwritten)
        {
            // Engine Hack: Spatial Entities => resolve to root-relative properties
            if (propertyName == "m_eidParent" && IsSpatial)
            {
                var value = GetInitialPropertyValue(propertyName, out isDefault,
                                                                out isOverwritten);
                if (isDefault)
                {
                    if (TransformParent != null || Scene != null) // Might not be possible if the transform parent is deleted while in edit mode
                    {
                        // Once replaced by the resolved reference, the value is no longer reported
                        // as default.
                        isDefault = false;
                        return (TransformParent ?? Scene).Ref;
                    }
                }

                return value;
            }

            return GetInitialPropertyValue(propertyName, out isDefault, out isOverwritten);
        }

        /// <summary>
        /// updates all override property values which match
        /// </summary>
        /// <returns>false, if no property override value could be found</returns>
        public bool SetPropertyOverrideValue(string propertyName, object newValue)
        {
            if (Scene == null)
            {
                return false;
            }

            // ToList takes a snapshot before any override is written, so updating overrides cannot
            // disturb the enumeration.
            var value = Scene.GetPropertyOverrides(ID, propertyName).ToList();
            foreach (var overrideData in value)
            {
                overrideData.Item1.SetPropertyOverrideValue(this, overrideData.Item2, newValue);
            }

            // True when at least one override existed, and then all of them received the new
            // value.
            return !value.IsEmpty();
        }


        /// <summary>
        /// Update the non-overwritten part
        /// </summary>
        public void SetPropertyValue(string propertyName, object newValue)
        {
            // The previous value is read from entity data, not from an override, so
            // EntityPropertyChanged reports the data value even when only an override changed.
            var oldValue = entityData.GetPropertyValue(propertyName);

            // if the property is overridden, the request is directed to the overriding bricks
            if (!SetPropertyOverrideValue(propertyName, newValue))
            {
                // Entity data is written only when no brick overrides the property.
                entityData.SetPropertyValue(propertyName, newValue);
            }

            RaiseEntityPropertyChanged(propertyName, oldValue);
        }

        /// <summary>
        /// Update the only the non-overridden parts and set it to the default
        /// </summary>
        public void SetDefaultPropertyValue(string propertyName)
        {
            var oldValue = entityData.GetPropertyValue(propertyName);

            // Resets only entity data. Brick overrides stay in place and keep masking the default.
            entityData.SetDefaultPropertyValue(propertyName);

            RaiseEntityPropertyChanged(propertyName, oldValue);
        }

        public IEnumerable<BrickFile> FindPropertyOverridingBricks(string propertyName)
        {
            return Scene == null ?
                NO_BRICKFILES :
                Scene.FindPropertyOverridingBricks(this, propertyName);
        }

        private static readonly BrickFile[] NO_BRICKFILES = new BrickFile[0];

        #region Extra Data

        public object GetExtraData(string key, object defaultValue)
        {
            object value;
            if (!TryGetExtraData(key, out value))
            {
                return defaultValue;
            }
            return value;
        }

        public bool TryGetExtraData(string key, out object value)
        {
            return EntityData.TryGetExtraData(key, out value);
        }

        public void SetExtraData(string key, object value)
        {
            EntityData.SetExtraData(key, value);
            RaiseEntityExtraDataChanged(key);
        }

        public void RemoveExtraData(string key)
        {
            EntityData.RemoveExtraData(key);
            RaiseEntityExtraDataChanged(key);
        }

        #endregion

        #region Type information

        public IList<PinInfo> InputPinInfos
        {
            get
            {
                // Type pins come first and pins exposed on this entity follow. A new list is built
                // on every access, so repeated lookups rebuild it each time.
                var pins = new List<PinInfo>(entityType == null ? new List<PinInfo>() : entityType.InputPinInfos);
                pins.AddRange(EntityData.ExposedInputPins);
                return pins;
            }
        }

        public bool TryGetInputPinInfo(string name, out PinInfo value)
        {
            return InputPinInfos.TryGetValue(out value, p => p.Name == name);
        }

        public PinInfo GetInputPinInfo(string name)
        {
            return InputPinInfos.GetValue(p => p.Name == name);
        }

        public bool HasInputPinInfo(string name)
        {
            return InputPinInfos.Contains(p => p.Name == name);
        }

        public IList<PinInfo> OutputPinInfos
        {
            get
            {
                var pins = new List<PinInfo>(entityType == null ? new List<PinInfo>() : entityType.OutputPinInfos);
                pins.AddRange(EntityData.ExposedOutputPins);
                return pins;
            }
        }

        public bool TryGetOutputPinInfo(string name, out PinInfo value)
        {
            return OutputPinInfos.TryGetValue(out value, p => p.Name == name);
        }

        public PinInfo GetOutputPinInfo(string name)
        {
            return OutputPinInfos.GetValue(p => p.Name == name);
        }

        public bool HasOutputPinInfo(string name)
        {
            return OutputPinInfos.Contains(p => p.Name == name);
        }

        public IList<PropertyInfo> PropertyInfos
        {
            get
            {
                // return base type property infos 
                if (EntityData.ExposedPropertyCount == 0)
                {
                    return entityType == null ? new List<PropertyInfo>() : entityType.PropertyInfos;
                }

                var properties = entityType == null ? new List<PropertyInfo>() : new List<PropertyInfo>(entityType.PropertyInfos);
                properties.AddRange(ExposedProperties);
                return properties;
            }
        }

        public bool TryGetPropertyInfo(string name, out PropertyInfo value)
        {
            return PropertyInfos.TryGetValue(out value, p => p.Name == name);
        }

        public PropertyInfo GetPropertyInfo(string name)
        {
            return PropertyInfos.GetValue(p => p.Name == name);
        }

        public bool HasPropertyInfo(string name)
        {
            return PropertyInfos.Contains(p => p.Name == name);
        }

        public IList<ExposedEntityInfo> ExposedEntityInfos
        {
            get
            {
                var types = new List<ExposedEntityInfo>(entityType == null ? new List<ExposedEntityInfo>() : entityType.ExposedEntityInfos);
                types.AddRange(EntityData.ExposedEntityInfos);
                return types;
            }
        }

        public bool TryGetExposedEntityInfo(string name, out ExposedEntityInfo value)
        {
            return ExposedEntityInfos.TryGetValue(out value, e => e.Name == name);
        }

        public ExposedEntityInfo GetExposedEntityInfo(string name)
        {
            return ExposedEntityInfos.GetValue(e => e.Name == name);
        }

        public ExposedEntityInfo GetExposedEntityInfoByDisplayName(string displayName)
        {
            return ExposedEntityInfos.GetValue(e => e.DisplayName == displayName);
        }

        public bool HasExposedEntityInfo(string name)
        {
            return ExposedEntityInfos.Contains(p => p.Name == name);
        }

        public bool HasLocalExposedEntityInfo(string name)
        {
            return EntityData.HasExposedEntity(name);
        }

        public bool HasExposedEntityInfoByDisplayName(string displayName)
        {
            return ExposedEntityInfos.Contains(p => p.DisplayName == displayName);
        }

        public IEnumerable<string> SupportedTypes
        {
            get
            {
                var supportedTypes = new Set<string>();

                if (entityType != null)
                {
                    supportedTypes.AddRange(entityType.SupportedTypes);
                }

                // Interfaces exposed from children count as supported, in addition to those
                // declared by the type. The set drops duplicates.
                supportedTypes.AddRange(EntityData.ExposedInterfaces.Keys);

                return supportedTypes;

            }
        }

        public bool SupportsType(string interfaceName)
        {
            return SupportedTypes.Any(itf => itf == interfaceName);
        }

        public MultiMap<string, string> Attributes
        {
            get { return EntityData.GetEntityAttributes(entityType); }
        }

        public bool HasAttribute(string attrName)
        {
            return EntityData.HasAttribute(entityType, attrName);
        }

        public ResourceID GetPropertyEditorType(string propertyName)
        {
            return entityData.GetPropertyEditorType(entityType, propertyName);
        }

        public void SetPropertyEditorType(string propertyName, ResourceID typeID)
        {
            EntityData.SetPropertyEditorType(propertyName, typeID);
        }

        #endregion


        public EntityID ID
        {
            get { return entityData.ID; }
            set { entityData.ID = value; }
        }

        public EntityReference Ref
        {
            get { return new EntityReference(entityData.ID); }
        }

        public string Name
        {
            get { return EntityData.Name; }
            set
            {
                // The notification fires before the assignment, so a handler reading Name still
                // sees the old value.
                RaisePropertyChanged("Name");

                EntityData.Name = value;
            }
        }

        public string Path
        {
            get { return EntityData.Path; }
        }

        public string PathTo(Entity entity)
        {
            return EntityData.PathTo(entity.EntityData);
        }

        /// <summary>
        /// Sets an entity type. This method have to be used to update the EntityType correctly.
        /// </summary>
        /// <param name="newEntityType">New EntityType</param>
        public void SetEntityType(EntityType newEntityType)
        {
            entityType = newEntityType;
            RaisePropertyChanged("EntityType");

            // Only an entity attached to a scene reports the interface change. A detached entity
            // just raises EntityType.
            if (Scene != null)
            {
                Scene.RaiseEntityInterfaceChanged(this);
            }
        }

        /// <summary>
        /// Gets the EntityType for this entity. When EntityType is defined property information can be resolved.
        /// </summary>
        public EntityType EntityType
        {
            get { return entityType; }
        }

        public ResourceID TypeResource
        {
            get { return EntityData.TypeResource; }
            set { EntityData.TypeResource = value; }
        }

        public Entity Parent
        {
            get { return GetProxy(EntityData.Parent); }
        }

        public Scene Scene
        {
            get { return GetProxy(EntityData.Scene); }
        }

        /// <summary>
        /// Every file entity belongs to a specific file manager. If not defined, the parent's
        /// file manager is to be used
        /// </summary>
        public virtual EntityFile StorageManager
        {
            get
            {
                // Always prefer our local storage manager
                if (StorageManagerLocal != null)
                {
                    return StorageManagerLocal;
                }

                // Try to get the parents storage manager
                if (Parent != null)
                {
                    return Parent.StorageManager;
                }

                // Try to return a invalid storage manager
                return NullStorageManager.Instance;
            }

            internal set
            {
                // Notifies only on a real change, since the recursive notification walks every
                // child that inherits the file.
                if (StorageManagerLocal != value)
                {
                    StorageManagerLocal = value;
                    RaiseStorageManagerChangedRecursively();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has children.
        /// </summary>
        public bool HasChildren
        {
            get { return Children.Any(); }
        }

        public IEnumerable<Entity> Children
        {
            get { return Util.TryWrap(EntityData.Children); }
        }

        public int ChildCount
        {
            get { return Children.Count(); }
        }

        public IEnumerable<Entity> ChildrenRecursive
        {
            get
            {
                // Yields depth first, each child after all of its descendants. The walk is lazy
                // and repeated on every enumeration.
                foreach (var child in Children)
                {
                    foreach (var subChild in child.ChildrenRecursive)
                        yield return subChild;

                    yield return child;
                }
            }
        }

        public bool IsFileRoot
        {
            get { return StorageManagerLocal != null; }
        }

        public bool IsIncludeRoot
        {
            get { return IsFileRoot && StorageManager.IsInclude; }
        }

        public bool IsBrickRoot
        {
            get { return IsFileRoot && StorageManager.IsBrick; }
        }

        public bool IsTemplateRoot
        {
            // True only for a direct child of the scene, and only when the scene's own file is a
            // template.
            get { return Parent != null && Parent == Scene && Scene.StorageManagerLocal.IsTemplate; }
        }

        public bool IsReadOnly
        {
            get { return StorageManager.IsReadOnly; }
        }

        public ResourceID StoredInResource
        {
            get { return StorageManager.ResourceID; }
        }

        /// <summary>
        /// Specifies whether non-include file roots should be ignored when generating a project file.
        /// </summary>
        public bool IsStickyIncludeRoot
        {
            get
            {
                object value;
                // Requires an include root and a stored bool true. A non-bool value under the key
                // throws InvalidCastException.
                return IsIncludeRoot && TryGetExtraData(EntityData.StickyIncludeRootExtraDataKey, out value) && (bool)value;
            }

            set
            {
                // Setting false removes the key rather than storing false, so an unset flag and a
                // cleared flag look the same.
                if (value != IsStickyIncludeRoot)
                {
                    if (value)
                    {
                        Base.G2Debug.Assert(IsIncludeRoot, "Sticky flag should only be set on include roots.");
                        SetExtraData(EntityData.StickyIncludeRootExtraDataKey, true);
                    }
                    else
                    {
                        RemoveExtraData(EntityData.StickyIncludeRootExtraDataKey);
                    }
                    RaisePropertyChanged("IsStickyIncludeRoot");
                }
            }
        }

        public bool IsContextEntity
        {
            get { return Scene != null && this == Scene.ContextEntity; }
        }


        public bool IsOverrideDeletedByReferencingBricks
        {
            get
            {
                var myBrickFile = ContainingBrickFile;
                if (myBrickFile != null)
                {
                    // True when any brick that references the containing brick lists this entity's
                    // ID among its deleted overrides. Outside any brick it is always false.
                    return myBrickFile.BrickBackReferences.SelectMany(br => br.OverrideDeletes).Contains(ID);
                }
                return false;
            }
        }

        public BrickFile ContainingBrickFile
        {
            get
            {
                var entity = this;
                // Stops at the first entity with a local brick file, or at the top of the
                // hierarchy. In the second case the result is null unless the top's file is itself
                // a brick.
                while (entity.Parent != null && !(entity.StorageManagerLocal is BrickFile))
                {
                    entity = entity.Parent;
                }

                return entity.StorageManager as BrickFile;
            }
        }

        public Entity FindFileRoot(ResourceID resourceId)
        {
            if (IsFileRoot && StoredInResource == resourceId)
            {
                return this;
            }

            // ChildrenRecursive yields descendants before their parents, so among nested roots of
            // the same resource the deeper one is found first.
            var childRoots = ChildrenRecursive.FirstOrDefault(b => b.IsFileRoot && b.StoredInResource == resourceId);

            return childRoots;
        }

        public Entity TemplateRoot
        {
            get
            {
                // The search starts at the parent, so an entity never reports itself as its own
                // template root.
                for (var current = Parent; current != null; current = current.Parent)
                {
                    if (current.IsTemplateRoot)
                    {
                        return current;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A system entity is one, that defines many base settings required by the engine, for example,
        /// the scene and core entities.
        /// </summary>
        public bool IsSystemEntity
        {
            get
            {
                List<string> attributes;
                // The attribute counts only with exactly one value, and that value must be null or
                // "true" in any letter case. Otherwise the extra-data marker decides.
                if (HasAttribute("SYSTEMENTITY"))
                {
                    attributes = Attributes["SYSTEMENTITY"];
                    if (attributes != null && attributes.Count == 1)
                    {
                        // Either SYSTEMENTITY without content, or with content "true"
                        if (attributes[0] == null || attributes[0].ToLowerInvariant() == "true")
                        {
                            // Direct system attribute
                            return true;
                        }
                    }
                }
                
                // Extra data system marker. This allows for toggling the system entity flag on and off.
                object value;
                if (TryGetExtraData(SystemEntityExtraDataKey, out value) && ((bool)value))
                {
                    return true;
                }
                return false;
            }
            set
            {
                // Only the extra-data marker is toggled, so an entity marked by the attribute
                // stays a system entity after being set to false.
                if (value)
                {
                    SetExtraData(SystemEntityExtraDataKey, true);
                }
                else
                {
                    RemoveExtraData(SystemEntityExtraDataKey);
                }
            }
        }

        public bool IsHidden { get; internal set; }

        public bool IsFrozen
        {
            get
            {
                if (frozenState)
                    return true;

                var scene = Scene;
                // Any explicitly frozen ancestor freezes this entity. The scene's own flag is
                // never consulted.
                for (var parent = this.Parent; parent != null && parent != scene; parent = parent.Parent)
                {
                    if (parent.frozenState)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// @remarks Returns the explicit frozen state of this entity, even if one of its parent entities
        /// is explicitly frozen (this is independent from its IsFrozen property).
        /// </summary>
        public bool FrozenState
        {
            get { return frozenState; }
            internal set
            {
                // Parent counters change by exactly one per real transition. Re-setting the same
                // value must stay a no-op, or the counters drift.
                if (frozenState != value)
                {
                    frozenState = value;
                    if (Parent != null)
                        Parent.ChildFrozenStateChanged(frozenState);
                }
            }
        }



        /// <summary>
        /// Indicates, if the entity is either referenced from one of its parents context, or it explicitly
        /// marked for display in the graph.
        /// </summary>
        public bool ShownInGraph
        {
            get
            {
                if (MustShowInGraph)
                    return true;

                var scene = Scene;
                if (scene == null)
                    return false;

                // Inside a scene the entity is shown when a pin connection of its parent starts or
                // ends at it.
                return IsReferencedInParentsContext;
            }
        }

        private bool IsReferencedInParentsContext
        {
            get
            {
                if (Parent == null)
                    return false;

                var id = ID;
                return Parent.PinConnections.Any(c => c.FromEntity == id || c.ToEntity == id);
            }
        }
        
        /// <summary>
        /// Indicates whether the entity is supposed to be shown in the graph, irrespective
        /// of its IsReferencedInParentsContext status (their value might be identical or they
        /// might be different).
        /// </summary>
        /// <remarks>
        /// This value is mainly for overwriting the default authored magic show behaviors in more complex
        /// entities.
        /// </remarks>
        public bool MustShowInGraph
        {
            get
            {
                object magicShow;
                if (!TryGetExtraData(ShownInGraphExtraDataKey, out magicShow))
                    return false;

                return (bool)magicShow;
            }
            // Stores false explicitly instead of removing the key. Either way MustShowInGraph
            // reads false.
            set { SetExtraData(ShownInGraphExtraDataKey, value); }
        }


        public bool IsSpatial
        {
            get
            {
                return Validator.EntitySupportsContract(this, "Spatial");
            }
        }

        public string HelpText
        {
            get
            {
                var helpText = Attributes["HELPTEXT"];

                // Only the first HELPTEXT value is used. A missing attribute gives an empty
                // string.
                if (helpText.Count == 0)
                {
                    return "";
                }

                return helpText[0];
            }
        }

        public EntityData EntityData
        {
            get { return entityData; }
        }

        public void NotifyPropertyOverridden(string propertyName, object newValue, object oldValue)
        {
            entityData.NotifyPropertyChangedNotModified(propertyName, newValue, oldValue);
        }

        public enum OverrideDeleteChange
        {
            DELETED,
            RESTORED
        };

        public void NotifyOverrideDeletedChanged(BrickFile brick, OverrideDeleteChange change)
        {
            if (Scene != null)
                Scene.RaiseOverrideDeleteChanged(this, brick, change);
        }

        #region Private Members

        /// <summary>
        /// Values for the remove argument of UpdateFrozenChildrenCount. true subtracts the child's
        /// frozen count, false adds it.
        /// </summary>
        protected const bool FreezeUpdateAdd = false;
        protected const bool FreezeUpdateRemove = true;

        private bool frozenState;
        protected EntityType entityType;
        protected readonly EntityData entityData;
        private int frozenChildrenCount;

        protected Entity(EntityData entityData, EntityType entityType)
        {
            this.entityData = entityData;
            // Data-level change notifications are forwarded under the same property name.
            entityData.PropertyChanged += entityData_PropertyChanged;


            if (entityType != null)
            {
                SetEntityType(entityType);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RaiseEntityPropertyChanged(string propertyName, object previousValue)
        {
            if (EntityPropertyChanged != null)
                EntityPropertyChanged(this, propertyName, previousValue);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, ID);
        }

        private void entityData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Finds exported properties from this composite, which get overwritten by @parent, by one of its composites.
        /// </summary>
        private bool FindExposedPropertyOverwrittenInParent(string propertyName, out Entity composite, out string exposedPropertyName)
        {
            // Direct children of the scene have no enclosing composite, so nothing can overwrite
            // their properties this way.
            var propertyExposedByParent = (Parent != Scene) ?
                Parent.FindExposedPropertyFromPropertyAlias(this, propertyName) : null;

            if (propertyExposedByParent != null)
            {
                Entity entityCausingNonDefaultValue = null;

                // Test, if the parent entity's property is itself exported from an even higher composite.

                string exposedPropertyName2;
                // The outermost composite is checked first. A value it sets through a chain of
                // aliases wins over the immediate parent's own value.
                if (Parent.FindExposedPropertyOverwrittenInParent(propertyExposedByParent.Name,
                    out entityCausingNonDefaultValue, out exposedPropertyName2))
                {
                    composite = entityCausingNonDefaultValue;
                    exposedPropertyName = exposedPropertyName2;
                    return true;
                }

                // If the parent entity does not define it as exported, test, if the parent has a non-default value for this property

                PropertyState state;
                Parent.GetPropertyValue(propertyExposedByParent.Name, out state);

                // Only an explicitly set value on the parent counts. A default value leaves this
                // entity's own value in effect.
                if (state == PropertyState.KNOWN_EXISTS_HAS_NONDEFAULT_VALUE)
                {
                    composite = Parent;
                    exposedPropertyName = propertyExposedByParent.Name;
                    return true;
                }

            }

            composite = null;
            exposedPropertyName = "";
            return false;
        }
        #endregion
    }
}
