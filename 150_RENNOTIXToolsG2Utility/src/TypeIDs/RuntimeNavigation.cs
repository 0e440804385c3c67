/*
 * Holds ResourceID values for navigation module classes: annotation boxes, navmesh markers, the
 * system config, navigation, inclusion and convex volumes, and usage flags. Most use the
 * entitytype suffix, and three use pc_typeinfo.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeNavigation
    {
        public static readonly ResourceID AnnotationBoxEntityType = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZAnnotationBoxEntity.class].entitytype");
        /// <summary>
        /// The field speaks of a seed point, but the string names the navmesh marker entity class.
        /// </summary>
        public static readonly ResourceID SeedPointEntityType = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZNavmeshMarkerEntity.class].entitytype");
        public static readonly ResourceID ConfigEntityType = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZNavigationSystemConfigEntity.class].entitytype");
        /// <summary>
        /// Same config class as ConfigEntityType, in the pc_typeinfo form; the build inclusion
        /// class below is likewise given in both forms.
        /// </summary>
        public static readonly ResourceID ConfigEntityTypeID = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZNavigationSystemConfigEntity.class].pc_typeinfo");
        public static readonly ResourceID NavigationVolumeEntityType = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZNavigationVolumeEntity.class].entitytype");
        public static readonly ResourceID InclusionVolumeTypeID = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZBuildInclusionEntity.class].pc_typeinfo");
        public static readonly ResourceID InclusionVolumeEntityType = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZBuildInclusionEntity.class].entitytype");
        /// <summary>
        /// Only the convex volume's type information is listed, with no matching entitytype entry.
        /// </summary>
        public static readonly ResourceID NavigationVolumeConvexEntityID = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZNavigationVolumeConvexEntity.class].pc_typeinfo");
        public static readonly ResourceID VolumeUsageFlagEntityType = new ResourceID("[modules:/runtime.navigation.moduleinfo?ZVolumeUsageFlagEntity.class].entitytype");
    }
}
