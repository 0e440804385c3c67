/*
 * Extends the default manipulator checks so that scatter data files referenced by the selected
 * entities are included. Both overrides first build the usual property constraint result. They
 * then add the .scatterdata resources from each entity's m_idScatterData property, along with the
 * matching .scattermap resources. Those are either queued for checkout or tested for writability.
 */
namespace RENNOTIX.Tools.Editor.Views.Engine.Manipulator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Constraints;
    using RENNOTIX.Tools.Exchange;

    /// <summary>
    /// A class that provides the necessary information to properly
    /// manipulator scatter resources.
    /// </summary>
    internal class ScatterManipulatorHelper : ManipulatorHelper
    {
        // ///////////////////////////////////////////////////////////////////////////
        // public
        // ///////////////////////////////////////////////////////////////////////////
        // methods

        public override void TryEnsureCanManipulate(
            ResourceID manipulatorEntityType, IEnumerable<Entity> _entities)
        {
            IEnumerable<string> propertyNames =
                ManipulatorUtil.GetPropertyNamesFromManipulatorEntityType(
                    manipulatorEntityType);

            // The list is materialized because the entities are enumerated twice, once by the
            // constraint check and once by GetScatterResources.
            List<Entity> entities = _entities.ToList();

            ConstraintResult result =
                EntityConstraints.CheckChangePropertiesConstraint(entities, propertyNames);

            // The scatter resources join the property constraint's result, so a single
            // TryEnsureModifiable call covers both.
            result.AddResourcesToCheckOut(GetScatterResources(entities));

            EntityFileActions.TryEnsureModifiable(result);
        }

        public override bool QueryCanManipulate(ResourceID manipulatorEntityType,
            IEnumerable<Entity> _entities)
        {
            IEnumerable<string> propertyNames =
                ManipulatorUtil.GetPropertyNamesFromManipulatorEntityType(
                    manipulatorEntityType);

            List<Entity> entities = _entities.ToList();

            ConstraintResult result = EntityConstraints.CheckPropertyGridWritableConstraint(
                entities, propertyNames);
            // The earlier result is passed in and replaced, so the answer is allowed only if both
            // the properties and the scatter files pass.
            result = ResourceConstraints.CheckResourcesWritableConstraint(
                GetScatterResources(entities), result);

            return result.IsAllowed;
        }

        // ///////////////////////////////////////////////////////////////////////////
        // private
        // ///////////////////////////////////////////////////////////////////////////

        private static readonly string SCATTER_RESOURCE_PROPERTY_NAME = "m_idScatterData";

        private static IEnumerable<ResourceID> GetScatterResources(IEnumerable<Entity> entities)
        {
            // Non-ResourceID values, including nulls, are dropped by OfType. Empty IDs and
            // duplicates are removed by Except, which yields distinct elements. Each remaining ID
            // is reduced to its innermost source ID.
            List<ResourceID> entityTypes =
                entities.Select(
                    (entity) => entity.GetPropertyValue(SCATTER_RESOURCE_PROPERTY_NAME)
                ).OfType<ResourceID>().Except(ResourceID.Empty).Select(
                    (resourceId) => resourceId.InnermostSourceResourceID
                ).ToList();

            // Debug-only check that every referenced scatter resource has the .scatterdata
            // extension, compared without regard to case.
            G2Debug.Assert(entityTypes.All(
                (resourceId) => resourceId.Extension.Equals(
                    "scatterdata",
                    StringComparison.OrdinalIgnoreCase)));

            // Each data ID is paired with the same ID ending in .scattermap, so "x.scatterdata"
            // also yields "x.scattermap".
            var entityTypeMaps =
                entityTypes.Select(
                    (resourceId) => resourceId.ReplaceExtension("scattermap"));

            // All data IDs come first and are followed by their map IDs. The map projection is
            // evaluated lazily over the already built list.
            return entityTypes.Concat(entityTypeMaps);
        }
    }
}
