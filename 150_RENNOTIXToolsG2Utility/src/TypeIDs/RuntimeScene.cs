/*
 * Holds ResourceID values for scene instance, scene activation state and player markup classes
 * from the runtime scene module.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeScene
    {
        // ZSceneInstanceEntity
        public static readonly ResourceID SceneInstanceEntityType = new ResourceID("[modules:/runtime.scene.moduleinfo?ZSceneInstance.class].entitytype");
        // ZSceneActivationStateEntity
        public static readonly ResourceID SceneActivationStateType = new ResourceID("[modules:/runtime.scene.moduleinfo?ZSceneActivationState.class].entitytype");
        // Zplayermarkup
        public static readonly ResourceID PlayerMarkupEntityType = new ResourceID("[modules:/runtime.scene.moduleinfo?Zplayermarkup.class].entitytype");
        /// <summary>
        /// The scene instance and activation state classes reappear here in pc_typeinfo form;
        /// player markup has only its entitytype entry.
        /// </summary>
        public static readonly ResourceID SceneInstanceID = new ResourceID("[modules:/runtime.scene.moduleinfo?ZSceneInstance.class].pc_typeinfo");
        public static readonly ResourceID SceneActivationStateID = new ResourceID("[modules:/runtime.scene.moduleinfo?ZSceneActivationState.class].pc_typeinfo");
    }
}
