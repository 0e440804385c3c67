/*
 * Enumerations for animation set entry kinds and footstep classifications.
 */
using System;

namespace RENNOTIX.Animation.Model
{
    public enum AnimationSetEntryType
    {
        /// <summary>
        /// The only entry kind AnimSetVariationPacker packs; every other kind is reported as an
        /// error.
        /// </summary>
        Single,
        Group,
        BlendSpace1D,
        BlendSpace2D,
        Clip,
    }

    public enum AnimationFootstepsType
    {
        LeftRight,
        Starting,
        Stopping,
        Sliding,
    }

    public enum AnimationFootstepsMovementType
    {
        Walking,
        WalkingSliding,
        Runnning,
        Standing
    }
}
