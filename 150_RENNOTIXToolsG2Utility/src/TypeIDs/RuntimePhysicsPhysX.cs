/*
 * Holds pc_typeinfo identifiers for the two Apex classes, destructible and clothing, from the
 * physx module.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimePhysicsPhysX
    {
        public static readonly ResourceID ApexDestructibleID = new ResourceID("[modules:/runtime.physics.physx.moduleinfo?ZApexDestructibleEntity.class].pc_typeinfo");
        public static readonly ResourceID ApexClothID = new ResourceID("[modules:/runtime.physics.physx.moduleinfo?ZApexClothingEntity.class].pc_typeinfo");
    }
}
