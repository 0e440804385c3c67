/*
 * Holds the type-resource strings that identify sequence-related entity types and uses them to
 * classify entities. Each check reads an entity's TypeResource, turns it into text with AsString
 * and compares by exact ordinal string equality, so a resource string differing in casing or
 * spacing will not match. IsSequenceEntity tests against the root node type alone, and
 * IsRelevantToSequenceEditor tests against a fixed list. SelfOrSequenceAncestor walks
 * AncestorsAndSelf using IsSequenceEntity as its filter.
 */
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using System.Linq;
namespace RENNOTIX.Editor.View.SequenceEditor
{
    internal static class ResourceConstants
    {
        /// <summary>
        /// A plain dotted type name, not a bracketed resource string, so it never equals what
        /// IsSequenceEntity or the relevant list compares against.
        /// </summary>
        public const string SequenceTypeName = "Runtime.Sequence2.Sequence";

        /// <summary>
        /// The entries are compile-time constants, so the array is filled correctly even though the
        /// constants are declared below it. RenderDestinationScreen and Float32Type are not listed,
        /// so entities of those types are reported as not relevant.
        /// </summary>
        private static readonly string[] entityTypesRelevantToSequenceEditor = new string[]
        {
            ResourceConstants.SequenceRootNode,
            ResourceConstants.TrackGroup,
            ResourceConstants.EntityPropertyTrack,
            ResourceConstants.EntityGroup,
            ResourceConstants.RenderDestinationTrack,
            ResourceConstants.EventTrack,
            ResourceConstants.EVENT_TRACK_ITEM,
            ResourceConstants.TrajectoryTrack,
            ResourceConstants.SingleActiveCameraSource,
            ResourceConstants.ANGLE_TRAJECTORY_SOURCE,
            ResourceConstants.AudioTrack,
            ResourceConstants.AudioItem,
            ResourceConstants.SoundAmbienceTrack,
            ResourceConstants.SOUND_AMBIENCE_ITEM,
            ResourceConstants.SoundAmbienceControllerTrack,
            ResourceConstants.SOUND_AMBIENCE_CONTROLLER_ITEM,
            ResourceConstants.MorphemeBoneSource,
            ResourceConstants.MorphemeBoneTrack,
            ResourceConstants.MorphemeTrajectorySource,
            ResourceConstants.MorphemeTrajectoryTrack,
            ResourceConstants.MorphemeFOVSource
        };

        /// <summary>
        /// The only type IsSequenceEntity accepts; it is also in the relevant list, so every
        /// sequence entity is also relevant.
        /// </summary>
        public const string SequenceRootNode = "[modules:/runtime.sequence2.moduleinfo?ZSequenceEntity.class].entitytype";

        public const string TrackGroup = "[modules:/runtime.sequence2.moduleinfo?ZNamedGroup.class].entitytype";

        public const string EntityPropertyTrack = "[modules:/runtime.sequence2.moduleinfo?ZEntityPropertyTrack.class].entitytype";

        public const string EntityGroup = "[modules:/runtime.sequence2.moduleinfo?ZEntityGroup.class].entitytype";

        public const string RenderDestinationTrack = "[modules:/runtime.sequence2.moduleinfo?ZRenderDestinationTrack.class].entitytype";

        public const string EventTrack = "[modules:/runtime.sequence2.moduleinfo?ZEventTrack.class].entitytype";

        public const string EVENT_TRACK_ITEM = "[modules:/runtime.sequence2.moduleinfo?ZEventTrackItem.class].entitytype";

        public const string TrajectoryTrack = "[modules:/runtime.sequence2.moduleinfo?ZTrajectoryTrack.class].entitytype";

        public const string SingleActiveCameraSource = "[modules:/runtime.sequence2.moduleinfo?ZSingleActiveCameraSource.class].entitytype";

        public const string ANGLE_TRAJECTORY_SOURCE = "[modules:/runtime.sequence2.moduleinfo?ZEulerAngleTrajectorySource.class].entitytype";

        public const string AudioTrack = "[modules:/runtime.sequence2.moduleinfo?ZAudioSequenceTrack.class].entitytype";

        public const string AudioItem = "[modules:/runtime.sequence2.moduleinfo?ZAudioSequenceItem.class].entitytype";

        public const string SoundAmbienceTrack = "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceSequenceTrack.class].entitytype";

        public const string SOUND_AMBIENCE_ITEM = "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceSequenceItem.class].entitytype";

        public const string SOUND_AMBIENCE_CONTROLLER_ITEM = "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceControllerItem.class].entitytype";

        public const string SoundAmbienceControllerTrack = "[modules:/runtime.sequence2.moduleinfo?ZSoundAmbienceControllerTrack.class].entitytype";

        /// <summary>
        /// The Morpheme entries come from the runtime.morpheme module rather than
        /// runtime.sequence2, but they are still in the relevant list.
        /// </summary>
        public const string MorphemeBoneSource = "[modules:/runtime.morpheme.moduleinfo?ZMorphemeBoneSource.class].entitytype";

        public const string MorphemeBoneTrack = "[modules:/runtime.morpheme.moduleinfo?ZMorphemeBoneTrack.class].entitytype";

        public const string MorphemeTrajectorySource = "[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectorySource.class].entitytype";

        public const string MorphemeTrajectoryTrack = "[modules:/runtime.morpheme.moduleinfo?ZMorphemeTrajectoryTrack.class].entitytype";

        public const string MorphemeFOVSource = "[modules:/runtime.morpheme.moduleinfo?ZMorphemeFoVSource.class].entitytype";

        public const string RenderDestinationScreen = "[modules:/runtime.render.moduleinfo?ZRenderDestinationScreenEntity.class].entitytype";

        /// <summary>
        /// Ends in .pc_typeinfo rather than .entitytype like the other strings here, and it is not
        /// in the relevant list.
        /// </summary>
        public const string Float32Type = "[modules:/base.moduleinfo?float32.class].pc_typeinfo";

        public static bool IsSequenceEntity(Entity entity)
        {
            // entity must not be null, since TypeResource is read from it directly and a null
            // entity throws NullReferenceException.
            return entity.TypeResource.AsString() == ResourceConstants.SequenceRootNode;
        }

        public static bool IsRelevantToSequenceEditor(Entity entity)
        {
            // A linear search over the 21 listed strings using the default string comparer, which
            // is ordinal and case-sensitive.
            return ResourceConstants.entityTypesRelevantToSequenceEditor.Contains(entity.TypeResource.AsString());
        }

        public static Entity SelfOrSequenceAncestor(Entity entity)
        {
            // Returns the first entity, in the order AncestorsAndSelf yields them, whose type is
            // the sequence root. When nothing matches, FirstOrDefault returns the default value,
            // which is null for a class.
            return entity.AncestorsAndSelf.FirstOrDefault(new System.Func<Entity, bool>(ResourceConstants.IsSequenceEntity));
        }
    }
}
