using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Controls.ValueEditor;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using System.ComponentModel;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    /// <summary>
    /// Simple property wrapper for editing array properties.
    /// </summary>
    public sealed class EntityArrayPropertyWrapper : EntityPropertyWrapper, IPropertyCopyPaste
    {
        /// <summary>
        /// Types that we currently do not allow editing arrays of.
        /// </summary>
        private static readonly Type[] excludedElementTypes = new[]
        {
            typeof(string),
            typeof(EntityReference),
            typeof(Entity),
            typeof(Curve),
        };

        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        internal static EntityArrayPropertyWrapper CreateInstance(EntityPropertyWrapperManager manager, PropertyInfo propertyInfo, EntityPropertyWrapper parent)
        {
            // Only generic list types are expected here; the first generic argument is taken as
            // the element type, so a non-generic array type would throw.
            Type arrayType = TypeInfoManager.GetType(propertyInfo.DataTypeID);
            Type elementType = arrayType.GetGenericArguments()[0];
            ResourceID elementTypeID = TypeInfoManager.GetResourceID(elementType);

            return new EntityArrayPropertyWrapper(manager, propertyInfo, parent, elementTypeID, elementType, null, null);
        }

        /// <summary>
        /// Creates a new instance of this type based on a dynamic array (with runtime element type).
        /// </summary>
        internal static EntityArrayPropertyWrapper CreateInstanceWithDynamicArray(EntityPropertyWrapperManager manager, PropertyInfo propertyInfo, VariableSizeArrayType variableSizeArrayType, EntityPropertyWrapper parent)
        {
            // The element type of a dynamic array is known only at runtime, so it is resolved as a
            // DynamicType instead of a CLR Type.
            var elementTypeAsDynamicType = TypeInfoManager.GetDynamicType(variableSizeArrayType.GetElementTypeID());
            G2Debug.Assert(elementTypeAsDynamicType != null);

            // elementType stays null for dynamic arrays; CreateNewItem and CloneList branch on the
            // dynamic fields instead.
            return new EntityArrayPropertyWrapper(manager, propertyInfo, parent, variableSizeArrayType.GetElementTypeID(), null, variableSizeArrayType, elementTypeAsDynamicType);
        }

        #region IPropertyWrapper implementation

        public override IPropertyEditorFactory PreferredFactory
        {
            get { return Singleton<DefaultFactoryManager>.Instance.GetFactoryByDynamicTypeGroup(DynamicTypeGroup.Array); }
        }

        /// <summary>
        /// Gets a value indicating whether this class currently supports editing arrays with the specified element type.
        /// </summary>
        public static bool IsElementTypeSupported(Type type)
        {
            // An element type is supported only if it is not in the excluded list and the type
            // system knows it.
            return !excludedElementTypes.Contains(type) && TypeInfoManager.IsKnownType(type);
        }

        #endregion

        #region IPropertyWrapperGroup implementation

        public override IEnumerable<EntityPropertyWrapper> Children
        {
            get { return children; }
        }

        public EntityPropertyWrapper ChildAt(int index)
        {
            return children[index];
        }

        #endregion

        public override bool DefaultExpanded
        {
            get { return false; }
        }

        /// <summary>
        /// Mutating methods hold the updating flag while they write, so change notifications raised
        /// by their own SetSingle calls do not rebuild the children halfway through.
        /// </summary>
        public override void UpdateValue(IEnumerable<Entity> entities)
        {
            // reentance guard
            if (updating.IsSet) return; // skip recursive calls

            // re-read values
            ReadValues();

            base.UpdateValue(entities);
        }

        public override bool ReadOnly
        {
            // When the selected entities hold arrays of different lengths, no per-index view
            // exists, so the whole array is shown read-only.
            get { return mixedItemCount || base.ReadOnly; }
        }

        /// <summary>
        /// System-typed arrays come back as IList unchanged. Dynamic arrays are stored as
        /// SerializedValue and are expanded into a List&lt;object&gt; so callers always see a list.
        /// </summary>
        public override object Get(Entity entity)
        {
            var propValue = base.Get(entity);
            // don't convert if we have a system type
            if (propValue == null || propValue is IList)
            {
                return propValue;
            }

            G2Debug.Assert(propValue is SerializedValue && variableSizeArrayType != null);
            return GetDynamicArrayItems((SerializedValue)propValue);
        }

        /// <summary>
        /// Gets the index of the specified item.
        /// </summary>
        public int IndexOfItem(EntityPropertyWrapper itemWrapper)
        {
            return children.IndexOf(itemWrapper);
        }

        /// <summary>
        /// Gets the number of items in the array.
        /// </summary>
        public int ItemCount
        {
            get { return children.Count; }
        }

        /// <summary>
        /// Add an new item to the array.
        /// </summary>
        public void AddItem()
        {
            // Each entity gets its own cloned list with the new item appended. All writes share
            // one composite command, so a single undo reverts the add for every selected entity.
            try
            {
                using (updating.Set())
                using (var tx = new CompositeCommandScope("Adding item to array property " + PropertyInfo.Name))
                {
                    foreach (var entity in TargetEntities)
                    {
                        var list = CloneList(Get(entity));
                        var newItem = CreateNewItem();

                        list.Add(newItem);
                        SetSingle(entity, list);
                    }
                    tx.Commit();
                }

                // now insert a new property wrapper at the end
                int newChildIndex = children.Count;
                var newChild = CreateItemWrapper(newChildIndex);
                children.Add(newChild);

                // read entity values again
                ReadValues();

                // update new child
                newChild.UpdateValue(TargetEntities);

                // create notification
                RaiseNodesChanged(ValueNodeChangeType.Add, newChildIndex, 1);
            }
            catch (Exception ex)
            {
                G2Debug.Fail("Failed to add item to array property:\n" + ex);
            }
        }

        /// <summary>
        /// Insert a new item at the specified index.
        /// </summary>
        public void InsertNewItem(int index)
        {
            // index must be between 0 and the current item count; List.Insert throws outside that
            // range and the catch only reports the failure.
            try
            {
                using (updating.Set())
                using (var tx = new CompositeCommandScope("Adding item to array property " + PropertyInfo.Name))
                {
                    foreach (var entity in TargetEntities)
                    {
                        var list = CloneList(Get(entity));
                        var newItem = CreateNewItem();

                        list.Insert(index, newItem);
                        SetSingle(entity, list);
                    }
                    tx.Commit();
                }

                // As in AddItem, the wrapper is inserted first so ReadValues finds a matching
                // count. Index labels of the later children are derived from their position when
                // names are asked for.
                var newChild = CreateItemWrapper(index);
                children.Insert(index, newChild);

                // read entity values again
                ReadValues();

                // update new child
                newChild.UpdateValue(TargetEntities);

                // create notification
                RaiseNodesChanged(ValueNodeChangeType.Add, index, 1);
            }
            catch (Exception ex)
            {
                G2Debug.Fail("Failed to add item to array property:\n" + ex);
            }
        }

        /// <summary>
        /// Remove the specified item from the array.
        /// </summary>
        public void RemoveItem(EntityPropertyWrapper item)
        {
            // The index is taken from the wrapper's position. This matches each entity's list only
            // while all selected arrays have the same length, which ReadOnly enforces.
            int index = children.IndexOf(item);
            G2Debug.Assert(index >= 0);

            try
            {
                using (updating.Set())
                using (var tx = new CompositeCommandScope("Removing item #" + index + " from array property " + PropertyInfo.Name))
                {
                    foreach (var entity in TargetEntities)
                    {
                        var list = CloneList(Get(entity));
                        list.RemoveAt(index);
                        SetSingle(entity, list);
                    }
                    tx.Commit();
                }

                // The wrapper is removed after the commands commit, so a failed removal leaves the
                // children in step with the data.
                children.RemoveAt(index);

                // read entity values
                ReadValues();

                // create notification
                RaiseNodesChanged(ValueNodeChangeType.Remove, index, 1);
            }
            catch (Exception ex)
            {
                G2Debug.Fail("Failed to add item to array property:\n" + ex);
            }
        }

        /// <summary>
        /// Move the item at the specified index around.
        /// </summary>
        public void MoveItem(EntityPropertyWrapper item, int newIndex)
        {
            // For example, moving index 1 to 3 in [a,b,c,d,e] removes b first, giving [a,c,d,e],
            // then inserts it at 3, giving [a,c,d,b,e]. newIndex counts positions after the
            // removal.
            int oldIndex = children.IndexOf(item);
            G2Debug.Assert(oldIndex >= 0);

            try
            {
                using (updating.Set())
                using (var tx = new CompositeCommandScope(string.Format("Moving item #{0} to #{1} in array property {2}", oldIndex, newIndex, PropertyInfo.Name)))
                {
                    foreach (var entity in TargetEntities)
                    {
                        var list = CloneList(Get(entity));
                        var itemValue = list[oldIndex];

                        list.RemoveAt(oldIndex);
                        list.Insert(newIndex, itemValue);
                        SetSingle(entity, list);
                    }
                    tx.Commit();
                }

                // The item count is unchanged, so UpdateValue re-reads the values and keeps the
                // existing wrappers instead of rebuilding them.
                UpdateValue(TargetEntities);
            }
            catch (Exception ex)
            {
                G2Debug.Fail("Failed to add item to array property:\n" + ex);
            }
        }

        public string Copy()
        {
            string retval = null;
            // Only the first selected entity is copied, and only when its value is a
            // SerializedValue. A system-typed list copies as an empty string.
            var propVal = base.Get(FirstTargetEntity) as SerializedValue;
            if (propVal != null)
            {
                retval = serializedValueConverter.ConvertToString(null, Culture.NeutralCulture, propVal);
            }

            return retval ?? string.Empty;
        }

        public bool CanPasteFrom(string text)
        {
            // Paste is accepted exactly when the text parses as a SerializedValue that can be
            // expanded into a dynamic array list.
            return FromString(text) != null;
        }

        public void Paste(string text)
        {
            var itemList = FromString(text);
            if (itemList != null)
            {
                Set(itemList);
            }
        }

        /// <summary>
        /// Converts the given text into an item list. Returns null on failure.
        /// </summary>
        private IList<object> FromString(string text)
        {
            try
            {
                // Any parse or conversion exception is swallowed into null, so a caller can treat
                // null as "not pasteable".
                var propVal = serializedValueConverter.ConvertFromString(null, Culture.NeutralCulture, text) as SerializedValue;
                return propVal != null ? GetDynamicArrayItems(propVal) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region PropertyWrapperGroup implementation

        /// <summary>
        /// Always returns true to prevent default descriptors from being generated. This class
        /// provides an abstraction layer on top of child wrappers.
        /// </summary>
        protected override bool GeneratesChildNames { get { return true; } }

        /// <summary>
        /// Returns the name of the member at the specified index.
        /// Automatically provides index names for enumerations. Subclasses
        /// may override this to provide different names for array elements.
        /// </summary>
        protected override string GetChildName(EntityPropertyWrapper child)
        {
            int index = children.IndexOf(child);
            G2Debug.Assert(index >= 0);

            string itemName;
            // For example, index 2 with an enum item named "Left" is shown as "[2] Left"; indices
            // without a name are shown as "[2]".
            if (namedIndices.TryGetValue(index, out itemName))
            {
                return string.Format("[{0}] {1}", index, itemName);
            }

            return string.Format("[{0}]", index);
        }

        protected override void OnChildrenTargetEntitiesChanging()
        {
            ReadValues();
        }

        /// <summary>
        /// Get the value of the specified member for the specified entity.
        /// </summary>
        protected override object GetMember(Entity entity, EntityPropertyWrapper member)
        {
            int index = children.IndexOf(member);
            IList list;
            // An entity may be missing from values when its property was null at the last
            // ReadValues, and its list may be shorter than the children, so both cases return
            // null.
            if (index >= 0 && values.TryGetValue(entity, out list) && index < list.Count)
            {
                return list[index];
            }
            return null;
        }

        /// <summary>
        /// Set the value of the specified member for the specified entity.
        /// </summary>
        protected override void SetMember(Entity entity, EntityPropertyWrapper member, object memberValue)
        {
            // values[entity] throws if the entity has no list. The cached list is cloned so the
            // cached value is never changed in place before the command runs.
            var entityValue = CloneList(values[entity]);
            var index = children.IndexOf(member);
            entityValue[index] = memberValue;
            SetSingle(entity, entityValue);
        }

        /// <summary>
        /// Set the property value.
        /// </summary>
        protected override void InternalSetPropertyValue(Entity entity, object value)
        {
            // Dynamic arrays are edited as List<object> and must be packed back into their
            // serialized form before the base class stores them.
            if (variableSizeArrayType != null)
            {
                var valueAsList = value as List<object>;
                G2Debug.Assert(valueAsList != null);
                value = variableSizeArrayType.FromList(valueAsList,
                    TypeInfoManager.GetDynamicType, elementTypeAsDynamicType);
            }

            base.InternalSetPropertyValue(entity, value);
        }

        #endregion

        private readonly List<EntityPropertyWrapper> children = new List<EntityPropertyWrapper>();
        private readonly Dictionary<Entity, IList> values = new Dictionary<Entity, IList>();
        private bool mixedItemCount;
        private readonly ScopeFlag updating = new ScopeFlag();
        private readonly Dictionary<int, string> namedIndices = new Dictionary<int, string>();
        private readonly Type elementType;
        private readonly ResourceID elementTypeID;
        static readonly TypeConverter serializedValueConverter = TypeConverters.GetTypeConverter(typeof(SerializedValue));

        /// <summary>
        /// Dynamic array information. Null if not a dynamic array.
        /// </summary>
        private readonly VariableSizeArrayType variableSizeArrayType;

        /// <summary>
        /// Element type of the dynamic array wrapped in DynamicType. Null if not working with a dynamic array.
        /// </summary>
        private readonly DynamicType elementTypeAsDynamicType;

        /// <summary>
        /// Initialize a new instance of <see cref="EntityArrayPropertyWrapper"/>.
        /// </summary>
        /// <remarks>
        /// Only set <paramref name="variableSizeArrayType"/> and <paramref name="elementTypeAsDynamicType"/> if you want to create
        /// a instance of this type based on a dynamic array.
        /// </remarks>
        private EntityArrayPropertyWrapper(EntityPropertyWrapperManager manager, PropertyInfo propertyInfo, EntityPropertyWrapper parent,
            ResourceID elementTypeID, Type elementType, VariableSizeArrayType variableSizeArrayType, DynamicType elementTypeAsDynamicType)
            : base(manager, propertyInfo, parent)
        {
            this.elementType = elementType;
            this.elementTypeID = elementTypeID;
            this.variableSizeArrayType = variableSizeArrayType;
            this.elementTypeAsDynamicType = elementTypeAsDynamicType;

            string indexType;
            // An optional "IndexType" constraint names an enum, resolved relative to the element
            // type, whose item values label the array indices.
            if (PropertyWrapperUtil.TryGetParsedConstraintText(this, "IndexType", out indexType))
            {
                ResourceID indexTypeID = TypeInfoManager.ResolveRelativeTypeName(elementTypeID, indexType);
                var indexEnumType = TypeInfoManager.GetDynamicType(indexTypeID) as EnumType;
                if (indexEnumType != null)
                {
                    for (int i = 0; i < indexEnumType.ItemNames.Count; i++)
                    {
                        // Enum values are cast to int and used as index keys. When two items share
                        // a value, the later name wins.
                        namedIndices[(int)indexEnumType.ItemValues[i]] = indexEnumType.ItemNames[i];
                    }
                }
                else
                {
                    TraceSink.TraceWarning("EntityPropertyGrid", "Unable to resolve array index type {0}. Cannot show array element labels.", indexTypeID);
                }
            }
        }

        private object CreateNewItem()
        {
            // for dynamic arrays, element type is not a system type but a DynamicType instead
            if (elementTypeAsDynamicType != null)
            {
                // For dynamic arrays, a new element starts from the type's default value rather
                // than from a constructed instance.
                return elementTypeAsDynamicType.DefaultValue;
            }

            return ReflectionUtils.CreateInstance(elementType);
        }

        /// <summary>
        /// Returns a deep copy, so edits to the copy never touch the list the entity currently
        /// holds.
        /// </summary>
        private IList CloneList(object value)
        {
            var listValue = value as IList;
            G2Debug.Assert(listValue != null);

            // Dymamic arrays are based on SerializedValue and need custom (de)serialization.
            if (variableSizeArrayType != null)
            {
                // A dynamic array is copied by packing the list into serialized form and unpacking
                // it again.
                var valueAsList = value as List<object>;
                var variableSizeArrayValue = variableSizeArrayType.FromList(valueAsList, TypeInfoManager.GetDynamicType, elementTypeAsDynamicType);
                return variableSizeArrayType.ToList(variableSizeArrayValue, TypeInfoManager.GetDynamicType, elementTypeAsDynamicType);
            }

            // A system list is copied by converting it to a string with its type converter and
            // parsing it back in the neutral culture.
            var listType = TypeInfoManager.GetType(PropertyInfo.DataTypeID);
            var converter = TypeConverters.GetTypeConverter(listType);
            var serialized = converter.ConvertToString(null, Culture.NeutralCulture, listValue);
            var cloned = converter.ConvertFromString(null, Culture.NeutralCulture, serialized) as IList;
            G2Debug.Assert(cloned != null);
            return cloned;
        }

        private void ReadValues()
        {
            // count holds 0 until the first list is seen, the shared length after that, and -1
            // once two lengths differ.
            int count = 0;
            bool seenList = false;
            values.Clear();
            foreach (var entity in TargetEntities)
            {
                var list = Get(entity) as IList;
                if (list != null)
                {
                    values.Add(entity, list);

                    // The first list sets the length; a later list of another length, empty or
                    // not, counts as mixed.
                    if (!seenList)
                    {
                        count = list.Count;
                        seenList = true;
                    }
                    else if (count >= 0 && count != list.Count)
                    {
                        count = -1;
                    }
                }
            }

            // Entities whose value is null are skipped and affect neither values nor the length
            // check.
            mixedItemCount = count < 0;
            if (mixedItemCount)
            {
                if (children.Count > 0)
                {
                    children.Clear();
                    RaiseNodesChanged(ValueNodeChangeType.Replace, -1, -1);
                }
            }
            else if (children.Count != count)
            {
                children.Clear();
                for (int i = 0; i < count; i++)
                {
                    var child = CreateItemWrapper(i);
                    children.Add(child);
                }
                RaiseNodesChanged(ValueNodeChangeType.Replace, -1, -1);
            }
        }

        private EntityPropertyWrapper CreateItemWrapper(int index)
        {
            // Item wrappers get a fresh PropertyInfo with no constraints, so element-level options
            // on the array property do not reach the items.
            PropertyInfo info = new PropertyInfo(string.Format("[{0}]", index),
                elementTypeID,
                new Dictionary<string, string>());

            return Manager.CreateWrapperForProperty(info, this);
        }

        private List<object> GetDynamicArrayItems(SerializedValue propValue)
        {
            G2Debug.Assert(elementTypeAsDynamicType != null);
            return variableSizeArrayType.ToList(propValue, TypeInfoManager.GetDynamicType, elementTypeAsDynamicType);
        }
    }
}
