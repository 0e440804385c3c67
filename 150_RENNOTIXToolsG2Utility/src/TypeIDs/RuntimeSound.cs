/*
 * Holds pc_typeinfo identifiers for the sound module: interfaces for playable, modifiable and
 * ambience element and group objects, plus the sound entity class.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeSound
    {
        public static readonly ResourceID ISoundPlayableID = new ResourceID("[modules:/runtime.sound.moduleinfo?ISoundPlayable.class].pc_typeinfo");
        public static readonly ResourceID ISoundModifiableID = new ResourceID("[modules:/runtime.sound.moduleinfo?ISoundModifiable.class].pc_typeinfo");
        public static readonly ResourceID ISoundAmbienceElementID = new ResourceID("[modules:/runtime.sound.moduleinfo?ISoundAmbienceElement.class].pc_typeinfo");
        public static readonly ResourceID ISoundAmbienceGroupID = new ResourceID("[modules:/runtime.sound.moduleinfo?ISoundAmbienceGroup.class].pc_typeinfo");
        /// <summary>
        /// The only concrete class in the list; every other string here names an interface.
        /// </summary>
        public static readonly ResourceID SoundEntityID = new ResourceID("[modules:/runtime.sound.moduleinfo?ZSoundEntity.class].pc_typeinfo");
    }
}
