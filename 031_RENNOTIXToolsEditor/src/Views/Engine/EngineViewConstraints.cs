/*
 * Checks whether an entity may be created under a parent through the engine: a missing engine
 * connection adds a hard disallow, and otherwise the general entity-creation rules decide.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.ToolsBase.Model.Engine;

namespace RENNOTIX.Tools.Editor.Views.Engine
{
    class EngineViewConstraints
    {
        public static ConstraintResult CheckCreateEntityInEngineConstraint(Entity parent, EngineConnectionController engineConnection, ConstraintResult previousResult = null)
        {
            // check whether the entity can be created in the engine
            ConstraintResult result = ConstraintResult.Initialize(previousResult);
            // Entity rules run only when connected; without a connection, the hard disallow is the
            // only reason added here.
            if (!engineConnection.IsConnected)
                result.Disallow(ConstraintCategory.HARD, "No active engine connected to the editor");

            else EntityConstraints.CheckCreateEntityConstraint(parent, result);

            return result;
        }
    }
}
