/*
 * Reads animation metadata out of the string properties of one resource. The SequenceDuration
 * value gives the frame count and frame rate, and Length divides one by the other.
 * SequenceTrackTypes tells which kinds of track are present, and other properties give the
 * cut-origin flag and the rig resource. Every value is read again on each access, and nothing is
 * cached.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Misc {
    public class AnimationResourceHelper : ResourceHelper
    {
        internal AnimationResourceHelper(ResourceID resource)
            : base(resource) { }

        /// <summary>
        /// Number of frames in this animation
        /// </summary>
        public int NumberOfFrames {
            get {
                string sequenceDuration = GetResourceProperty("SequenceDuration");
                if (string.IsNullOrEmpty(sequenceDuration)) return 0;

                // The frame count is the text before the first '/', so for a value of the form
                // "240/30" followed by three more characters this returns 240.
                string frames = sequenceDuration.Substring(0, sequenceDuration.IndexOf("/"));
                return int.Parse(frames);
            }
        }

        /// <summary>
        /// Frames per second inside this animation
        /// </summary>
        public int FramesPerSec {
            get {
                string sequenceDuration = GetResourceProperty("SequenceDuration");
                if (string.IsNullOrEmpty(sequenceDuration)) return 0;

                int i = sequenceDuration.IndexOf("/");
                // Takes the text after the '/' and drops the last three characters of the value,
                // so in the same example it returns 30.
                string fps = sequenceDuration.Substring(i + 1, sequenceDuration.Length - i - 4);
                return int.Parse(fps);
            }
        }

        /// <summary>
        /// Length of animation in seconds
        /// </summary>
        public double Length {
            get {
                // A zero frame rate, including a missing SequenceDuration, returns 0 instead of
                // dividing; otherwise 240 frames at 30 per second give 8.0 seconds.
                if (FramesPerSec == 0) return 0;

                return (double)NumberOfFrames / (double)FramesPerSec;
            }
        }

        /// <summary>
        /// Does this animation have Bones/Trajectory data?
        /// </summary>
        /// <param name="t">Bones/Trajectory</param>
        public bool ContainsTrackData(ContentType t) {
            string trackTypes = GetResourceProperty("SequenceTrackTypes");

            // Each check is a substring test on the track-type list, and Fov is looked up as
            // "FieldOfView".
            switch (t) {
                case ContentType.Bones:
                    return trackTypes.Contains("Bones");
                case ContentType.Trajectory:
                    return trackTypes.Contains("Trajectory");
                case ContentType.Fov:
                    return trackTypes.Contains("FieldOfView");
            }
            // Reached only for an enum value that has no case above; the method then reports
            // false.
            G2Debug.Fail("Invalid TrackContentType");
            return false;
        }

        /// <summary>
        /// Returns true if this animation was cut from another animation
        /// </summary>
        public bool HasSequenceOriginInfo {
            get {                
                string cut = GetResourceProperty("HasSequenceOriginInfo");
                // Only the exact lowercase text "true" counts as set; "True" or a missing property
                // gives false.
                return (cut == "true");
            }
        }

        /// <summary>
        /// The rig resource ID associated with this animations cutsequence
        /// </summary>
        public ResourceID CutsequenceRigResource {
            get {
                string prop = GetResourceProperty("CutsequenceRigResource");
                return new ResourceID(prop);
            }
        }

        protected override string GetDerivedExtension() {
            return "animation";
        }

        public bool DerivedCutsequenceExists() {
            return DerivedResourceExists("CutSequence");
        }

        public enum ContentType
        {
            Bones,
            Trajectory,
            Fov
        }
    }
}
