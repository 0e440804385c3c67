/*
 * Three static checks decide whether an entity's interface type may be exposed on its parent,
 * withdrawn from the parent, or withdrawn from the entity itself. Each starts from
 * ConstraintResult.Initialize on an optional earlier result, so calls can be chained, and returns
 * at the first Disallow. Shared change checks from EntityConstraints run alongside the
 * type-specific test, though not in the same order in every method.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Apps.Editor.View.SupportedTypes.Constraints
{
	/// <summary>
	/// Defines constraints for commands available in the SupportedTypesView.
	/// </summary>
	internal class SupportedTypesViewConstraints
	{
		public static ConstraintResult CheckExposeInterfaceOnParentConstraint(Entity entity, string typeName, ConstraintResult previousResult = null)
		{
			ConstraintResult result = ConstraintResult.Initialize(previousResult);

			// A null type name is reported as unresolvable before the entity or its parent is read
			// at all.
			if (typeName == null)
			{
				result.Disallow(ConstraintCategory.Editing, "Cannot resolve type");
				return result;
			}

			result = EntityConstraints.CheckExposeOnParentConstraint(entity, result);
			if (!result.IsAllowed) return result;

			// Exposing is refused whenever the parent already supports the type, whatever provides
			// it.
			if (entity.Parent.SupportsType(typeName))
			{
				result.Disallow(ConstraintCategory.Editing, "Parent entity '{0}' already exposes type '{1}'", entity.Parent.Name, typeName);
				return result;
			}

			return result;
		}

		public static ConstraintResult CheckUnexposeInterfaceOnParentConstraint(Entity entity, string typeName, ConstraintResult previousResult = null)
		{
			ConstraintResult result = ConstraintResult.Initialize(previousResult);

			// Unlike the other two checks, the parent's change check runs before the null-type
			// test, so a refused change is reported first.
			result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { entity.Parent }, result);
			if (!result.IsAllowed) return result;

			if (typeName == null)
			{
				result.Disallow(ConstraintCategory.Editing, "Cannot resolve type");
				return result;
			}

			// The parent's exposed-interface record must point at this very entity; a type the
			// parent exposes through a different entity is refused.
			if (entity.Parent.GetExposedInterfaceEntity(typeName) != entity.Ref)
			{
				result.Disallow(ConstraintCategory.Editing, "Parent entity '{0}' does not expose type '{1}'", entity.Parent.Name, typeName);
				return result;
			}

			return result;
		}

		public static ConstraintResult CheckUnexposeInterfaceFromChildConstraint(Entity entity, string typeName, ConstraintResult previousResult = null)
		{
			ConstraintResult result = ConstraintResult.Initialize(previousResult);

			if (typeName == null)
			{
				result.Disallow(ConstraintCategory.Editing, "Cannot resolve type");
				return result;
			}

			// The change check targets the entity itself, because the exposure being removed is
			// held in its own EntityData.ExposedInterfaces.
			result = EntityConstraints.CheckChangeEntitiesConstraint(new[] { entity }, result);
			if (!result.IsAllowed) return result;

			if (!entity.EntityData.ExposedInterfaces.ContainsKey(typeName))
			{
				result.Disallow(ConstraintCategory.Editing, "Entity '{0}' does not expose type '{1}'", entity.Name, typeName);
				return result;
			}

			return result;
		}
	}
}
