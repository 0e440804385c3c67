/*
 * Plain holder for a sample rate, a duration and a channel count.
 */
using System;

namespace RENNOTIX.Editor.SoundServices
{
    public class WavLayerProperties
    {
        public int Samplerate { get; set; }
        public TimeSpan Duration { get; set; }
        public int Channels { get; set; }
    }
}
