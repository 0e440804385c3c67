using System;

namespace G2RalbetroDataImportProcessing
{
    /// <summary>
    /// Data for wave files that are part of Nexus Localization resources.
    /// </summary>
    public class WaveFileInfo
    {
        /// <summary>
        /// Absolute path to the file.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Null when the modification time was not recorded.
        /// </summary>
        public DateTime? OriginalLastModifiedAt { get; set; }

        /// <summary>
        /// Set after processing; null when no new time was recorded.
        /// </summary>
        public DateTime? NewLastModifiedAt { get; set; }

        /// <summary>
        /// Three letter language code, ie. "eng".
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// The full name of the language, ie. "English".
        /// </summary>
        public string LanguageName { get; set; }

        /// <summary>
        /// If the wave file was successfully processed.
        /// </summary>
        public bool IsValid { get; set; }
    }
}
