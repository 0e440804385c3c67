/*
 * Filters dialog items and finds their sound files. Prepare splits the query into upper-case
 * include and exclude terms. MatchingSoundFilePaths then checks an item's default-language text
 * against the preset terms, those terms and the sound tag, and lazily yields existing sound files
 * under the root folder. Prepare must run before enumeration. SEARCH_TERMS and NORMAL_INDEX are
 * static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SearchSoundView
{
    public class SearchParameters
    {
        public static List<string> SEARCH_TERMS = new List<string>();
        /// <summary>
        /// When PresetIndex equals this, the text must contain none of the SEARCH_TERMS entries.
        /// </summary>
        public static int NORMAL_INDEX = -1;

        public int PresetIndex { get; set; }
        public string[] LanguageFilter { get; set; }
        public string Query { get; set; }
        public string RootFolder { get; set; }
        public string ProjectRoot { get; set; }
        public string SoundTag { get; set; }
        public string DefaultSoundTagName { get; set; }
        public ScriptModel Script { get; set; }

        List<string> includes;
        List<string> excludes;

        public void Prepare()
        {
            // For example, "door -knock +loud" gives includes DOOR and LOUD, and excludes KNOCK.
            string[] terms = (Query == null ? "" : Query.ToUpper()).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            excludes =
                (from s in terms where s[0] == '-' select s.Substring(1)).ToList<string>();
            includes =
                (from s in terms where s[0] == '+' select s.Substring(1)).ToList<string>();
            // Bare terms count as includes, the same as '+' terms.
            includes.AddRange(from s in terms where s[0] != '-' && s[0] != '+' select s);
        }

        static IEnumerable<string> GetSearchTerms()
        {
            return SEARCH_TERMS.Where((s, i) => i != NORMAL_INDEX);
        }

        public IEnumerable<string> MatchingSoundFilePaths(ConversationModel conversation, DialogItemModel dialogItem)
        {
            if (!dialogItem.ShouldHaveSoundFile) yield break;

            string selectedLanguageCode = conversation.ParentScript.DefaultLanguageCode;
            string text = (dialogItem.ObtainTranslation(selectedLanguageCode) ?? "").ToUpper();

            // With a preset chosen, the text must contain that preset term.
            if (this.PresetIndex != NORMAL_INDEX)
            {
                if (!text.Contains(SEARCH_TERMS[this.PresetIndex])) yield break;
            }
            else
            {
                foreach (string s in GetSearchTerms()) if (text.Contains(s)) yield break;
            }

            foreach (string s in includes) if (!text.Contains(s)) yield break;
            foreach (string s in excludes) if (text.Contains(s)) yield break;

            var soundTag = dialogItem.ObtainCustomColumnValue("SoundTag");
            // Items with no tag are treated as having DefaultSoundTagName. A null or empty
            // SoundTag filter accepts any tag.
            soundTag = string.IsNullOrEmpty(soundTag) ? DefaultSoundTagName : soundTag;
            if (SoundTag != null &&
                SoundTag != "" &&
                soundTag != this.SoundTag)
                yield break;

            foreach (string s in this.LanguageFilter)
            {
                string filePath = dialogItem.GetSoundFileFullPath(s);
                var filePathCorrectCasing = FileManager.GetFilePathWithCorrectCasing(filePath);
                // Swaps the default language's folder segment in RootFolder for this language's
                // code, so a file only matches if it is under the same root in that language's
                // folder.
                string filePathFilter =
                    RootFolder.ToLowerInvariant().Replace("\\" + conversation.ParentScript.SupportedLanguages[selectedLanguageCode].ToLowerInvariant() + "\\", "\\" + s.ToLowerInvariant() + "\\");

                if (filePathCorrectCasing.ToLowerInvariant().StartsWith(filePathFilter) && System.IO.File.Exists(filePathCorrectCasing))
                {
                    yield return filePathCorrectCasing;
                }
            }
        }
    }
}
