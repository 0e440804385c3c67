using System;
using System.Collections.Generic;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.ToolsBase.Model.PropertyGrid
{
    /// <summary>
    /// When SingleValue is false the targets hold differing values, so Get without an entity is
    /// ambiguous and callers should read each entity through Get(Entity). SetMultiple writes a
    /// separate value per entity, whereas Set writes one value to all targets. FirstTargetEntity is
    /// only a convenience and carries no special meaning in a multiple selection.
    /// </summary>
    public interface IPropertyWrapper
    {
        /// <summary>
        /// Raised with the entities whose value changed, which may be a subset of TargetEntities.
        /// </summary>
        event ValueChangedHandler ValueChanged;

        string Name { get; }

        Type PropertyType { get; }

        /// <summary>
        /// Returns every attribute of type T on the property; helpers assume at most one of
        /// DefaultValue and DisplayName.
        /// </summary>
        IEnumerable<T> GetAttributes<T>() where T : Attribute;

        /// <summary>
        /// May be null when no factory is preferred.
        /// </summary>
        IPropertyEditorFactory PreferredFactory { get; }

        /// <summary>
        /// The full set of entities being targeted by the wrapper.
        /// </summary>
        ICollection<Entity> TargetEntities { get; }

        /// <summary>
        /// The first entity in the target collection (for convenience).
        /// </summary>
        Entity FirstTargetEntity { get; }

        /// <summary>
        /// True if the value is read-only.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// The most common mode is Wrapping a single property from a single entity, which is
        /// what SingleValue is true for.  Multiple entities may be wrapped for multiple
        /// selection support.  If we are going to be displaying the entity on a property grid,
        /// we need to determine whether it makes sense to edit the underlying value if there
        /// are multiple values or hide them.  See SearchAndReplaceEditor for an example of
        /// editing multiple entities
        /// </summary>
        bool SingleValue { get; }

        /// <summary>
        /// Sets the wrapped property to the specified value.
        /// </summary>
        void Set(object value);

        /// <summary>
        /// Gets the value of the wrapped property.
        /// </summary>
        object Get();

        /// <summary>
        /// Sets the wrapped property to the specified combination of entity-value pairs.
        /// </summary>
        void SetMultiple<T>(IDictionary<Entity, T> values);

        /// <summary>
        /// Gets the value of the wrapped property for the specified entity.
        /// </summary>
        object Get(Entity entity);
    }
}
