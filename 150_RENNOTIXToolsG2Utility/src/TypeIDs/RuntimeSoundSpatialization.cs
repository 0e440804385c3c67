/*
 * Holds ResourceID values for sound volume classes; the convex volume is listed in both entitytype
 * and pc_typeinfo form, the plain volume only as entitytype.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeSoundSpatialization
    {
        public static readonly ResourceID SoundVolumeEntityType = new ResourceID("[modules:/runtime.soundspatialization.moduleinfo?ZSoundVolumeEntity.class].entitytype");
        public static readonly ResourceID SoundVolumeConvexEntityType = new ResourceID("[modules:/runtime.soundspatialization.moduleinfo?ZSoundVolumeConvexEntity.class].entitytype");
        
        public static readonly ResourceID SoundVolumeConvexEntityID = new ResourceID("[modules:/runtime.soundspatialization.moduleinfo?ZSoundVolumeConvexEntity.class].pc_typeinfo");
    }
}
