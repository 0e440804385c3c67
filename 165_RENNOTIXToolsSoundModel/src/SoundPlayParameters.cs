/*
 * Serializable enum with three sound play modes: single, random and shuffle.
 */
using System;

namespace RENNOTIX.Tools.SoundModel
{
    [Serializable]
    public enum SoundPlayParameters
    {
        SOUND_PLAY_SINGLE,
        SOUND_PLAY_RANDOM,
        SOUND_PLAY_SHUFFLE
    }

}
