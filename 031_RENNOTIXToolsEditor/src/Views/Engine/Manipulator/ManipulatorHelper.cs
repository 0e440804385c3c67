/*
 * Checks whether a manipulator may change a set of entities, working from the property names that
 * the manipulator's entity type declares. TryEnsureCanManipulate runs the change-properties
 * constraint and passes the result to EntityFileActions.TryEnsureModifiable. QueryCanManipulate
 * only runs the property-grid-writable constraint and reports whether it is allowed. Both methods
 * are virtual, so a subclass can add more resources to check.
 */
namespace RENNOTIX.Tools.Editor.Views.Engine.Manipulator
{
    using System.Collections.Generic;

    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Constraints;
    using RENNOTIX.Tools.G2Utility;

    /// <summary>
    /// A default class of manipulator helper that tells
    /// the engine view how to perform manipulations to the resource.
    /// </summary>
    internal class ManipulatorHelper
    {
        // ///////////////////////////////////////////////////////////////////////////
        // public
        // ///////////////////////////////////////////////////////////////////////////
        // methods

        public virtual void TryEnsureCanManipulate(
            ResourceID manipulatorEntityType, IEnumerable<Entity> entities)
        {
            // When the type is missing or declares no MANIPULATOR_PROPERTY_NAME attribute, this
            // yields just "m_mTransform".
            IEnumerable<string> propertyNames = 
                ManipulatorUtil.GetPropertyNamesFromManipulatorEntityType(
                    manipulatorEntityType);

            ConstraintResult result =
                EntityConstraints.CheckChangePropertiesConstraint(entities,
                propertyNames);

            EntityFileActions.TryEnsureModifiable(result);
        }

        public virtual bool QueryCanManipulate(ResourceID manipulatorEntityType,
            IEnumerable<Entity> entities)
        {
            IEnumerable<string> propertyNames =
                ManipulatorUtil.GetPropertyNamesFromManipulatorEntityType(
                    manipulatorEntityType);

            // This uses a different constraint from TryEnsureCanManipulate: it answers the
            // question without asking to make anything modifiable.
            ConstraintResult result = EntityConstraints.CheckPropertyGridWritableConstraint(
                entities, propertyNames);

            return result.IsAllowed;
        }
    }
}
