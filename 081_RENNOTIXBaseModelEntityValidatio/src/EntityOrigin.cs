using System;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// An error message origin implementation for entity assets.
    /// </summary>
    public class EntityOrigin : IErrorMessageOrigin
    {
        /// <summary>
        /// A weak reference lets the origin outlive the entity without keeping it in memory. Error
        /// lists do not hold scene data alive.
        /// </summary>
        private readonly WeakReference entityDataRef;
        private readonly string name;

        /// <summary>
        /// Construct a new EntityOrigin object from an <see cref="EntityData"/> object.
        /// </summary>
        /// <param name="entityData">The <see cref="EntityData"/> object.</param>
        public EntityOrigin(EntityData entityData)
        {
            // The name is copied at construction so Name still works after the entity has been
            // collected or renamed.
            name = entityData.Name;
            entityDataRef = new WeakReference(entityData);
        }

        /// <inheritdoc/>
        public virtual string Name
        {
            get { return name; }
        }

        /// <summary>
        /// A <see cref="WeakReference"/> to the <see cref="EntityData"/> object backing this origin object.
        /// </summary>
        public EntityData EntityData
        {
            get
            {
                // Once the entity has been collected, callers get null and must handle that.
                if (!entityDataRef.IsAlive)
                {
                    return null;
                }

                // Target can still become null between the IsAlive check and this read. Callers
                // should treat the result as possibly null.
                return (EntityData)entityDataRef.Target;
            }
        }
    }

    /// <summary>
    /// An <see cref="EntityOrigin"/> object that represents a property within an entity as the origin.
    /// </summary>
    public sealed class EntityPropertyOrigin : EntityOrigin
    {
        private readonly string propertyName;

        /// <summary>
        /// Initializes a new instance of <see cref="EntityPropertyOrigin"/> with the specified <see cref="EntityData"/> and property name.
        /// </summary>
        /// <param name="entityData">The <see cref="EntityData"/> to use.</param>
        /// <param name="propertyName">The propert name to use.</param>
        public EntityPropertyOrigin(EntityData entityData, string propertyName)
            : base(entityData)
        {
            this.propertyName = propertyName;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string PropertyName
        {
            get
            {
                return propertyName;
            }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get
            {
                // The result is entity name, a dot, then the property name. For example, entity
                // "Door" with property "m_bOpen" gives "Door.m_bOpen".
                return base.Name + "." + propertyName;
            }
        }
    }
}
