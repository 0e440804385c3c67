using System;

namespace RENNOTIX.Tools.Misc {
    public class WavResourceHelper : ResourceHelper {
        internal WavResourceHelper(RENNOTIX.Tools.G2Utility.ResourceID resource)
            : base(resource) { }

        /// <summary>
        /// Length in seconds of this wav file
        /// </summary>
        public double Duration {
            get {
                string dur = GetResourceProperty("Duration");
                // An empty Duration gives -1 rather than 0, so callers can tell an unknown length
                // apart.
                if (dur == "") return -1;

                // Parses with the invariant culture.
                return Double.Parse(dur, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    
        protected override string GetDerivedExtension() {
            return "wav";
        }
    }
}
