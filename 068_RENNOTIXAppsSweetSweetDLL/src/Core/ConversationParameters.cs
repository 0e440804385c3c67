/*
 * Holds column settings for one conversation type: a string parameter map and an index map from
 * column position to column key. The static DeclaredConversationType registry records the first
 * instance made for each type name. That first instance gets the default parameters, registers
 * itself and builds its index map. Any later instance for the same name stays empty and is not
 * registered. The column order is kept separately and is persisted only through SaveColumnOrder.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Trace;

    public class ConversationParameters
    {

        /// <summary>
        /// Shared by all instances and keyed by type name; the first instance constructed for a
        /// name is the one stored.
        /// </summary>
        public static Dictionary<string, ConversationParameters> DeclaredConversationType = new Dictionary<string, ConversationParameters>();

        private Dictionary<string, string> parameters;
        private Dictionary<int, string> indexMap;

        private int[] columnOrder;

        private ScriptModel loadedScript;

        public Dictionary<string, string> Parameters
        {
            get
            {
                return parameters;
            }
        }

        public Dictionary<int, string> IndexMap
        {
            get
            {
                return indexMap;
            }
        }

        public int[] GetColumnOrder()
        {
            return columnOrder;
        }

        public void SetColumnOrder(int[] value)
        {
            columnOrder = value;
        }

        public ConversationParameters(string typeName, ScriptModel script)
        {
            loadedScript = script;
            indexMap = new Dictionary<int, string>();
            parameters = new Dictionary<string, string>();

            // When the name is already registered, this instance keeps empty dictionaries, so
            // shared settings must be read from DeclaredConversationType.
            if (!DeclaredConversationType.ContainsKey(typeName))
            {
                AssignDefaultParameters();
                DeclaredConversationType.Add(typeName, this);

                GenerateIndexMap();
            }
        }


        public void AssignParameterValue(string parameterName, string parameterValue)
        {
            if (!parameters.ContainsKey(parameterName))
            {
                parameters.Add(parameterName, parameterValue);
            }
            else
            {
                parameters[parameterName] = parameterValue;
            }
        }

        public string ObtainParameterValue(string parameterName)
        {
            // A missing parameter yields an empty string rather than null.
            if (!parameters.ContainsKey(parameterName))
            {
                return string.Empty;
            }
            else
            {
                return parameters[parameterName];
            }
        }

        public void GenerateIndexMap()
        {

            indexMap.Clear();

            int index = 0;

            // Boolean.Parse throws on an empty string, so Action, Character and Parenthetical must
            // be set to a true or false value; the defaults supply this.
            if (Boolean.Parse(ObtainParameterValue("Action")))
            {
                indexMap[index++] = "Action";
            }

            if (Boolean.Parse(ObtainParameterValue("Character")))
            {
                indexMap[index++] = "Character";
            }
            if (Boolean.Parse(ObtainParameterValue("Parenthetical")))
            {
                indexMap[index++] = "Parenthetical";
            }

            // Without a script only the fixed columns are mapped; e.g. all flags true, languages
            // en and fr and a custom column Notes give 0 Action, 1 Character, 2 Parenthetical, 3
            // en$TRANSLATION$, 4 fr$TRANSLATION$, 5 Notes$CUSTOMCOLUMN$.
            if (loadedScript != null)
            {
                foreach (var supporteLanguage in loadedScript.SupportedLanguages)
                {
                    indexMap[index++] = (supporteLanguage.Key + "$TRANSLATION$");
                }

                foreach (var customColumn in loadedScript.CustomColumns)
                {
                    // A custom column is skipped only when its parameter exists and parses as
                    // false; an absent parameter means it is shown.
                    if (!String.IsNullOrEmpty(ObtainParameterValue(customColumn.Key)) && Boolean.Parse(ObtainParameterValue(customColumn.Key)) == false)
                    {
                        continue;
                    }
                    indexMap[index++] = (customColumn.Key + "$CUSTOMCOLUMN$");
                }
            }
        }

        private void AssignDefaultParameters()
        {
            parameters.Add("Action", Boolean.TrueString);
            parameters.Add("Character", Boolean.TrueString);
            parameters.Add("Parenthetical", Boolean.TrueString);
            // ScriptWriterView and IconSet are not used when building the index map.
            parameters.Add("ScriptWriterView", Boolean.TrueString);
            parameters.Add("IconSet", "default");
        }

        public void SaveColumnOrder(int[] order)
        {
            columnOrder = order;

            // Unlike SetColumnOrder, which only changes memory, this also writes the settings to
            // file.
            Settings.SaveToFile();
        }
    }
}
