/*
 * Holds the settings for packing one wave bank, plus the files going into it with a repeat-count
 * limit for each. Sequential layout with Ansi strings keeps the fields in declaration order for
 * marshaling. Because this is a struct, AddFile changes only the copy it is called on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.SoundServices
{
    [Serializable()]
    [G2Type("SWaveBankPackParameters")]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct WaveBankPackParameters
    {
        public WaveBankLoadType LoadType;
        public WaveBankFormat Format;
        public WaveBankSoundType DefaultType;
        public Int32 Quality;
        public bool MakeLoopSafe;
        public bool OptimizeSampleRate;
        public bool PackInterleaved;
        public bool DownMixToMono;
        public bool IsPlaceHolder;
        public bool IsNotDucking;

        public List<ResourceID> Files;
        public List<int> RepeatCountLimits;

        /// <summary>
        /// Files and RepeatCountLimits are parallel lists: they are created together on first use
        /// and appended together here, so entry n of each belongs to the same file.
        /// </summary>
        public void AddFile(ResourceID fileID, int repeatCountLimit)
        {
            if (Files == null)
            {
                Files = new List<ResourceID>();
                RepeatCountLimits = new List<int>();
            }

            Files.Add(fileID);
            RepeatCountLimits.Add(repeatCountLimit);
        }

        /// <summary>
        /// Files stays null in the clone, while RepeatCountLimits is the same list object as in the
        /// source; the first AddFile on the clone finds Files null and replaces both with new
        /// lists.
        /// </summary>
        public WaveBankPackParameters CloneExceptFiles()
        {
            return new WaveBankPackParameters
            {
                LoadType = this.LoadType,
                Format = this.Format,
                DefaultType = this.DefaultType,
                Quality = this.Quality,
                MakeLoopSafe = this.MakeLoopSafe,
                OptimizeSampleRate = this.OptimizeSampleRate,
                PackInterleaved = this.PackInterleaved,
                DownMixToMono = this.DownMixToMono,
                IsPlaceHolder = this.IsPlaceHolder,
                IsNotDucking = this.IsNotDucking,
                RepeatCountLimits = this.RepeatCountLimits
            };
        }
    }
}
