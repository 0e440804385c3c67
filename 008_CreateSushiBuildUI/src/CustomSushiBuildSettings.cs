/*
 * Holds one build preset: display name, build path, destination, locales, console package fields,
 * target platforms and scene packages. It loads the preset from a .g2cppr XML file and writes it
 * back out. Every public setter raises unSavedChanges, and the two save methods clear it. Setting
 * Buildpath filters the platform list against the file system through CheckConfig. The Try*
 * methods expand %projectDrive%, %user% and %projectPath% before a path is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RENNOTIX.Tools.G2Utility;
using Microsoft.Win32;

namespace CreateSushiBuildUI
{
    /// <summary>
    /// Mutable preset model. The collection properties hand out and take copies, so callers change
    /// state only through the setters, which keep unSavedChanges current.
    /// </summary>
    public class CustomSushiBuildSettings
    {
        private string additionalOptions;
        private string destination;
        private string fileName;
        private string displayName;
        private string buildpath;
        private string locale;
        private string textLocale;
        private bool externalize;
        private bool consolePackage;
        private string consoleName;
        private string consoleOrbisTitleID;
        private string consoleDurangoTitleID;
        /// <summary>
        /// Platform entries are strings joined by colons, such as "pc:release". CheckConfig turns
        /// each one into a folder under buildpath.
        /// </summary>
        private List<string> platforms = new List<string>();
        /// <summary>
        /// Each Package holds an ordered list of scene strings. The XML stores packages in list
        /// order and scenes in package order.
        /// </summary>
        private List<Package> packages = new List<Package>();

        /// <summary>
        /// Leaves every field at its default and unSavedChanges false. Callers usually fill it
        /// through AssignFrom or the setters.
        /// </summary>
        public CustomSushiBuildSettings()
        {

        }


        /// <summary>
        /// Reads each setting with an absolute XPath under /preset. The [text()] predicate skips
        /// missing or empty elements, and the XmlNodeList indexer returns null when nothing
        /// matched, so the fallback value is used instead. A malformed or missing file makes Load
        /// throw.
        /// </summary>
        public CustomSushiBuildSettings(string g2CpprFile)
        {

            XmlDocument doc = new XmlDocument();
            doc.Load(g2CpprFile);

            XmlElement elem = doc.DocumentElement;

            if (elem == null)
            {
                return;
            }

            XmlNodeList list = elem.SelectNodes("/preset/displayname[text()]");
            // Assigned through the setter, which marks the preset unsaved. Buildpath, locale and
            // the flags below are written to their fields directly.
            DisplayName = list != null && list[0] != null ? list[0].InnerText : "";

            list = elem.SelectNodes("/preset/buildpath[text()]");
            // Written to the field, so checkConfigs does not run here. Platforms are still empty
            // at this point anyway.
            buildpath = list != null && list[0] != null ? list[0].InnerText : "";

            list = elem.SelectNodes("/preset/additionalOptions[text()]");
            AdditionalOptions = list != null && list[0] != null ? list[0].InnerText : "";

            list = elem.SelectNodes("/preset/destination[text()]");
            Destination = list != null && list[0] != null ? list[0].InnerText : "";

            list = elem.SelectNodes("/preset/locale[text()]");
            locale = list != null && list[0] != null ? list[0].InnerText : "en";

            list = elem.SelectNodes("/preset/textlocale[text()]");
            textLocale = list != null && list[0] != null ? list[0].InnerText : "en";

            list = elem.SelectNodes("/preset/consolepackage[text()]");
            // Only the exact text "True" counts as true. This matches bool.ToString, which
            // savePreset uses to write the flag.
            consolePackage = list != null && list[0] != null && list[0].InnerText == "True";

            list = elem.SelectNodes("/preset/externalize[text()]");
            externalize = list != null && list[0] != null && list[0].InnerText == "True";

            list = elem.SelectNodes("/preset/consolename[text()]");
            consoleName = list != null && list[0] != null ? list[0].InnerText : "HITMAN™ (%version%)";

            list = elem.SelectNodes("/preset/consoleorbistitleid[text()]");
            consoleOrbisTitleID = list != null && list[0] != null ? list[0].InnerText : "CUSA00000";

            list = elem.SelectNodes("/preset/consoledurangotitleid[text()]");
            consoleDurangoTitleID = list != null && list[0] != null ? list[0].InnerText : "00000000-0000-0000-0000-000000000000";

            list = elem.SelectNodes("/preset/platforms/platform[text()]");

            if (list != null)
            {
                foreach (XmlNode node in list)
                {
                    platforms.Add(node.InnerText);
                }
            }

            // Each <pack> becomes one Package, and its child nodes become scenes in document
            // order. The index attributes written by savePreset are not read back.
            list = elem.SelectNodes("/preset/packages/pack");

            if (list != null)
            {
                foreach (XmlNode node in list)
                {
                    Package package = new Package();
                    foreach (XmlNode scene in node.ChildNodes)
                    {
                        package.addScene(scene.InnerText);
                    }
                    packages.Add(package);
                }
            }

            // Fallback for files with a flat /preset/scenes list. All of its scenes go into a
            // single package. When the node list is non-null, one package is added even if it
            // matched no scenes.
            if (!packages.Any())
            {
                list = elem.SelectNodes("/preset/scenes/scene[text()]");

                if (list != null)
                {
                    Package package = new Package();
                    foreach (XmlNode node in list)
                    {
                        package.addScene(node.InnerText);
                    }
                    packages.Add(package);
                }
            }

            // Set last through the setter, so a preset that has just been loaded reports
            // unSavedChanges as true. FileName holds the full path that was passed in.
            FileName = g2CpprFile;
        }

        /// <summary>
        /// Copies every setting through the setters. Platforms is assigned before Buildpath, so the
        /// Buildpath setter's checkConfigs filters the copied platforms against the disk. Packages
        /// is a new list that still holds the same Package objects. The last line overrides the
        /// unsaved flag that the setters raised.
        /// </summary>
        public void AssignFrom(CustomSushiBuildSettings customSushiBuildSetting, bool unSaved = false)
        {
            DisplayName = customSushiBuildSetting.DisplayName;
            Platforms = customSushiBuildSetting.Platforms;
            Destination = customSushiBuildSetting.Destination;
            Packages = customSushiBuildSetting.Packages;
            FileName = customSushiBuildSetting.FileName;
            AdditionalOptions = customSushiBuildSetting.AdditionalOptions;
            Buildpath = customSushiBuildSetting.Buildpath;
            Locale = customSushiBuildSetting.Locale;
            TextLocale = customSushiBuildSetting.TextLocale;
            ConsolePackage = customSushiBuildSetting.ConsolePackage;
            Externalize = customSushiBuildSetting.Externalize;
            ConsoleName = customSushiBuildSetting.ConsoleName;
            ConsoleOrbisTitleID = customSushiBuildSetting.ConsoleOrbisTitleID;
            ConsoleDurangoTitleID = customSushiBuildSetting.consoleDurangoTitleID;
            unSavedChanges = unSaved;
        }

        /// <summary>
        /// Raised by every setter. The bool and console string setters raise it only when the value
        /// actually changes. Cleared by Save on success and by saveTemp.
        /// </summary>
        public bool unSavedChanges { get; private set; }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                unSavedChanges = true;
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                unSavedChanges = true;
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public List<string> Platforms
        {
            // Returns a copy, so editing the returned list does not change the preset. Callers
            // must assign the property back to apply changes.
            get { return new List<string>(platforms); }
            set
            {
                platforms = new List<string>(value);
                unSavedChanges = true;
            }
        }

        public string Buildpath
        {
            get { return buildpath; }
            set
            {
                buildpath = value;
                // Runs before the flag is set. It drops any platform whose engine binary does not
                // exist under the new build path.
                checkConfigs();
                unSavedChanges = true;
            }
        }

        public string Destination
        {
            get { return destination; }
            set
            {
                destination = value;
                unSavedChanges = true;
            }
        }

        public List<Package> Packages
        {
            // The copy is shallow: the Package objects are shared, so changing their scenes
            // bypasses unSavedChanges.
            get { return new List<Package>(packages); }
            set
            {
                packages = new List<Package>(value);
                unSavedChanges = true;
            }
        }

        public string AdditionalOptions
        {
            get { return additionalOptions; }
            set
            {
                additionalOptions = value;
                unSavedChanges = true;
            }
        }

        public string Locale
        {
            get { return locale; }
            set
            {
                locale = value;
                unSavedChanges = true;
            }
        }

        public string TextLocale
        {
            get { return textLocale; }
            set
            {
                textLocale = value;
                unSavedChanges = true;
            }
        }

        public bool ConsolePackage
        {
            get { return consolePackage; }
            set
            {
                if (consolePackage != value)
                {
                    consolePackage = value;
                    unSavedChanges = true;
                }
            }
        }

        public bool Externalize
        {
            get { return externalize; }
            set
            {
                if (externalize != value)
                {
                    externalize = value;
                    unSavedChanges = true;
                }
            }
        }

        public string ConsoleName
        {
            get { return consoleName; }
            set
            {
                if (consoleName != value)
                {
                    consoleName = value;
                    unSavedChanges = true;
                }
            }
        }

        public string ConsoleOrbisTitleID
        {
            get { return consoleOrbisTitleID; }
            set
            {
                if (consoleOrbisTitleID != value)
                {
                    consoleOrbisTitleID = value;
                    unSavedChanges = true;
                }
            }
        }

        public string ConsoleDurangoTitleID
        {
            get { return consoleDurangoTitleID; }
            set
            {
                if (consoleDurangoTitleID != value)
                {
                    consoleDurangoTitleID = value;
                    unSavedChanges = true;
                }
            }
        }

        /// <summary>
        /// Writes to %AppData%\CreateSushiBuild\Presets. When FileName is already a rooted path, as
        /// it is after loading from a file, Path.Combine returns FileName unchanged, so the file is
        /// saved back to where it came from.
        /// </summary>
        public bool Save()
        {
            var saveLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            saveLocation = Path.Combine(saveLocation, "CreateSushiBuild");
            saveLocation = Path.Combine(saveLocation, "Presets");
            var success = savePreset(saveLocation, FileName);
            if (success)
            {
                unSavedChanges = false;
            }
            return success;
        }

        /// <summary>
        /// Writes temp.g2cppr next to the running assembly. The unsaved flag is cleared even when
        /// savePreset returns false.
        /// </summary>
        public void saveTemp()
        {
            var saveLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            savePreset(saveLocation, "temp.g2cppr");
            unSavedChanges = false;
        }

        /// <summary>
        /// A null text produces an empty element. Callers use this for container nodes such as
        /// platforms and packages.
        /// </summary>
        private XmlElement addNode(string nodeName, string text, XmlElement parent, XmlDocument doc)
        {
            var newNode = doc.CreateElement(nodeName);

            if (text != null)
            {
                var newNodeContents = doc.CreateTextNode(text);
                newNode.AppendChild(newNodeContents);
            }

            parent.AppendChild(newNode);

            return newNode;
        }

        private void addAttribute(XmlNode node, string key, string value, XmlDocument doc)
        {
            var newAttribute = doc.CreateAttribute(key);

            newAttribute.Value = value;
            if (node.Attributes != null)
            {
                node.Attributes.Append(newAttribute);
            }
        }

        /// <summary>
        /// Element names and the "True"/"False" flag text must match the XPaths and comparisons in
        /// the file-loading constructor, or a saved preset will not load back. Returns false if the
        /// folder cannot be created or the file cannot be written.
        /// </summary>
        private bool savePreset(string path, string saveFileName)
        {
            var userPreset = new XmlDocument();

            userPreset.CreateComment("User generated preset file");

            var presetRootElem = userPreset.CreateElement("preset");

            addNode("displayname", DisplayName, presetRootElem, userPreset);
            addNode("buildpath", buildpath, presetRootElem, userPreset);
            addNode("destination", Destination, presetRootElem, userPreset);
            addNode("locale", Locale, presetRootElem, userPreset);
            addNode("textlocale", TextLocale, presetRootElem, userPreset);
            addNode("consolepackage", ConsolePackage.ToString(), presetRootElem, userPreset);
            addNode("externalize", Externalize.ToString(), presetRootElem, userPreset);
            addNode("consolename", ConsoleName, presetRootElem, userPreset);
            addNode("consoleorbistitleid", ConsoleOrbisTitleID, presetRootElem, userPreset);
            addNode("consoledurangotitleid", ConsoleDurangoTitleID, presetRootElem, userPreset);

            var newNode = addNode("additionalOptions", null, presetRootElem, userPreset);
            // Set through InnerText rather than addNode's text argument; either way the value is
            // stored as text content.
            newNode.InnerText = AdditionalOptions;

            var configRoot = addNode("platforms", null, presetRootElem, userPreset);

            // Null entries are skipped, so a null platform is dropped on the next load.
            foreach (var configName in platforms)
            {
                if (configName != null)
                {
                    addNode("platform", configName, configRoot, userPreset);
                }
            }

            var packagesRoot = addNode("packages", null, presetRootElem, userPreset);

            for (int packIndex = 0; packIndex < packages.Count; packIndex++)
            {
                XmlElement packRoot = addNode("pack", null, packagesRoot, userPreset);
                // The index attributes record position only. Loading relies on document order, so
                // the order in which nodes are appended is what preserves package and scene order.
                addAttribute(packRoot, "index", packIndex.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    userPreset);

                for (int scIdx = 0; scIdx < packages[packIndex].getScenes().Count; scIdx++)
                {
                    XmlElement sceneNode = addNode("scene", packages[packIndex].getScenes()[scIdx], packRoot, userPreset);
                    addAttribute(sceneNode, "index", scIdx.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        userPreset);
                }
            }

            userPreset.AppendChild(presetRootElem);


            // A directory that cannot be created turns into a false result instead of an
            // exception.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            try
            {
                userPreset.Save(Path.Combine(path, saveFileName));
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps only the platforms whose engine binary exists under the current buildpath. An
        /// empty list returns early without touching the disk.
        /// </summary>
        private void checkConfigs()
        {
            if (platforms.Count == 0)
            {
                return;
            }
            var goodConfigs = platforms.Where(CheckConfig).ToList();
            platforms = goodConfigs;
        }

        /// <summary>
        /// Turns a platform key into a folder under buildpath. For example, "pc:debug" becomes
        /// "pc\debug" and then "x64\debug". "durango:release" becomes "durango\Layout\release" and
        /// then "durango\Layout\Release\Image\Loose". Returns true only if that folder exists and
        /// holds engine.exe, or engine.elf for orbis paths.
        /// </summary>
        public bool CheckConfig(string config)
        {
            string mod = config.Replace(":", "\\");
            mod = mod.ToLower();
            mod = mod.Replace("pc", "x64");
            mod = mod.Replace("durango", "durango\\Layout");
            if (mod.Contains("durango"))
            {
                mod = mod.Replace("release", "Release\\Image\\Loose");
                mod = mod.Replace("debug", "Debug\\Image\\Loose");
                mod = mod.Replace("gamerelease", "GameRelease\\Image\\Loose");
            }

            var unresolvedToolsPath = Path.Combine(buildpath, mod);

            string resolvedToolsPath;
            // The result flag is ignored. The existence checks below reject a path that did not
            // resolve, because an empty path never exists.
            TryResolveVariables(unresolvedToolsPath, out resolvedToolsPath);

            if (!Directory.Exists(resolvedToolsPath))
            {
                return false;
            }

            resolvedToolsPath = Path.Combine(resolvedToolsPath, "engine.exe");

            // Any path containing "orbis" in any letter case uses the .elf binary instead of .exe.
            if (resolvedToolsPath.ToLower().Contains("orbis"))
            {
                resolvedToolsPath = resolvedToolsPath.Replace(".exe", ".elf");
            }

            return File.Exists(resolvedToolsPath);
        }

        /// <summary>
        /// Loads every .g2cppr file in the preset folder and returns the full path of the first one
        /// whose DisplayName matches exactly, case included. Otherwise it builds a bare file name.
        /// For example, "Nightly: PC" becomes "Nightly_ PC_&lt;user&gt;.g2cppr", because ':' is an
        /// invalid file-name character. The bare name is later joined onto the folder by Save.
        /// </summary>
        public static string GenerateFileNameFromDisplayName(string displayName)
        {
            var saveLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            saveLocation = Path.Combine(saveLocation, "CreateSushiBuild");
            saveLocation = Path.Combine(saveLocation, "Presets");

            if (Directory.Exists(saveLocation))
            {
                var directoryInfo = new DirectoryInfo(saveLocation);
                var files = directoryInfo.GetFiles("*.g2cppr");

                foreach (var presetFile in files)
                {
                    var tempPreset = new CustomSushiBuildSettings(presetFile.FullName);
                    var tempDisplayName = tempPreset.DisplayName;
                    if (displayName == tempDisplayName)
                    {
                        return presetFile.FullName;
                    }
                }
            }

            var invalids = Path.GetInvalidFileNameChars();
            var newDisplayName = invalids.Aggregate(displayName, (current, bad) => current.Replace(bad, '_'));

            return newDisplayName + "_" + Environment.UserName + ".g2cppr";
        }
        /// <summary>
        /// True only with exactly one platform whose text contains lowercase "debug". Any
        /// multi-platform selection counts as release.
        /// </summary>
        public bool ToolsAreDebug()
        {
            return platforms.Count == 1 && platforms[0].Contains("debug");
        }


        /// <summary>
        /// Picks buildpath\x64\Debug or buildpath\x64\Release according to ToolsAreDebug, then
        /// expands the path variables.
        /// </summary>
        public bool TryResolveToolsPath(out string resolvedPath)
        {
            var unresolvedPath = Path.Combine(buildpath, ToolsAreDebug() ? @"x64\Debug" : @"x64\Release");
            return TryResolveVariables(unresolvedPath, out resolvedPath);
        }

        public bool TryResolveDestination(out string resolvedPath)
        {
            return TryResolveVariables(Destination, out resolvedPath);
        }

        public bool TryResolveBuildPath(out string resolvedPath)
        {
            return TryResolveVariables(buildpath, out resolvedPath);
        }

        /// <summary>
        /// Replaces the three tokens in a fixed order. With ProjectPath.Path "D:\proj",
        /// "%projectDrive%builds\%user%" becomes "D:\builds\&lt;user&gt;", because GetDirectoryRoot
        /// yields "D:\". GetFullPath then resolves any relative remainder against the current
        /// directory. Returns true only if the result is rooted and free of invalid path
        /// characters.
        /// </summary>
        private bool TryResolveVariables(string unresolvedPath, out string resolvedPath)
        {
            if (string.IsNullOrEmpty(unresolvedPath))
            {
                resolvedPath = "";
                return false;
            }
            //resolve %projectDrive%
            resolvedPath = unresolvedPath.Replace("%projectDrive%", Directory.GetDirectoryRoot(ProjectPath.Path));

            //resolve %user%
            resolvedPath = resolvedPath.Replace("%user%", Environment.UserName);

            //resolve %projectPath%
            resolvedPath = resolvedPath.Replace("%projectPath%", ProjectPath.Path);

            if (string.IsNullOrEmpty(resolvedPath))
            {
                return false;
            }

            resolvedPath = Path.GetFullPath(resolvedPath);

            // resolvedPath is still set when this returns false, so callers must check the return
            // value before using it.
            return resolvedPath.IndexOfAny(Path.GetInvalidPathChars()) == -1 && Path.IsPathRooted(resolvedPath);
        }
    }
}
