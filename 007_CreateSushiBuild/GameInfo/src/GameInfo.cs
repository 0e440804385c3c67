using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameInfo
{
    /// <summary>
    /// The names of the build description's entries.
    /// </summary>
    public static class Keys
    {
        public const String Scenes = "Scenes";
        public const String Platform = "Platform";
        public const String Type = "Type";
        public const String MadeBy = "MadeBy";
        public const String BuildName = "BuildName";
    }

    /// <summary>
    /// The kinds of build a description may name under Keys.Type.
    /// </summary>
    public static class Types
    {
        public const String Sushi = "Sushi";
    }

    /// <summary>
    /// The build description gameinfo.txt of one build folder: "Key=Value" lines. Setting BuildPath
    /// reads the folder's file (if any), Set changes or adds an entry, Save writes the entries back.
    /// </summary>
    public static class Properties
    {
        public const String FileName = "gameinfo.txt";

        private static readonly List<KeyValuePair<String, String>> entries = new List<KeyValuePair<String, String>>();
        private static String buildPath;

        public static String BuildPath
        {
            get { return buildPath; }
            set
            {
                buildPath = value;
                entries.Clear();
                var file = Path.Combine(buildPath, FileName);
                if (!File.Exists(file))
                {
                    return;
                }
                foreach (var line in File.ReadAllLines(file))
                {
                    int eqPos = line.IndexOf('=');
                    if (eqPos > 0)
                    {
                        entries.Add(new KeyValuePair<String, String>(line.Substring(0, eqPos).Trim(), line.Substring(eqPos + 1).Trim()));
                    }
                }
            }
        }

        public static void Set(String key, String value)
        {
            int index = entries.FindIndex(e => e.Key == key);
            var entry = new KeyValuePair<String, String>(key, value ?? String.Empty);
            if (index < 0)
            {
                entries.Add(entry);
            }
            else
            {
                entries[index] = entry;
            }
        }

        public static void Save(String path)
        {
            File.WriteAllLines(Path.Combine(path, FileName), entries.Select(e => e.Key + "=" + e.Value));
        }
    }
}
