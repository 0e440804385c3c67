/*
 * Presents one entity property, or one member of a struct or array property, to a property grid
 * over several selected entities at once. A root wrapper copies the manager's targets in
 * UpdateTargetEntities and passes the call down its Children, while members share the root's
 * target list through their parent. Reads come from the first target, and writes go to every
 * target inside one composite command, so one edit is one undo step. A member reads and writes
 * through its parent's GetMember and SetMember, which throw in this class, so a subclass with
 * members must override them together with Children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Controls.ValueEditor;
using RENNOTIX.ToolsBase.Model.PropertyGrid;
using PropertyInfo = RENNOTIX.Tools.TypeSystem.PropertyInfo;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    /// <summary>
    /// Wraps one property of the entities targeted by an <see cref="EntityPropertyWrapperManager"/>.
    /// A wrapper with a parent is a member of a struct or an array; it reads and writes its value
    /// through the parent's GetMember/SetMember.
    /// </summary>
    public class EntityPropertyWrapper : IEntityPropertyWrapper, IValueNode
    {
        public event ValueChangedHandler ValueChanged;
        public event PropertyWrapperEventHandler ReadOnlyStateChanged;
        public event ValueNodeChangeHandler NodesChanged;

        private readonly EntityPropertyWrapperManager manager;
        private readonly PropertyInfo propertyInfo;
        private readonly EntityPropertyWrapper parent;
        private readonly List<Entity> targetEntities = new List<Entity>();
        /// <summary>
        /// The wrapper's own state only; ReadOnly also takes the parents into account.
        /// </summary>
        private ReadOnlyState readOnlyState;

        public EntityPropertyWrapper(EntityPropertyWrapperManager manager, PropertyInfo propertyInfo)
            : this(manager, propertyInfo, null)
        {
        }

        public EntityPropertyWrapper(EntityPropertyWrapperManager manager, PropertyInfo propertyInfo, EntityPropertyWrapper parent)
        {
            this.manager = manager;
            this.propertyInfo = propertyInfo;
            this.parent = parent;
        }

        public EntityPropertyWrapperManager Manager
        {
            get { return manager; }
        }

        public PropertyInfo PropertyInfo
        {
            get { return propertyInfo; }
        }

        public EntityPropertyWrapper Parent
        {
            get { return parent; }
        }

        public string Name
        {
            get { return propertyInfo.Name; }
        }

        /// <summary>
        /// Members of a parent that generates child names (array items) are named by the parent.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (parent != null && parent.GeneratesChildNames)
                    return parent.GetChildName(this);
                return propertyInfo.DisplayName;
            }
        }

        public string HelpText
        {
            get { return propertyInfo.HelpText; }
        }

        public virtual string Category
        {
            get { return propertyInfo.Category; }
        }

        /// <summary>
        /// A special property without a data type (the attributes; PropertyInfo keeps an empty ID
        /// for it) has the type of its value.
        /// </summary>
        public Type PropertyType
        {
            get
            {
                // An empty ID marks a property without a data type; the type then comes from the
                // first target's value and is null when there is no target or that value is null.
                if (!propertyInfo.DataTypeID.IsEmpty)
                    return TypeInfoManager.GetType(propertyInfo.DataTypeID);
                object value = Get();
                return value == null ? null : value.GetType();
            }
        }

        public virtual IPropertyEditorFactory PreferredFactory
        {
            get { return null; }
        }

        /// <summary>
        /// A root wrapper holds the manager's targets as of the last UpdateTargetEntities; members
        /// share their parent's targets.
        /// </summary>
        public ICollection<Entity> TargetEntities
        {
            get { return parent != null ? parent.TargetEntities : targetEntities; }
        }

        public Entity FirstTargetEntity
        {
            // Null when there are no targets.
            get { return TargetEntities.FirstOrDefault(); }
        }

        public ReadOnlyState ReadOnlyState
        {
            get { return readOnlyState; }
            set
            {
                // The event fires only on a real change, not on every assignment.
                if (readOnlyState != value)
                {
                    readOnlyState = value;
                    if (ReadOnlyStateChanged != null)
                        ReadOnlyStateChanged(this);
                }
            }
        }

        public virtual bool ReadOnly
        {
            // Recurses up the parent chain, so a member is read-only when its own state is
            // anything but NotReadOnly or when any ancestor is read-only.
            get { return readOnlyState != ReadOnlyState.NotReadOnly || (parent != null && parent.ReadOnly); }
        }

        /// <summary>
        /// True when every target holds the same value.
        /// </summary>
        public virtual bool SingleValue
        {
            get
            {
                // Zero or one target counts as a single value, so an empty selection reports true.
                if (TargetEntities.Count <= 1)
                    return true;

                // Every further target is compared with the first through ValuesEqual; for three
                // targets holding 1, 1 and 2 the third comparison fails and the result is false.
                object first = Get(FirstTargetEntity);
                return TargetEntities.Skip(1).All(entity => ValuesEqual(first, Get(entity)));
            }
        }

        public virtual bool EditControlNeeded
        {
            get { return true; }
        }

        public virtual bool DefaultExpanded
        {
            get { return true; }
        }

        public virtual IEnumerable<EntityPropertyWrapper> Children
        {
            get { return Enumerable.Empty<EntityPropertyWrapper>(); }
        }

        IEnumerable<IValueNode> IValueNode.Nodes
        {
            // The value-node view exposes the same children as Children.
            get { return Children.Cast<IValueNode>(); }
        }

        public bool IsSpecialProperty
        {
            get { return EntityPropertyWrapperManager.IsSpecialWrapper(this); }
        }

        /// <summary>
        /// True when a brick overrides the property on any target.
        /// </summary>
        public bool IsOverridden
        {
            // Members never report overrides; roots check their own name on each target.
            get { return parent == null && TargetEntities.Any(entity => entity.IsOverridden(Name)); }
        }

        public bool IsExposedToParent
        {
            // Only a root with at least one target can be exposed, and the utility must find the
            // property exposed on all targets.
            get { return parent == null && TargetEntities.Count > 0 && EntityPropertyGridUtility.AreAllExposedOnParent(TargetEntities, Name); }
        }

        public bool ExposesProps
        {
            // Same rule as IsExposedToParent: roots with targets only, and all targets must agree.
            get { return parent == null && TargetEntities.Count > 0 && EntityPropertyGridUtility.AreAllExposedProperties(TargetEntities, Name); }
        }

        public IEnumerable<T> GetAttributes<T>() where T : Attribute
        {
            var attributes = new List<Attribute>();
            // Each attribute is added when it can be assigned to T, so asking for Attribute itself
            // yields all three kinds, with one constraint attribute per parsed constraint.
            if (typeof(T).IsAssignableFrom(typeof(DisplayNameAttribute)))
                attributes.Add(new DisplayNameAttribute(DisplayName));
            if (typeof(T).IsAssignableFrom(typeof(DefaultValueAttribute)))
                attributes.Add(new DefaultValueAttribute(propertyInfo.GetDefaultValue()));
            if (typeof(T).IsAssignableFrom(typeof(G2PropertyConstraintAttribute)))
            {
                foreach (var constraint in propertyInfo.ParsedConstraintText)
                    attributes.Add(new G2PropertyConstraintAttribute(constraint.Key, constraint.Value));
            }
            return attributes.OfType<T>();
        }

        public virtual object Get()
        {
            Entity first = FirstTargetEntity;
            // Returns null without targets instead of calling Get(Entity).
            return first == null ? null : Get(first);
        }

        public virtual object Get(Entity entity)
        {
            // A member asks its parent, which may in turn ask its own parent, until a root reads
            // the entity property.
            if (parent != null)
                return parent.GetMember(entity, this);
            return entity.GetPropertyValue(Name);
        }

        /// <summary>
        /// Writes one value to every target in one undo step.
        /// </summary>
        public virtual void Set(object value)
        {
            // Iterates over a copy of the targets, so a change to the target list during the
            // writes does not disturb the loop.
            using (var scope = new CompositeCommandScope(CompositeCommandName))
            {
                foreach (Entity entity in TargetEntities.ToList())
                    SetSingle(entity, value);
                scope.Commit();
            }
        }

        public void SetMultiple<T>(IDictionary<Entity, T> values)
        {
            using (var scope = new CompositeCommandScope(CompositeCommandName))
            {
                // Each entity gets its own value, and the entities are not checked against this
                // wrapper's targets; all writes still share one composite command.
                foreach (var pair in values)
                    SetSingle(pair.Key, pair.Value);
                scope.Commit();
            }
        }

        /// <summary>
        /// Re-reads the targets from the manager (roots) and passes the change down to the members.
        /// </summary>
        protected internal virtual void UpdateTargetEntities()
        {
            // Only roots copy the manager's list; members already see it through their parent.
            if (parent == null)
            {
                targetEntities.Clear();
                targetEntities.AddRange(manager.TargetEntities);
            }

            // The hook runs before Children is read, so a subclass can rebuild its children for
            // the new targets before they are asked to update.
            OnChildrenTargetEntitiesChanging();

            foreach (EntityPropertyWrapper child in Children)
                child.UpdateTargetEntities();
        }

        /// <summary>
        /// Tells listeners that the value changed on the given entities, members included.
        /// </summary>
        public virtual void UpdateValue(IEnumerable<Entity> entities)
        {
            // Listeners of this wrapper hear first, then each child in turn, depth-first.
            if (ValueChanged != null)
                ValueChanged(entities);

            foreach (EntityPropertyWrapper child in Children)
                child.UpdateValue(entities);
        }

        protected virtual string CompositeCommandName
        {
            // Used as the name of the composite command that groups the writes of one Set or
            // SetMultiple.
            get { return "Setting property " + Name; }
        }

        protected void SetSingle(Entity entity, object value)
        {
            // Set and SetMultiple both write through here, so overriding InternalSetPropertyValue
            // changes both.
            InternalSetPropertyValue(entity, value);
        }

        /// <summary>
        /// A member is stored through its parent; a root property through an entity command.
        /// </summary>
        protected virtual void InternalSetPropertyValue(Entity entity, object value)
        {
            // A member is stored by handing the value to its parent's SetMember.
            if (parent != null)
                parent.SetMember(entity, this, value);
            else
                CoreEntityCommands.SetProperty(entity, Name, value);
        }

        protected virtual bool GeneratesChildNames
        {
            // False by default, so members keep their property's own display name.
            get { return false; }
        }

        protected virtual string GetChildName(EntityPropertyWrapper child)
        {
            return child.PropertyInfo.DisplayName;
        }

        protected virtual object GetMember(Entity entity, EntityPropertyWrapper member)
        {
            // On this class any member access fails; only a wrapper that has members may be asked.
            throw new InvalidOperationException("Property " + Name + " has no members");
        }

        protected virtual void SetMember(Entity entity, EntityPropertyWrapper member, object value)
        {
            throw new InvalidOperationException("Property " + Name + " has no members");
        }

        protected virtual void OnChildrenTargetEntitiesChanging()
        {
        }

        protected void RaiseNodesChanged(ValueNodeChangeType changeType, int index, int count)
        {
            if (NodesChanged != null)
                NodesChanged(this, changeType, index, count);
        }

        private bool ValuesEqual(object a, object b)
        {
            // A null ID falls back to object equality; otherwise the comparison follows the
            // property's data type.
            if (propertyInfo.DataTypeID == null)
                return Equals(a, b);
            return PropertyValueUtil.PropertyValueEquals(a, b, propertyInfo.DataTypeID, TypeInfoManager.GetDynamicType);
        }
    }
}
