/*
 * Decides whether a pin on an entity graph may be edited or removed, recording the decision in a
 * ConstraintResult that can continue an earlier check. The 'this' pin is always refused outright.
 * An exposed pin defers to the general entity-change constraints. Any other pin is refused because
 * the entity does not expose it.
 */
namespace RENNOTIX.Tools.Editor.EntityGraph.Constraints
{
    using RENNOTIX.Tools.Editor.Model.Constraints;

    public static class EntityGraphConstraints
    {
        public static ConstraintResult CheckEditPinConstraint(RENNOTIX.Tools.Editor.Model.Entity entity, RENNOTIX.Tools.GraphControl.IPin pin, ConstraintResult previousResult = null)
        {
            // Passing previousResult lets several checks build on one result.
            ConstraintResult result = ConstraintResult.Initialize(previousResult);
            if (GraphBinder.IsThisPin(pin))
            {
                result.Disallow(ConstraintCategory.HARD, "The 'this' pin cannot be changed/removed", new object[0]);
                // The early return keeps the 'this' pin from reaching the exposure check.
                return result;
            }
            if (GraphBinder.IsExposed(entity, pin))
            {
                RENNOTIX.Tools.Editor.Model.EntityConstraints.CheckChangeEntitiesConstraint(new RENNOTIX.Tools.Editor.Model.Entity[] { entity }, result);
            }
            else
            {
                result.Disallow(ConstraintCategory.HARD, "Entity '{0}' does not have the pin exposed", new object[] { entity.Name });
            }
            return result;
        }
    }
}
