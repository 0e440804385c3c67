using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.EntityModel
{
    /// <summary>
    /// Describes an override of a property value on an entity.
    /// </summary>
    public class PropertyOverride
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PropertyOverride()
        {
        }

        /// <summary>
        /// Constructs new PropertyOverride.
        /// </summary>
        /// <param name="targetEntityId">Path to the entity to override.</param>
        /// <param name="propertyName">The name of the property to override.</param>
        /// <param name="propertyValue">The override value.</param>
        public PropertyOverride(string targetEntityId, string propertyName, object propertyValue)
            : this(new EntityID(targetEntityId), propertyName, propertyValue)
        {
        }

        /// <summary>
        /// Constructs new PropertyOverride.
        /// </summary>
        /// <param name="targetEntityId">The <see cref="EntityID"/> of the entity to override.</param>
        /// <param name="propertyName">The name of the property to override.</param>
        /// <param name="propertyValue">The override value.</param>
        public PropertyOverride(EntityID targetEntityId, string propertyName, object propertyValue)
        {
            // Only the value can change later; the ID and name are the key under which a
            // PropertyOverrides collection stores this override.
            EntityId = targetEntityId;
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the <see cref="EntityID"/> of the entity to override.
        /// </summary>
        /// <value>
        /// The <see cref="EntityID"/> of the entity to override.
        /// </value>
        public EntityID EntityId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the property to override.
        /// </summary>
        /// <value>
        /// The name of the property to override.
        /// </value>
        public string PropertyName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the value of the property to override.
        /// </summary>
        /// <value>
        /// The value of the property to override.
        /// </value>
        public object PropertyValue
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// A collection of PropertyOverride.
    /// </summary>
    public class PropertyOverrides : G2Utility.Collections.NestedDictionary<EntityID, string, PropertyOverride>
    {
        #region Constructor / Destructor
        /// <summary>
        /// Creates a new PropertyOverrides collection.
        /// </summary>
        public PropertyOverrides()
        {
        }

        /// <summary>
        /// Creates a new PropertyOverrides collection with the specified items.
        /// </summary>
        /// <param name="overrides_">
        /// The items to include in the new collection.
        /// </param>
        public PropertyOverrides(IEnumerable<PropertyOverride> overrides_)
        {
            SetValues(overrides_);
        }

        /// <summary>
        /// Creates a new collection with the PropertyOverride items from the specified
        /// collection of PropertyOverrides.
        /// </summary>
        /// <param name="overrides_">
        /// The items to include in the new collection.
        /// </param>
        public PropertyOverrides(IEnumerable<PropertyOverrides> overrides_)
        {
            // When the same entity and property appear in more than one source, the override that
            // comes later wins.
            SetValues(overrides_.SelectMany(o => o.Values));
        }
        #endregion

        /// <summary>
        /// Sets or updates a PropertyOverride.
        /// </summary>
        /// <param name="propertyOverride">The PropertyOverride to add to the collection.</param>
        /// <exception cref="ArgumentNullException">
        /// if propertyOverride is <code>null</code>.
        /// </exception>
        public void Set(PropertyOverride propertyOverride)
        {
            // Replaces any existing override for the same entity and property. A null argument
            // throws when its members are read.
            this[propertyOverride.EntityId, propertyOverride.PropertyName] = propertyOverride;
        }

        /// <summary>
        /// Removes the specified <see cref="PropertyOverride"/> from the collection.
        /// </summary>
        /// <param name="propertyOverride">
        /// The PropertyOverride to remove.
        /// </param>
        /// <returns>
        /// <code>true</code> if <code>propertyOverride</code> was successfully found and removed from the collection.
        /// Otherwise, <code>false</code>.
        /// </returns>
        public bool Remove(PropertyOverride propertyOverride)
        {
            return this.Remove(propertyOverride.EntityId, propertyOverride.PropertyName);
        }

        ///<summary>
        ///Determines whether the this collection contains the PropertyOverride
        ///that describe the same property as the specified <see cref="PropertyOverride"/>
        /// </summary>
        ///<returns>
        ///true if the this collection contains an element that has the same path and property name
        ///as <code>propertyOverride</code>; otherwise, false.
        ///</returns>
        ///<param name="propertyOverride">The <see cref="PropertyOverride"/> to locate in the collection.</param>
        ///<exception cref="ArgumentNullException">if propertyOverride is <code>null</code></exception>
        public bool Contains(PropertyOverride propertyOverride)
        {
            return this.Contains(propertyOverride.EntityId, propertyOverride.PropertyName);
        }

        /// <summary>
        /// Gets an enumerable collection of key value pairs. The key specifies the entity id and the
        /// value is an enumerable collection of PropertyOverrides that exist for the entity.
        /// </summary>
        public ILookup<EntityID, PropertyOverride> ByEntity
        {
            get
            {
                // Built anew from the current values on each read; later changes to the collection
                // do not appear in a lookup already returned.
                return this.Values.ToLookup(po => po.EntityId, po => po);
            }
        }

        /// <summary>
        /// Unlike OverrideDeletes this comparison is case-sensitive, so IDs that differ only in
        /// case are ordered as different.
        /// </summary>
        protected override int Compare(PropertyOverride a, PropertyOverride b)
        {
            //compare by entity ID and property name only,
            //regardless of the actual override value.
            int result = String.Compare(a.EntityId.ToString(), b.EntityId.ToString(), StringComparison.InvariantCulture);

            if (result == 0)
            {
                result = String.Compare(a.PropertyName, b.PropertyName, StringComparison.InvariantCulture);
            }

            return result;
        }

        private void SetValues(IEnumerable<PropertyOverride> values)
        {
            foreach (PropertyOverride value in values)
            {
                this.Set(value);
            }
        }
    }
}
