using System.Collections.Generic;

namespace RENNOTIX.Base.Model.EntityValidation
{
    /// <summary>
    /// Provides a centralized location for all the rules that need to be invoked in editorial time validation.
    /// </summary>
    public static class RuleDatabase
    {
        /// <summary>
        /// Each array holds its own rule instances. The same rule type can appear in several lists.
        /// </summary>
        private static readonly IValidationRule[] loadTimeRules = new IValidationRule[] { new DuplicateEntityIDRule() };
        /// <summary>
        /// The duplicate-ID check runs before the pin check. Both operate on the whole scene.
        /// </summary>
        private static readonly IValidationRule[] sceneLoadTimeRules = new IValidationRule[] { new DuplicateEntityIDRule(), new InvalidPinConnectionsRule() };
        /// <summary>
        /// These rules run per entity and are checked during editing, not on load.
        /// </summary>
        private static readonly IValidationRule[] editTimeRules = new IValidationRule[] { new EntityTypePackedRule(), new UniqueArrayPropertyRule() };

        /// <summary>
        /// Enumerable that provides access to all loaded <see cref="ISceneValidationRule"/>s.
        /// </summary>
        public static IEnumerable<IValidationRule> SceneLoadTimeRules
        {
            get
            {
                return sceneLoadTimeRules;
            }
        }

        /// <summary>
        /// Enumerable that provides access to <see cref="IValidationRule"/>s that need to run on every scene load.
        /// </summary>
        public static IEnumerable<IValidationRule> LoadTimeRules
        {
            get
            {
                return loadTimeRules;
            }
        }

        /// <summary>
        /// Enumerable that provides access to all loaded <see cref="IValidationRule"/>s that need to run on level validation.
        /// </summary>
        public static IEnumerable<IValidationRule> EditTimeRules
        {
            get
            {
                return editTimeRules;
            }
        }
    }
}
