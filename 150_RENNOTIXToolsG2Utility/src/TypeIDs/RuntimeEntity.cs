/*
 * Lists ResourceID values for core classes of the runtime entity module, such as the entity
 * interface, entity reference, entity state, spatial, scopable, folder and scripting entities. The
 * first block mostly uses the pc_typeinfo suffix and the later block the entitytype suffix. A
 * field's name does not always tell which of the two it holds. All values are fixed at type
 * initialization.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeEntity 
    {
        /// <summary>
        /// Refers to the IEntity interface's type information, not an entity type.
        /// </summary>
        public static readonly ResourceID IEntityID = new ResourceID("[modules:/runtime.entity.moduleinfo?IEntity.class].pc_typeinfo");
        public static readonly ResourceID EntityRefID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntityRef.class].pc_typeinfo");
        // ZEntityImpl class
        public static readonly ResourceID EntityImplID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntityImpl.class].pc_typeinfo");
        public static readonly ResourceID IEntityStateID = new ResourceID("[modules:/runtime.entity.moduleinfo?IEntityState.class].pc_typeinfo");
        public static readonly ResourceID EntityStateID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntityState.class].pc_typeinfo");

        public static readonly ResourceID SpatialEntityID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZSpatialEntity.class].pc_typeinfo");
        /// <summary>
        /// Same class as SpatialEntityID but with the entitytype suffix; SpatialEntityType further
        /// down is built from this same string.
        /// </summary>
        public static readonly ResourceID SpatialEntityTypeID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZSpatialEntity.class].entitytype");


        public static readonly ResourceID ScopableEntityID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZScopableEntity.class].pc_typeinfo");



        // ZFolderEntity
        public static readonly ResourceID FolderEntityType = new ResourceID("[modules:/runtime.entity.moduleinfo?ZFolderEntity.class].entitytype");
        // ZSpatialEntity
        public static readonly ResourceID SpatialEntityType = new ResourceID("[modules:/runtime.entity.moduleinfo?ZSpatialEntity.class].entitytype");
        /// <summary>
        /// Despite the ID ending in their names, the fields from here down through
        /// DataEntityEntityType all use the entitytype suffix.
        /// </summary>
        public static readonly ResourceID ScriptingOperationEntityID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZScriptingOperationEntity.class].entitytype");
        public static readonly ResourceID ScriptingOperationRefenrenceEntityID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZScriptingOperationReferenceEntity.class].entitytype");
        public static readonly ResourceID ScriptedReferenceEntityID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZScriptedReferenceEntity.class].entitytype");
        /// <summary>
        /// Names the plain ZEntity class in its entitytype form.
        /// </summary>
        public static readonly ResourceID FakeEntityEntityTypeID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZEntity.class].entitytype");
        public static readonly ResourceID ScriptedReferenceAssignAspectID = new ResourceID("[modules:/runtime.entity.moduleinfo?ZScriptedReferenceAssignAspect.class].entitytype");
        public static readonly ResourceID DataEntityEntityType = new ResourceID("[modules:/runtime.entity.moduleinfo?ZDataEntity.class].entitytype");
    }
}
