using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Misc {
    /// <summary>
    /// Compares file names as the file system does: case does not matter, and '/' and '\' are the same separator.
    /// </summary>
    public sealed class FilenameEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y) {
            return StringComparer.OrdinalIgnoreCase.Equals(Normalize(x), Normalize(y));
        }

        public int GetHashCode(string filename) {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Normalize(filename) ?? string.Empty);
        }

        private static string Normalize(string filename) {
            return filename == null ? null : filename.Replace('/', '\\');
        }
    }
}
