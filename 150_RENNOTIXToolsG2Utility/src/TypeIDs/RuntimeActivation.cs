/*
 * Holds ResourceID values for the three activation classes in the runtime activation module, each
 * given twice: once with the entitytype suffix and once with pc_typeinfo.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeActivation
    {
        // activation
        // ZActivationRootEntity
        public static readonly ResourceID ActivationRootEntityType = new ResourceID("[modules:/runtime.activation.moduleinfo?ZActivationRoot.class].entitytype");
        // ZChildActivationRootEntity
        public static readonly ResourceID ChildActivationRootEntityType = new ResourceID("[modules:/runtime.activation.moduleinfo?ZChildActivationRoot.class].entitytype");
        // ZRuleProviderEntity
        public static readonly ResourceID RuleProviderEntityType = new ResourceID("[modules:/runtime.activation.moduleinfo?ZRuleProvider.class].entitytype");
        /// <summary>
        /// The same three classes appear again from here with the pc_typeinfo suffix, so a caller
        /// picks the field by which form of identifier it needs.
        /// </summary>
        public static readonly ResourceID ActivationRootID = new ResourceID("[modules:/runtime.activation.moduleinfo?ZActivationRoot.class].pc_typeinfo");
        public static readonly ResourceID ChildActivationRootID = new ResourceID("[modules:/runtime.activation.moduleinfo?ZChildActivationRoot.class].pc_typeinfo");
        public static readonly ResourceID RuleProviderID = new ResourceID("[modules:/runtime.activation.moduleinfo?ZRuleProvider.class].pc_typeinfo");
    }
}
