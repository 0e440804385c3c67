/*
 * Counts each actor's and each character's dialog lines in a loaded script, and how many of those
 * lines are not marked as recorded, then shows the totals on the console or in message boxes.
 * SetScript must supply the script before Execute runs. SetArguments can switch output to the
 * console. Execute reads the script along with the actor-to-character mapping and the actor and
 * character collections on ConversationModel. It rebuilds four tally dictionaries on each call,
 * then prints actors first and characters second, with characters split into boxes of 40 in GUI
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;

using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Plugin;

namespace RENNOTIX.Apps.Sweet.RecordingStats
{
    [SweetPlugInAttribute("Recording Stats", "This plug-in displays some stats for the recording sessions.")]
    class RecordingStatsPlugin : ISweetArgumentPlugin
    {
        /// <summary>
        /// Set only by SetScript; Execute reads it directly, so SetScript must run first.
        /// </summary>
        private ScriptModel loadedScript;
        /// <summary>
        /// False by default; SetArguments can only set it to true, never back to false.
        /// </summary>
        private bool consoleApp;

        /// <summary>
        /// Totals and not-recorded counts are keyed by name, and the not-recorded dictionaries get
        /// a zero entry whenever the total gets one, so both pairs share the same keys.
        /// </summary>
        private Dictionary<string, int> linesPerActor;
        private Dictionary<string, int> notRecordedLinesPerActor;
        private Dictionary<string, int> linesPerCharacter;
        private Dictionary<string, int> notRecordedLinesPerCharacter;

        #region ISweetArgumentPlugin Members

        public bool Execute()
        {
            // Recreated on every call so repeated Execute runs start from zero instead of adding
            // to earlier tallies.
            linesPerActor = new Dictionary<string, int>();
            notRecordedLinesPerActor = new Dictionary<string, int>();
            linesPerCharacter = new Dictionary<string, int>();
            notRecordedLinesPerCharacter = new Dictionary<string, int>();

            // Dialog items with a null or empty CharacterName are skipped and count toward no
            // actor or character.
            for(int i =0; i < loadedScript.ConversationCount; i++)
                for (int j = 0; j < loadedScript[i].DialogItemCount; j++)
                {
                    //foreach dialogitem            
                    if (!String.IsNullOrEmpty(loadedScript[i][j].CharacterName))
                    {
                        //find the actor
                        foreach (KeyValuePair<string, List<string>> pair in ConversationModel.ActorVSCharacterMapping)
                        { 
                            // A character listed under several actors counts for each of them, so
                            // one "Guard" line mapped to actors A and B adds 1 to both.
                            if (pair.Value.Contains(loadedScript[i][j].CharacterName))
                            {
                                //for each actor
                                if (!linesPerActor.ContainsKey(pair.Key))
                                    linesPerActor[pair.Key] = 0;
                                // The key was ensured just above, so this check always passes and
                                // the net effect is an increment.
                                if (linesPerActor.ContainsKey(pair.Key))
                                    linesPerActor[pair.Key] = linesPerActor[pair.Key] + 1;
                                if (!notRecordedLinesPerActor.ContainsKey(pair.Key))
                                    notRecordedLinesPerActor[pair.Key] = 0;

                                // A line counts as not recorded when its IsRecorded column is
                                // null, empty or exactly "False"; the comparison is
                                // case-sensitive, so "false" or "True" count as recorded.
                                if (String.IsNullOrEmpty(loadedScript[i][j].ObtainCustomColumnValue("IsRecorded")) ||
                                    loadedScript[i][j].ObtainCustomColumnValue("IsRecorded") == "False")
                                {
                                    if (notRecordedLinesPerActor.ContainsKey(pair.Key))
                                        notRecordedLinesPerActor[pair.Key] = notRecordedLinesPerActor[pair.Key] + 1;
                                }
                            }
                        }

                        //for each character
                        if (!linesPerCharacter.ContainsKey(loadedScript[i][j].CharacterName))
                            linesPerCharacter[loadedScript[i][j].CharacterName] = 0;
                        if (linesPerCharacter.ContainsKey(loadedScript[i][j].CharacterName))
                            linesPerCharacter[loadedScript[i][j].CharacterName] = linesPerCharacter[loadedScript[i][j].CharacterName] + 1;
                        if (!notRecordedLinesPerCharacter.ContainsKey(loadedScript[i][j].CharacterName))
                            notRecordedLinesPerCharacter[loadedScript[i][j].CharacterName] = 0;

                        if (String.IsNullOrEmpty(loadedScript[i][j].ObtainCustomColumnValue("IsRecorded")) ||
                                    loadedScript[i][j].ObtainCustomColumnValue("IsRecorded") == "False")
                        {
                            if (notRecordedLinesPerCharacter.ContainsKey(loadedScript[i][j].CharacterName))
                                notRecordedLinesPerCharacter[loadedScript[i][j].CharacterName] = notRecordedLinesPerCharacter[loadedScript[i][j].CharacterName] + 1;
                        }
                    }
                }

            // The count is already a string here, so the invariant culture has no effect on the
            // number's digits.
            string message_TotalConvLoaded_PROPERTYmessage = "{0} conversations loaded.";
            string message = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                message_TotalConvLoaded_PROPERTYmessage,
                                loadedScript.ConversationCount.ToString());
            message += Environment.NewLine;
            // Keys come out in default string order; Add throws ArgumentException if a collection
            // yields the same name twice.
            SortedList<string, string> sortedListStrings = new SortedList<string, string>();

            // Only actors that are both in ActorCollection and have at least one counted line are
            // reported; actors found only in the mapping are left out.
            foreach (string actorName in ConversationModel.ActorCollection)
            {
                if (linesPerActor.ContainsKey(actorName))
                    sortedListStrings.Add(actorName, actorName);
            }
            foreach (string actorName in sortedListStrings.Keys)
            {
                if (linesPerActor.ContainsKey(actorName))
                {
                    message += actorName + ", Total lines : " + linesPerActor[actorName];
                    if (notRecordedLinesPerActor.ContainsKey(actorName))
                        message += ". Lines to record : " + notRecordedLinesPerActor[actorName];
                    message += "." + Environment.NewLine; 
                }
            }
            if (consoleApp)
                Console.WriteLine(message);
            else
                MessageBox.Show(message, "Stats per actor");

            // The same sorted list is reused for characters, so it is cleared of actor names
            // first.
            sortedListStrings.Clear();
            foreach (string characterName in ConversationModel.CharacterCollection)
            {
                if (linesPerCharacter.ContainsKey(characterName))
                    sortedListStrings.Add(characterName, characterName);
            }
            message = string.Empty;
            // In GUI mode every 40 listed characters go in one box; for 95 characters the boxes
            // cover 1-40, 41-80 and then 81-95.
            int maxInBox = 40;
            int inTheBox = 0;
            int MsgCount = 0;
            foreach (string characterName in sortedListStrings.Keys)
            {
                if (linesPerCharacter.ContainsKey(characterName))
                {
                    message += characterName + ", Total lines : " + linesPerCharacter[characterName];
                    if (notRecordedLinesPerCharacter.ContainsKey(characterName))
                        message += ". Lines to record : " + notRecordedLinesPerCharacter[characterName];
                    message += "." + Environment.NewLine;
                }
                // Each listed name passed the ContainsKey check when added, so every increment
                // matches one written line.
                inTheBox += 1;
                // In console mode no batching happens and all character lines go out in the single
                // WriteLine below.
                if ((inTheBox == maxInBox) && (!consoleApp))
                {
                    
                    string s1 = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                        "Stats per character ({0} - {1}) . Total : {2} characters. ",
                                        (MsgCount + 1),
                                        MsgCount + inTheBox,
                                        ConversationModel.CharacterCollection.Count);
                    MessageBox.Show(message, s1);
                    message = string.Empty;
                    MsgCount += inTheBox;
                    inTheBox = 0;
                }
            }
            // Prints whatever follows the last full box; with exactly 80 characters the message is
            // empty and no third box appears in GUI mode.
            if (consoleApp)
                Console.WriteLine(message);
            else if(!string.IsNullOrEmpty(message))
            {
                string s1 = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "Stats per character ({0} - {1}). Total : {2} characters. ",
                                    (MsgCount + 1),
                                    MsgCount + inTheBox,
                                    ConversationModel.CharacterCollection.Count);
                MessageBox.Show(message, s1);
            }

            // Returns true on every path that reaches this point.
            return true;
        }

        public void SetArguments(System.Collections.Specialized.StringDictionary args)
        {
            // StringDictionary returns null for a missing key and matches keys case-insensitively,
            // so "Console" also works.
            if (!String.IsNullOrEmpty(args["console"]))
            {
                bool consoleMode = false;
                // TryParse accepts "true" in any letter case; unparsable text leaves consoleMode
                // false and the current mode unchanged.
                Boolean.TryParse(args["console"], out consoleMode);
                if (consoleMode)
                    consoleApp = true;
            }
        }

        #endregion

        #region ISweetPlugIn Members

        public void SetScript(ScriptModel script)
        {
            loadedScript = script;
        }

        #endregion
    }
}
