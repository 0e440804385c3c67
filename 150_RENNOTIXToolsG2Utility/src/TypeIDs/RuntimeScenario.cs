/*
 * Holds ResourceID values for scenario classes; the scenario entity and scenario container each
 * appear with both entitytype and pc_typeinfo suffixes.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeScenario
    {
        // scenario
        // ZScenarioEntity
        public static readonly ResourceID ScenarioInstanceEntityType = new ResourceID("[modules:/game.scenario.moduleinfo?ZScenarioEntity.class].entitytype");
        /// <summary>
        /// Pair of the entitytype entry just above, for the same ZScenarioEntity class.
        /// </summary>
        public static readonly ResourceID ScenarioInstanceID = new ResourceID("[modules:/game.scenario.moduleinfo?ZScenarioEntity.class].pc_typeinfo");
        // ZScenarioContainer
        public static readonly ResourceID ScenarioContainerInstanceEntityType = new ResourceID("[modules:/game.scenario.moduleinfo?ZScenarioContainer.class].entitytype");
        public static readonly ResourceID ScenarioContainerInstanceID = new ResourceID("[modules:/game.scenario.moduleinfo?ZScenarioContainer.class].pc_typeinfo");
        // ZAutoLoadScenarioAspect
        public static readonly ResourceID ScenarioAspectEntityType = new ResourceID("[modules:/game.scenario.moduleinfo?ZAutoLoadScenarioAspect.class].entitytype");
        /// <summary>
        /// Unlike the others, this aspect comes from the game live module rather than the game
        /// scenario module.
        /// </summary>
        public static readonly ResourceID BreachMapScenarioAspectEntityType = new ResourceID("[modules:/game.live.moduleinfo?ZBreachMapScenarioEntityAspect.class].entitytype");
    }
}
