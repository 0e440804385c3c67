using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors.Constraints
{
  /// <summary>
  /// Helper class to check constraints for some actions in the entity property grid.
  /// </summary>
  public class PropertyEditorConstraints
  {
    /// <summary>
    /// Checks, if unexposing of the given property on the parent entity is allowed.
    /// Disallows unexposing of properties that are not exposed.
    /// </summary>
    /// <param name="entity">The entity whose parent-relationship should be changed.</param>
    /// <param name="propertyName">The name of the property that should be unexposed.</param>
    /// <param name="previousResult">An optional previously initialized result.</param>
    /// <returns>The <see cref="ConstraintResult"/> for this operation.</returns>
    public static ConstraintResult CheckUnexposePropertyConstraint(Entity entity, string propertyName,
                                                                    ConstraintResult previousResult = null)
    {
      ConstraintResult result = ConstraintResult.Initialize(previousResult);

      // Unexpose only allowed for entities that may change
      result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { entity.Parent }, result);
      if (!result.IsAllowed) return result;

      // Assumes entity.Parent is set; a root entity would fail here and in the check above.
      bool propertyIsExposed = entity.Parent.HasExposedPropertyAlias(entity, propertyName);
      if (!propertyIsExposed)
      {
        result.Disallow(ConstraintCategory.HARD, "Property '{0}' on entity '{1}' is not exposed on the parent entity", propertyName, entity.Name);
        return result;
      }
      return result;
    }

    /// <summary>
    /// Checks, if unexposing the given entity property on the parent entity is allowed.
    /// Disallows unexposing of not-exposed properties, if the property doesn't belong to
    /// the given parent entity or if the given property is just an exposed alias for a 
    /// property on a child entity.
    /// </summary>
    /// <param name="parent">The entity whose child-relationship should be changed.</param>
    /// <param name="propertyName">The name of the property that should be unexposed.</param>
    /// <param name="previousResult">An optional previously initialized result.</param>
    /// <returns>The <see cref="ConstraintResult"/> for this operation.</returns>
    public static ConstraintResult CheckUnexposedChildPropertyConstraint(Entity parent, string propertyName,
      PropertyReference propertyReference, ConstraintResult previousResult = null)
    {
      ConstraintResult result = ConstraintResult.Initialize(previousResult);
      // Unexpose only allowed for entities that may change
      result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { parent }, result);
      if (!result.IsAllowed) return result;

      var exposedProperty = parent.FindExposedProperty(propertyName);
      if (exposedProperty == null)
      {
        result.Disallow(ConstraintCategory.HARD, "Property '{0}' is not exposed on entity '{1}'", propertyName, parent.Name);
        return result;
      }
      else
      {
        var aliases = parent.GetPropertyAliases(exposedProperty.Name);
        // The unexpose is allowed only if some alias of the exposed property points elsewhere than
        // propertyReference; an alias list holding only that reference, or empty, is disallowed.
        var hasParentPropertyAlias = aliases.Any(a => (a.EntityID != propertyReference.EntityID || a.PropertyName != propertyReference.PropertyName));
        if (!hasParentPropertyAlias)
        {
          result.Disallow(ConstraintCategory.HARD, "Can't find property alias for exposed property '{0}'", exposedProperty.Name);
          return result;
        }
      }
      return result;
    }
  }
}
