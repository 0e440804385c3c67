/*
 * Holds ResourceID values for physics classes and interfaces: collision aspects, static and
 * dynamic physics aspects, physics accessors, collision shape listeners and providers, and bone
 * collision. Nearly all point into the runtime physics module with the pc_typeinfo suffix. The
 * static scene collision aspect and the ragdoll shape attributes use entitytype instead.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimePhysics
    {
        // physics
        // ZStaticSceneCollisionAspect
        public static readonly ResourceID StaticSceneCollisionAspectEntityType = new ResourceID("[modules:/runtime.physics.moduleinfo?ZStaticSceneCollisionAspect.class].entitytype");
        /// <summary>
        /// The bone collidable and articulated accessor interfaces follow the same pc_typeinfo form
        /// as most of the rest.
        /// </summary>
        public static readonly ResourceID IBoneCollidableID = new ResourceID("[modules:/runtime.physics.moduleinfo?IBoneCollidable.class].pc_typeinfo");
        public static readonly ResourceID IArticulatedPhysicsAccessorID = new ResourceID("[modules:/runtime.physics.moduleinfo?IArticulatedPhysicsAccessor.class].pc_typeinfo");
        // ZStaticPhysicsAspect
        public static readonly ResourceID StaticPhysicsAspectID = new ResourceID("[modules:/runtime.physics.moduleinfo?ZStaticPhysicsAspect.class].pc_typeinfo");

        // ZCollisionResourceShapeAspect
        public static readonly ResourceID CollisionResourceShapeAspectID = new ResourceID("[modules:/runtime.physics.moduleinfo?ZCollisionResourceShapeAspect.class].pc_typeinfo");
        // IDynamicPhysics
        public static readonly ResourceID IDynamicPhysicsID = new ResourceID("[modules:/runtime.physics.moduleinfo?IDynamicPhysics.class].pc_typeinfo");
        // IPhysicsAccessor
        public static readonly ResourceID IPhysicsAccessorID = new ResourceID("[modules:/runtime.physics.moduleinfo?IPhysicsAccessor.class].pc_typeinfo");
        // ZDynamicPhysicsAspect
        public static readonly ResourceID DynamicPhysicsAspectID = new ResourceID("[modules:/runtime.physics.moduleinfo?ZDynamicPhysicsAspect.class].pc_typeinfo");
        // ZPhysicsBaseEntity
        public static readonly ResourceID PhysicsBaseEntityID = new ResourceID("[modules:/runtime.physics.moduleinfo?ZPhysicsBaseEntity.class].pc_typeinfo");
        /// <summary>
        /// The collision shape listener and provider interfaces appear only in pc_typeinfo form.
        /// </summary>
        public static readonly ResourceID ICollisionShapeListenerID = new ResourceID("[modules:/runtime.physics.moduleinfo?ICollisionShapeListener.class].pc_typeinfo");
        public static readonly ResourceID ICollisionShapeProviderID = new ResourceID("[modules:/runtime.physics.moduleinfo?ICollisionShapeProvider.class].pc_typeinfo");
        /// <summary>
        /// Although grouped here, this one points into the runtime physics physx module, the same
        /// module that RuntimePhysicsPhysX draws from.
        /// </summary>
        public static readonly ResourceID KinematicLinkedPhysicsEntityID = new ResourceID("[modules:/runtime.physics.physx.moduleinfo?ZKinematicLinkedPhysicsEntity.class].pc_typeinfo");
        /// <summary>
        /// Named as an aspect ID, yet the string names ZRagdollShapeAttributes with the entitytype
        /// suffix.
        /// </summary>
        public static readonly ResourceID RagdollShapeResourceAspectID = new ResourceID("[modules:/runtime.physics.moduleinfo?ZRagdollShapeAttributes.class].entitytype");

    }
}
