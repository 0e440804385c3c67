/*
 * Holds ResourceID values for render module classes. These cover geometry and primitive container
 * interfaces, room, room include and room exclude entities, and geometry, camera, animated and kit
 * animated entities. They also cover two aspects, and Umbra and anchor entities. The pc_typeinfo
 * form is used for most, while the camera, Umbra, Umbra volume and anchor entries use entitytype
 * though their names end in ID.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    /// <summary>
    /// The kit system field names ZKitAnimatedEntity, so search by the class in the string, not by
    /// the field name.
    /// </summary>
    public static class RuntimeRender {
        // render
        // IGeomEntity
        public static readonly ResourceID IGeomEntityID                  = new ResourceID("[modules:/runtime.render.moduleinfo?IGeomEntity.class].pc_typeinfo");
        // IPrimitiveContainerEntity
        public static readonly ResourceID IPrimitiveContainerEntityID    = new ResourceID("[modules:/runtime.render.moduleinfo?IPrimitiveContainerEntity.class].pc_typeinfo");

        // ZRoomEntity
        public static readonly ResourceID RoomEntityID                   = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomEntity.class].pc_typeinfo");
        // ZRoomExcludeEntity
        public static readonly ResourceID RoomExcludeEntityID            = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomExcludeEntity.class].pc_typeinfo");
        // ZRoomIncludeEntity
        public static readonly ResourceID RoomIncludeEntityID            = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomIncludeEntity.class].pc_typeinfo");
        // ZGeomEntity
        public static readonly ResourceID GeomEntityID                   = new ResourceID("[modules:/runtime.render.moduleinfo?ZGeomEntity.class].pc_typeinfo");
        // ZCameraEntity
        public static readonly ResourceID CameraEntityID                 = new ResourceID("[modules:/runtime.render.moduleinfo?ZCameraEntity.class].entitytype");
        // ZAnimatedEntity
        public static readonly ResourceID AnimatedEntityID               = new ResourceID("[modules:/runtime.render.moduleinfo?ZAnimatedEntity.class].pc_typeinfo");
        // ZKitAnimatedEntity
        public static readonly ResourceID KitSystemEntityID              = new ResourceID("[modules:/runtime.render.moduleinfo?ZKitAnimatedEntity.class].pc_typeinfo");


        /// <summary>
        /// The static geometry aspect and the forced dynamic render aspect, both as type
        /// information.
        /// </summary>
        public static readonly ResourceID StaticGeomAspectID             = new ResourceID("[modules:/runtime.render.moduleinfo?ZStaticGeomAspect.class].pc_typeinfo");
        /// <summary>
        /// The field is called IForceDynamicAspectID while the class in the string is
        /// IForceDynamicRenderAspect.
        /// </summary>
        public static readonly ResourceID IForceDynamicAspectID          = new ResourceID("[modules:/runtime.render.moduleinfo?IForceDynamicRenderAspect.class].pc_typeinfo");


        /// <summary>
        /// From here the entries use entitytype: the Umbra entity, the Umbra volume and ZAnchor.
        /// </summary>
        public static readonly ResourceID UmbraID                        = new ResourceID("[modules:/runtime.render.moduleinfo?ZUmbraEntity.class].entitytype");
        public static readonly ResourceID UmbraVolumeID                  = new ResourceID("[modules:/runtime.render.moduleinfo?ZUmbraVolumeEntity.class].entitytype");
        public static readonly ResourceID AnchorID                       = new ResourceID("[modules:/runtime.render.moduleinfo?ZAnchor.class].entitytype");

    
    }
}
