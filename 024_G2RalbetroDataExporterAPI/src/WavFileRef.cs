/*
 * Describes one audio file an object depends on: its relative path, the work unit it was found in,
 * its conversion reference and, when streamed, per-platform IDs. ConversionRef falls back to the
 * work unit's inherited reference unless an override was recorded.
 */
using System.Collections.Generic;

namespace G2RalbetroDataExporterAPI
{
    public class WavFileRef
    {
        public override bool Equals(object obj)
        {
            WavFileRef other = obj as WavFileRef;
            if (other == null)
            {
                return false;
            }

            // Equality compares path, streaming and conversion reference; the hash follows
            // path and streaming.
            return other.path == this.path && other.isStreamed == this.isStreamed && other.conversionRef == this.conversionRef;
        }

        public override int GetHashCode()
        {
            int hash = path == null ? 0 : path.GetHashCode();
            return hash * 31 + (isStreamed ? 1 : 0);
        }

        public string path;
        public WorkUnit workUnit;

        public bool IsStreamed {
            get { return isStreamed; }
        }

        /// <summary>
        /// Keys are platform numbers set by WorkUnitParser; the value is null until SetStreamed is
        /// called.
        /// </summary>
        public Dictionary<byte, int> ShortIds
        {
            get { return shortIds; }
        }

        public RalbetroObjectRef ConversionRef
        {
            // Needs a non-null workUnit. Without an override, the work unit's ParentConversionRef
            // wins whenever it is set, even over a stored reference.
            get {
                if (!conversionOverridden && workUnit.ParentConversionRef != null)
                {
                    return workUnit.ParentConversionRef;
                }
                else
                {
                    return conversionRef;
                }
            }
        }

        /// <summary>
        /// Keeps the caller's dictionary itself, so later changes to it show through ShortIds.
        /// </summary>
        public void SetStreamed(Dictionary<byte, int> shortIds)
        {
            isStreamed = true;
            this.shortIds = shortIds;
        }

        public void SetConversionRef(RalbetroObjectRef conversionRef, bool conversionOverridden)
        {
            this.conversionRef = conversionRef;
            this.conversionOverridden = conversionOverridden;
        }

        private bool isStreamed = false;
        private Dictionary<byte, int> shortIds;
        private RalbetroObjectRef conversionRef;
        private bool conversionOverridden;
    }
}
