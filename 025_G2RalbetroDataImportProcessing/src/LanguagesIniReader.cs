/*
 * Reads the Languages section of an INI file and turns three parallel lists (codes, display names
 * and Ralbetro display names) into language entries matched by position. The three lists must have
 * the same length, or reading fails.
 */
using RENNOTIX.Tools.Base;
using System;
using System.Collections.Generic;

namespace G2RalbetroDataImportProcessing
{
    class LanguagesIniReader
    {
        public static IEnumerable<LanguageEntry> ReadEntriesFromIniFile(string filepath)
        {
            var iniFile = new IniFile(filepath);

            var languages = iniFile.GetSplitValue("Languages", "Languages");
            var displayNames = iniFile.GetSplitValue("Languages", "DisplayNames");
            var ralbetroDisplayNames = iniFile.GetSplitValue("Languages", "RalbetroDisplayNames");

            // Entry i takes element i from each list, so all three counts must be equal. Three
            // empty lists give an empty result, and any mismatch throws.
            if (languages.Length == displayNames.Length
                && languages.Length == ralbetroDisplayNames.Length)
            {
                return CreateLanguageEntryArray(languages, displayNames, ralbetroDisplayNames);
            }
            throw new InvalidOperationException(Properties.Resources.ErrorIniReadEntryMismatch);
        }

        private static LanguageEntry[] CreateLanguageEntryArray(string[] languages, string[] displayNames, string[] ralbetroDisplayNames)
        {
            var entries = new LanguageEntry[languages.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                entries[i].code = languages[i];
                entries[i].displayName = displayNames[i];
                entries[i].ralbetroDisplayName = ralbetroDisplayNames[i];
            }
            return entries;
        }
    }
}
