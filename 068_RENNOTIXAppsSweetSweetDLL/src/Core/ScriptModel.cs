/*
 * Loads a project from its XML project file and the folder tree under the "conversations"
 * directory beside it, and then acts as the in-memory model that the rest of the program queries
 * and edits. The constructor reads the settings first, then declares the conversation types, then
 * reads folder tags, and last builds the folder list followed by the conversation list, because
 * each conversation is attached to a folder that is already loaded. Folders and conversations sit
 * in flat lists. Parent and child links are worked out again from disk paths on each query and are
 * never stored. Saving writes the project file when it is flagged, plus each modified
 * conversation. The static character, actor and clipboard collections are refilled from here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// The loaded Sweet project: the project file (languages, custom columns, actors, audio-project
    /// settings), the folders under "conversations" beside it and the conversations in them.
    /// Logical paths name folders and conversations from "\conversations" with '\' separators.
    /// </summary>
    public partial class ScriptModel
    {
        /// <summary>
        /// Used both as the name of the directory on disk and as the word looked for in
        /// solution-explorer node paths.
        /// </summary>
        public const string ConversationsFolderName = "conversations";
        /// <summary>
        /// Every logical path starts with this prefix. Its length is what gets cut off when a
        /// logical path is turned back into a disk path or shortened without its root.
        /// </summary>
        public const string LogicalRootPath = "\\conversations";

        public class InvalidConversationTypeException : Exception
        {
            public InvalidConversationTypeException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Flat list of every loaded folder. RootFolder returns the first entry, and loading puts
        /// the conversations directory first. Template linkage changes swap entries in place at the
        /// same index, so that order holds.
        /// </summary>
        private readonly List<Folder> folders = new List<Folder>();
        /// <summary>
        /// Every loaded or added conversation, in load order and then in order of addition. Their
        /// Modified flags feed NeedsToBeSaved.
        /// </summary>
        private readonly List<ConversationModel> conversations = new List<ConversationModel>();
        private readonly List<Actor> actors = new List<Actor>();
        /// <summary>
        /// Covers only the project file. A change to a conversation is tracked by that
        /// conversation's own Modified flag.
        /// </summary>
        private bool needsToBeSaved;

        /// <summary>
        /// The collections must exist before LoadProjectFile fills them. The project file must be
        /// read before the conversation types are declared, because their parameters use its
        /// languages and columns. A missing or malformed project file makes XDocument.Load throw
        /// out of the constructor.
        /// </summary>
        public ScriptModel(string scriptPath, ErrorList issues)
        {
            // Making the path absolute lets every derived path be compared by string with the
            // absolute folder paths used in the disk-path lookups.
            ScriptPath = Path.GetFullPath(scriptPath);
            SupportedLanguages = new Dictionary<string, string>();
            CustomColumns = new Dictionary<string, string>();
            CustomColumnsTypes = new Dictionary<string, string>();
            CustomColumnsEnums = new Dictionary<string, List<string>>();
            FolderTags = new Dictionary<string, string>();
            LoganLanguageMap = new Dictionary<string, string>();
            SoundTagNames = new List<string>();
            DeletionWhitelistedObjects = new List<string>();
            Templates = new List<Template>();
            FileWritesAreInProgress = new ScopeFlag();
            LoadProjectFile(XDocument.Load(ScriptPath).Root);
            // Each project declares the conversation types afresh: their parameters map this
            // script's languages and custom columns to columns, and the project tree offers them.
            ConversationParameters.DeclaredConversationType.Clear();
            foreach (var type in ConversationModelFactory.FileExtensions.Keys)
            {
                new ConversationParameters(ConversationModel.GetConversationTypeKey(type), this);
            }
            // Tags are read before folders load, so they are already present while the folder
            // objects are built.
            LoadFolderTags();
            LoadFoldersAndConversations(issues);
        }

        #region Static (clipboard, character list, placeholder sound)

        /// <summary>
        /// Backed by a static list on ConversationModel. Each project load clears it and refills
        /// it, so it always reflects the last script loaded.
        /// </summary>
        public static List<string> CharacterCollection
        {
            get { return ConversationModel.CharacterCollection; }
        }

        /// <summary>
        /// Static, so a copied conversation stays available after another project is loaded.
        /// </summary>
        public static ConversationModel ConvInClipBoard { get; private set; }

        public static bool IsClipboardEmpty
        {
            get { return ConvInClipBoard == null; }
        }

        /// <summary>
        /// The clipboard holds a new ConversationModel filled through CopyFrom, with the same name
        /// and type, not the reference passed in.
        /// </summary>
        public static void CopyConversationToClipboard(ConversationModel conversation)
        {
            var copy = new ConversationModel(conversation.Name, conversation.ConversationType);
            copy.CopyFrom(conversation);
            ConvInClipBoard = copy;
        }

        /// <summary>
        /// The silent WAV copied where a line's sound file is missing; ships beside the program.
        /// </summary>
        public static string PlaceholderSound
        {
            // Resolved against the application's base directory, not against the project folder.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "placeholder.wav"); }
        }

        #endregion

        #region Project file

        /// <summary>Absolute path of the .sweet project file.</summary>
        public string ScriptPath { get; private set; }

        /// <summary>
        /// For "C:\P\Game.sweet", Name gives "Game.sweet" and RootTreeNodeName gives "Game".
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(ScriptPath); }
        }

        public string RootTreeNodeName
        {
            get { return Path.GetFileNameWithoutExtension(ScriptPath); }
        }

        /// <summary>The folder of the project file.</summary>
        public string RootPath
        {
            get { return Path.GetDirectoryName(ScriptPath); }
        }

        /// <summary>The data hierarchy (holding "conversations") sits beside the project file.</summary>
        public string RootDataPath
        {
            get { return RootPath; }
        }

        public string ConversationsFolderPath
        {
            // With the project file at "C:\P\Game.sweet", this gives "C:\P\conversations".
            get { return Path.Combine(RootDataPath, ConversationsFolderName); }
        }

        public string DefaultLanguageCode { get; set; }

        public string DefaultLanguage
        {
            // Throws KeyNotFoundException when DefaultLanguageCode names a code that has no entry
            // in SupportedLanguages.
            get { return SupportedLanguages[DefaultLanguageCode]; }
        }

        /// <summary>Language code to language name.</summary>
        public Dictionary<string, string> SupportedLanguages { get; private set; }

        public IEnumerable<string> SupportedLanguageCodes
        {
            get { return SupportedLanguages.Keys; }
        }

        /// <summary>The language code whose lines are approved into (the default language unless set).</summary>
        public string ApproveToLanguage { get; set; }

        /// <summary>Column name to display name.</summary>
        public Dictionary<string, string> CustomColumns { get; private set; }

        /// <summary>Column name to editor type (TextBox, CheckBox, ComboBox).</summary>
        public Dictionary<string, string> CustomColumnsTypes { get; private set; }

        /// <summary>Column name to the values a ComboBox column offers.</summary>
        public Dictionary<string, List<string>> CustomColumnsEnums { get; private set; }

        /// <summary>Logical folder path to tag, kept in FileManager.FolderTagFileName.</summary>
        public Dictionary<string, string> FolderTags { get; private set; }

        /// <summary>Sweet language code to the Logan database's language name.</summary>
        public Dictionary<string, string> LoganLanguageMap { get; private set; }

        public List<string> SoundTagNames { get; set; }

        public List<string> DeletionWhitelistedObjects { get; private set; }

        public string SoundPath { get; set; }

        public string SoundDefinitionsPath { get; set; }

        public string RalbetroRootPathRelative { get; set; }

        public string RalbetroRootPathAbsolute
        {
            // A null relative path counts as empty and yields RootPath itself. With RootPath
            // "C:\P" and "..\Audio", the result is "C:\Audio".
            get { return Path.GetFullPath(Path.Combine(RootPath, RalbetroRootPathRelative ?? string.Empty)); }
        }

        public string EventsRootWorkUnitName { get; set; }

        public string ActorMixerRootWorkUnitName { get; set; }

        public bool ShouldPreemptivelyCheckoutOnFolderOrConversationChange { get; set; }

        /// <summary>Set by the main window when the user chose to keep the loaded state over changes on disk.</summary>
        public bool ExternalFileChangesWereIgnoredByUser { get; set; }

        /// <summary>
        /// Set for the whole of SaveToFile through a using scope, and released even when a write
        /// throws.
        /// </summary>
        public ScopeFlag FileWritesAreInProgress { get; private set; }

        /// <summary>
        /// Exposes the live list read-only. Changes go through UpdateActors so that the static
        /// actor collections stay in step.
        /// </summary>
        public IEnumerable<Actor> Actors
        {
            get { return actors; }
        }

        /// <summary>
        /// Optional string settings with no element stay null. A repeated language code or column
        /// name keeps the last value, because each one is stored through the indexer.
        /// </summary>
        private void LoadProjectFile(XElement root)
        {
            foreach (var language in root.Elements("Languages").Elements("Language"))
            {
                SupportedLanguages[(string)language.Attribute("code")] = (string)language.Attribute("name");
            }
            // With no DefaultLanguage element, the first code the dictionary enumerates is used.
            // An empty Languages list makes First throw InvalidOperationException.
            DefaultLanguageCode = (string)root.Element("DefaultLanguage") ?? SupportedLanguages.Keys.First();
            ApproveToLanguage = (string)root.Element("ApproveToLanguage") ?? DefaultLanguageCode;
            foreach (var column in root.Elements("CustomColumns").Elements("CustomColumn"))
            {
                string name = (string)column.Attribute("name");
                // The display name falls back to the column name, and the type falls back to the
                // TextBox column type.
                CustomColumns[name] = (string)column.Attribute("displayName") ?? name;
                CustomColumnsTypes[name] = (string)column.Attribute("type") ?? Constants.TextBoxCustomColumnType;
                var values = column.Elements("Value").Select(v => v.Value).ToList();
                // Only columns with at least one Value get an entry, so plain columns have no key
                // here. That is why ProjectFileToXml checks ContainsKey.
                if (values.Any())
                {
                    CustomColumnsEnums[name] = values;
                }
            }
            // Appended to whatever the list already holds, not replaced.
            SoundTagNames.AddRange(root.Elements("SoundTags").Elements("SoundTag").Select(e => e.Value));
            foreach (var language in root.Elements("LoganLanguages").Elements("Language"))
            {
                LoganLanguageMap[(string)language.Attribute("code")] = (string)language.Attribute("name");
            }
            DeletionWhitelistedObjects.AddRange(root.Elements("DeletionWhitelist").Elements("Object").Select(e => e.Value));
            SoundPath = (string)root.Element("SoundPath");
            SoundDefinitionsPath = (string)root.Element("SoundDefinitionsPath");
            RalbetroRootPathRelative = (string)root.Element("RalbetroRootPath");
            EventsRootWorkUnitName = (string)root.Element("EventsRootWorkUnitName");
            ActorMixerRootWorkUnitName = (string)root.Element("ActorMixerRootWorkUnitName");
            // The bool? conversion reads "true" or "false". A missing element defaults to true,
            // and text that is not a boolean throws FormatException.
            ShouldPreemptivelyCheckoutOnFolderOrConversationChange = (bool?)root.Element("PreemptiveCheckout") ?? true;
            // Every child of Actors becomes an Actor whatever its element name. Writing back
            // always uses "Actor" elements.
            actors.AddRange(root.Elements("Actors").Elements().Select(e => new Actor(e)));
            SetActorCollections();
        }

        /// <summary>
        /// Mirrors LoadProjectFile. Null string settings go through AddIfSet so they are left out.
        /// An empty element would read back as an empty string, not as null.
        /// </summary>
        private XElement ProjectFileToXml()
        {
            // CustomColumnsTypes must hold a type for every custom column, which LoadProjectFile
            // always ensures. A null content argument is ignored by XElement, so a column without
            // values gets no Value children.
            var root = new XElement("SweetProject",
                new XElement("DefaultLanguage", DefaultLanguageCode),
                new XElement("ApproveToLanguage", ApproveToLanguage),
                new XElement("Languages", SupportedLanguages.Select(kvp =>
                    new XElement("Language", new XAttribute("code", kvp.Key), new XAttribute("name", kvp.Value)))),
                new XElement("CustomColumns", CustomColumns.Select(kvp =>
                    new XElement("CustomColumn", new XAttribute("name", kvp.Key), new XAttribute("displayName", kvp.Value),
                        new XAttribute("type", CustomColumnsTypes[kvp.Key]),
                        CustomColumnsEnums.ContainsKey(kvp.Key) ? CustomColumnsEnums[kvp.Key].Select(v => new XElement("Value", v)) : null))),
                new XElement("SoundTags", SoundTagNames.Select(t => new XElement("SoundTag", t))),
                new XElement("LoganLanguages", LoganLanguageMap.Select(kvp =>
                    new XElement("Language", new XAttribute("code", kvp.Key), new XAttribute("name", kvp.Value)))),
                new XElement("DeletionWhitelist", DeletionWhitelistedObjects.Select(o => new XElement("Object", o))),
                new XElement("PreemptiveCheckout", ShouldPreemptivelyCheckoutOnFolderOrConversationChange));
            AddIfSet(root, "SoundPath", SoundPath);
            AddIfSet(root, "SoundDefinitionsPath", SoundDefinitionsPath);
            AddIfSet(root, "RalbetroRootPath", RalbetroRootPathRelative);
            AddIfSet(root, "EventsRootWorkUnitName", EventsRootWorkUnitName);
            AddIfSet(root, "ActorMixerRootWorkUnitName", ActorMixerRootWorkUnitName);
            // Each Actor writes its own content through an XmlWriter and is wrapped in an Actor
            // element here. Disposing the writer at the end of the using block completes that
            // content before actorsElement is added to the root.
            var actorsElement = new XElement("Actors");
            using (var writer = actorsElement.CreateWriter())
            {
                foreach (var actor in actors)
                {
                    writer.WriteStartElement("Actor");
                    actor.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
            root.Add(actorsElement);
            return root;
        }

        private static void AddIfSet(XElement root, string name, string value)
        {
            if (value != null)
            {
                root.Add(new XElement(name, value));
            }
        }

        /// <summary>
        /// The tag file lives beside the project file, and without it no tags are loaded. Keys are
        /// stored as written in the file. DeleteFolderRecursively removes entries by the path
        /// GetLogicalPathFromDiskPath produces, so only keys in that form are removed there.
        /// </summary>
        private void LoadFolderTags()
        {
            string path = Path.Combine(RootPath, FileManager.FolderTagFileName);
            if (!File.Exists(path))
            {
                return;
            }
            foreach (var folder in XDocument.Load(path).Root.Elements("Folder"))
            {
                FolderTags[(string)folder.Attribute("path")] = (string)folder.Attribute("tag");
            }
        }

        /// <summary>
        /// Creating the conversations directory first lets a fresh project start with an empty root
        /// folder instead of failing on the directory listing.
        /// </summary>
        private void LoadFoldersAndConversations(ErrorList issues)
        {
            Directory.CreateDirectory(ConversationsFolderPath);
            // Template roots first, so that the folders inside them are recognised while loading.
            var folderPaths = new[] { ConversationsFolderPath }
                .Concat(Directory.GetDirectories(ConversationsFolderPath, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal))
                .ToList();
            // A folder counts as a template root when the template file path built from it exists.
            // Its Template is loaded once here.
            foreach (var folderPath in folderPaths.Where(p => File.Exists(Template.MakeTemplatePathFromFolderPath(p))))
            {
                Templates.Add(new Template(Template.MakeTemplatePathFromFolderPath(folderPath)));
            }
            foreach (var folderPath in folderPaths)
            {
                // When the factory returns null for a folder, it is left out. Its conversations
                // are then skipped too, because the file loop below only walks loaded folders.
                var folder = FolderFactory.LoadFromFolder(this, folderPath, issues);
                if (folder != null)
                {
                    folders.Add(folder);
                    if (folder is TemplateRootFolder)
                    {
                        ((TemplateRootFolder)folder).Template = Templates.First(t => t.FolderPath == folder.FolderPath);
                    }
                }
            }
            foreach (var folder in folders.ToList())
            {
                // Only files directly inside each folder are listed, since subfolders are covered
                // by their own entries. Ordinal sorting keeps the load order stable.
                foreach (var file in Directory.GetFiles(folder.FolderPath).OrderBy(p => p, StringComparer.Ordinal))
                {
                    // Extensions are compared in lower case, so a file whose extension differs
                    // from a registered one only in case still loads. Any other file is ignored.
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    if (!ConversationModelFactory.FileExtensions.Values.Any(e => e.ToLowerInvariant() == extension))
                    {
                        continue;
                    }
                    // Item1 is the conversation type and Item2 the name, both taken from the file
                    // name.
                    var typeAndName = ConversationModelFactory.GetTypeAndNameFromFilename(file);
                    var conversation = ConversationModelFactory.LoadFromFile(file, typeAndName.Item2, this, typeAndName.Item1, issues);
                    if (conversation != null)
                    {
                        // For a folder at "C:\P\conversations\Act1", the Subfolder becomes
                        // "\conversations\Act1".
                        conversation.Subfolder = GetLogicalPath(folder);
                        conversations.Add(conversation);
                    }
                }
            }
            // The characters speaking in the script, for the character lists of the views and plug-ins.
            CharacterCollection.Clear();
            CharacterCollection.AddRange(conversations.SelectMany(c => c.DialogItems).Select(i => i.CharacterName)
                .Where(name => !string.IsNullOrWhiteSpace(name)).Distinct());
        }

        /// <summary>
        /// True when the project file is flagged or any conversation is Modified. The setter
        /// touches only the project flag, so setting false leaves the conversation flags alone.
        /// </summary>
        public bool NeedsToBeSaved
        {
            get { return needsToBeSaved || conversations.Any(c => c.Modified); }
            set { needsToBeSaved = value; }
        }

        /// <summary>The files that would be written by a save.</summary>
        public IEnumerable<string> NeedsToBeSavedPaths
        {
            // An iterator: it is evaluated again on each enumeration, against the current flags.
            get
            {
                if (needsToBeSaved)
                {
                    yield return ScriptPath;
                }
                foreach (var conversation in conversations.Where(c => c.Modified))
                {
                    yield return conversation.FullPath;
                }
            }
        }

        /// <summary>
        /// Writes the project file and every modified conversation, reporting progress on the given item.
        /// </summary>
        public void SaveToFile(ProgressMarshaller progress, int progressId)
        {
            // The using scope keeps the flag set until every write below has finished or thrown.
            using (FileWritesAreInProgress.Set())
            {
                // Taken before any write so that the count used for progress stays fixed through
                // the loop.
                var toSave = conversations.Where(c => c.Modified).ToList();
                // The project file is also written when it is missing on disk, even if it is not
                // flagged, so a new project gets its file.
                if (needsToBeSaved || !File.Exists(ScriptPath))
                {
                    // Captured before the write, because the write creates the file. An existing
                    // file is checked out before it is overwritten, and a new file is added after
                    // it is written.
                    bool existed = File.Exists(ScriptPath);
                    if (existed && FileManager.IsConnected)
                    {
                        FileManager.CheckoutFile(ScriptPath);
                    }
                    new XDocument(new XDeclaration("1.0", "utf-8", null), ProjectFileToXml()).Save(ScriptPath);
                    if (!existed && FileManager.IsConnected)
                    {
                        FileManager.AddFile(ScriptPath);
                    }
                    needsToBeSaved = false;
                }
                for (int i = 0; i < toSave.Count; i++)
                {
                    toSave[i].Save(false);
                    if (progress != null)
                    {
                        // With 4 conversations to save, progress reports 25, 50, 75 and 100.
                        progress.UpdateProgress(progressId, 100f * (i + 1) / toSave.Count);
                    }
                }
                if (progress != null)
                {
                    // Reports 100 even when there was nothing to save and the loop never ran.
                    progress.UpdateProgress(progressId, 100f);
                }
            }
        }

        public Task SaveToFileAsync(ProgressMarshaller progress)
        {
            // The progress item is registered on the calling thread before the save runs on a pool
            // thread. With no progress, the id 0 is passed and never used. Exceptions reach the
            // caller through the returned Task.
            int progressId = progress != null ? progress.AddItem(1) : 0;
            return Task.Run(() => SaveToFile(progress, progressId));
        }

        /// <summary>Project files whose have-revision is behind the depot.</summary>
        public IEnumerable<string> FilesNotSynchedToHeadRevision(ErrorList issues)
        {
            // Depot data for the whole project folder is fetched once. Errors it raised are moved
            // into issues and then discarded from FileManager.
            var batch = FileManager.CollectBatchData(RootPath);
            foreach (string error in FileManager.Errors())
            {
                issues.Add(error);
            }
            FileManager.DiscardErrors();
            // The candidates are the project file, every conversation file, and each folder's
            // properties file that exists on disk.
            var paths = new[] { ScriptPath }.Concat(conversations.Select(c => c.FullPath))
                .Concat(folders.Select(f => Folder.GetFolderPropertiesFilePath(f.FolderPath)).Where(File.Exists));
            // Keeps the paths the depot knows that are not at the head revision. ToList runs every
            // check now, not when the result is enumerated.
            return paths.Where(path => FileManager.FileExistsInPerforceBatch(path, batch)
                && !FileManager.IsSynchedToHeadRevisionBatch(path, batch)).ToList();
        }

        #endregion

        #region Actors

        public Actor FindActorForCharacter(string characterName)
        {
            // Returns the first actor whose Characters contain the name, or null if none does.
            return actors.FirstOrDefault(actor => actor.Characters.Contains(characterName));
        }

        /// <summary>
        /// Fills the actor list and the actor-to-characters map that the views and plug-ins read.
        /// </summary>
        private void SetActorCollections()
        {
            // Both static collections are cleared and refilled. For a repeated actor name, the
            // mapping keeps the later actor's characters, while ActorCollection lists the name
            // twice.
            ConversationModel.ActorCollection.Clear();
            ConversationModel.ActorCollection.AddRange(actors.Select(a => a.Name));
            ConversationModel.ActorVSCharacterMapping.Clear();
            foreach (var actor in actors)
            {
                // ToList stores a new list, so later changes to an actor's Characters do not reach
                // the mapping until this runs again.
                ConversationModel.ActorVSCharacterMapping[actor.Name] = actor.Characters.ToList();
            }
        }

        /// <summary>
        /// Replaces the whole list and flags the project file for saving, since actors are stored
        /// in it.
        /// </summary>
        public void UpdateActors(IEnumerable<Actor> newActors)
        {
            actors.Clear();
            actors.AddRange(newActors);
            SetActorCollections();
            needsToBeSaved = true;
        }

        #endregion

        #region Logical paths

        public string GetLogicalPathFromDiskPath(string diskPath)
        {
            // Trailing separators are removed so that the folder and its path with a trailing '\'
            // map alike.
            string full = Path.GetFullPath(diskPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The conversations prefix is removed by length alone, so the input must lie under
            // ConversationsFolderPath. "C:\P\conversations\Act1\" gives relative "\Act1" and then
            // "\conversations\Act1". The conversations folder itself gives "\conversations".
            string relative = full.Length > ConversationsFolderPath.Length ? full.Substring(ConversationsFolderPath.Length) : string.Empty;
            return LogicalRootPath + relative.Replace(Path.DirectorySeparatorChar, '\\');
        }

        private string GetDiskPathFromLogicalPath(string logicalPath)
        {
            // The logical path must start with "\conversations". "\conversations\Act1\Scene" gives
            // "C:\P\conversations\Act1\Scene", and "\conversations" gives the conversations
            // folder.
            string relative = NormalizeLogicalPath(logicalPath).Substring(LogicalRootPath.Length).TrimStart('\\');
            return relative.Length == 0
                ? ConversationsFolderPath
                : Path.Combine(ConversationsFolderPath, relative.Replace('\\', Path.DirectorySeparatorChar));
        }

        private string NormalizeLogicalPath(string logicalPath)
        {
            // Accepts either an absolute disk path under the conversations folder, which is
            // converted, or a logical path, which only loses its trailing backslashes.
            if (Path.IsPathRooted(logicalPath) && logicalPath.StartsWith(ConversationsFolderPath))
            {
                return GetLogicalPathFromDiskPath(logicalPath);
            }
            return logicalPath.TrimEnd('\\');
        }

        /// <summary>
        /// A solution-explorer node path ("Script\conversations\A") as logical path ("\conversations\A").
        /// </summary>
        public string GetLogicalPathFromTreeNodePath(string treeNodePath)
        {
            // Everything from the first occurrence of "conversations" onward is kept. A node path
            // without that word makes IndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            int index = treeNodePath.IndexOf(ConversationsFolderName, StringComparison.Ordinal);
            return "\\" + treeNodePath.Substring(index).Replace(Path.DirectorySeparatorChar, '\\');
        }

        public string GetLogicalPath(Folder folder)
        {
            return GetLogicalPathFromDiskPath(folder.FolderPath);
        }

        public string GetLogicalPath(ConversationModel conversation)
        {
            // The parent folder's logical path plus the name without extension, for example
            // "\conversations\Act1\Intro".
            return GetLogicalPath(GetParentFolder(conversation)) + "\\" + conversation.Name;
        }

        public string GetLogicalPath(Template template)
        {
            // A template's logical path is that of the folder holding its template file.
            return GetLogicalPathFromDiskPath(Path.GetDirectoryName(template.FullPathToTemplateFile));
        }

        public string GetPathToFolder(Folder folder, bool includeRoot = true)
        {
            string path = GetLogicalPath(folder);
            // Without the root, "\conversations\Act1\Scene" becomes "Act1\Scene", and the root
            // folder becomes an empty string.
            return includeRoot ? path : path.Substring(LogicalRootPath.Length).TrimStart('\\');
        }

        public string GetPathToConversation(ConversationModel conversation)
        {
            return GetLogicalPath(conversation);
        }

        /// <summary>The disk paths of the folder and of every folder below it.</summary>
        public IEnumerable<string> ConstructFolderDiskPaths(Folder folder)
        {
            // Parents come before children, in depth-first order, and the list is built at once.
            return GetChildFoldersRecursive(folder, true).Select(f => f.FolderPath).ToList();
        }

        #endregion

        #region Folders

        public Folder RootFolder
        {
            // Throws InvalidOperationException when no folder was loaded.
            get { return folders.First(); }
        }

        public IEnumerable<Folder> Folders
        {
            get { return folders; }
        }

        public IEnumerable<TemplateRootFolder> TemplateRootFolders
        {
            get { return folders.OfType<TemplateRootFolder>(); }
        }

        public bool HasFolderForLogicalPath(string logicalPath)
        {
            return GetFolderByLogicalPath(logicalPath) != null;
        }

        public Folder GetFolderByLogicalPath(string logicalPath)
        {
            string normalized = NormalizeLogicalPath(logicalPath);
            // Case-insensitive. Every folder's logical path is worked out again on each call.
            return folders.FirstOrDefault(f => string.Equals(GetLogicalPath(f), normalized, StringComparison.OrdinalIgnoreCase));
        }

        public Folder GetFolderByDiskPath(string diskPath)
        {
            string full = Path.GetFullPath(diskPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Both sides are made absolute and lose trailing separators before a case-insensitive
            // comparison.
            return folders.FirstOrDefault(f => string.Equals(Path.GetFullPath(f.FolderPath).TrimEnd(Path.DirectorySeparatorChar), full, StringComparison.OrdinalIgnoreCase));
        }

        public Folder GetFolderByName(string name)
        {
            // Case-sensitive, and the root is skipped. When several folders share a name, the
            // first in list order wins.
            return folders.FirstOrDefault(f => f != RootFolder && f.Name == name);
        }

        public Folder GetParentFolder(Folder folder)
        {
            // The root has no parent, which is also what ends the upward walk in
            // GetParentFoldersRecursive.
            if (folder == RootFolder)
            {
                return null;
            }
            // The parent is the loaded folder at the directory above. The result is null if that
            // directory is not in the list.
            return GetFolderByDiskPath(Path.GetDirectoryName(folder.FolderPath.TrimEnd(Path.DirectorySeparatorChar)));
        }

        public Folder GetParentFolder(ConversationModel conversation)
        {
            return GetFolderByDiskPath(Path.GetDirectoryName(conversation.FullPath));
        }

        public Folder GetParentFolder(IProjectItem item)
        {
            // Anything that is not a Folder is cast to ConversationModel, so any other
            // IProjectItem type throws InvalidCastException.
            return item is Folder ? GetParentFolder((Folder)item) : GetParentFolder((ConversationModel)item);
        }

        /// <summary>The folders from the given one (optionally included) up to the root.</summary>
        public IEnumerable<Folder> GetParentFoldersRecursive(Folder folder, bool includeSelf)
        {
            // Walks upward lazily until GetParentFolder returns null at the root. For Act1\Scene
            // with includeSelf false, it yields Act1 and then the root.
            var current = includeSelf ? folder : GetParentFolder(folder);
            while (current != null)
            {
                yield return current;
                current = GetParentFolder(current);
            }
        }

        public IEnumerable<Folder> GetParentFoldersRecursive(ConversationModel conversation)
        {
            return GetParentFoldersRecursive(GetParentFolder(conversation), true);
        }

        public bool FolderIsDescendedFromFolder(Folder ancestor, Folder folder)
        {
            // The folder itself does not count as its own descendant, because the walk starts at
            // its parent.
            return GetParentFoldersRecursive(folder, false).Contains(ancestor);
        }

        public IEnumerable<Folder> GetChildFolders(Folder folder)
        {
            // Each call scans all folders and works out each one's parent, so the recursive
            // variants repeat that scan for every folder they visit.
            return folders.Where(f => f != RootFolder && GetParentFolder(f) == folder).ToList();
        }

        public IEnumerable<Folder> GetChildFoldersRecursive(Folder folder, bool includeSelf)
        {
            // Pre-order: the folder first, then each child's whole subtree in turn.
            var result = includeSelf ? new List<Folder> { folder } : new List<Folder>();
            foreach (var child in GetChildFolders(folder))
            {
                result.AddRange(GetChildFoldersRecursive(child, true));
            }
            return result;
        }

        public IEnumerable<ConversationModel> GetChildConversations(Folder folder)
        {
            return conversations.Where(c => GetParentFolder(c) == folder).ToList();
        }

        public IEnumerable<ConversationModel> GetChildConversationsRecursive(Folder folder)
        {
            return GetChildFoldersRecursive(folder, true).SelectMany(GetChildConversations).ToList();
        }

        public bool HasChildConversationsRecursive(Folder folder)
        {
            return GetChildConversationsRecursive(folder).Any();
        }

        public IEnumerable<IProjectItem> GetChildProjectItems(Folder folder)
        {
            // Subfolders are listed before conversations.
            return GetChildFolders(folder).Cast<IProjectItem>().Concat(GetChildConversations(folder)).ToList();
        }

        public IEnumerable<IProjectItem> GetChildProjectItemsRecursive(Folder folder)
        {
            // Each folder item is followed by its own contents before its next sibling.
            var result = new List<IProjectItem>();
            foreach (var item in GetChildProjectItems(folder))
            {
                result.Add(item);
                if (item is Folder)
                {
                    result.AddRange(GetChildProjectItemsRecursive((Folder)item));
                }
            }
            return result;
        }

        public Folder CreateNewFolder(Folder parentFolder, string name)
        {
            string path = Path.Combine(parentFolder.FolderPath, name);
            // Creating an existing directory does nothing. The factory's issues go into a local
            // list that is not returned. A null result is returned and not added.
            Directory.CreateDirectory(path);
            var issues = new ErrorList();
            var folder = FolderFactory.LoadFromFolder(this, path, issues);
            if (folder != null)
            {
                folders.Add(folder);
            }
            return folder;
        }

        /// <summary>Deletes the folder, its subfolders and conversations from disk (and depot) and the model.</summary>
        public void DeleteFolderRecursively(Folder folder)
        {
            // Conversations go first, through DeleteConversation, so each one leaves both the disk
            // or depot and the model.
            foreach (var conversation in GetChildConversationsRecursive(folder))
            {
                DeleteConversation(conversation);
            }
            // The reversed pre-order list handles children before their parents. Each folder's
            // properties file is deleted through FileManager, and its entry and tag are dropped
            // from the model.
            foreach (var child in GetChildFoldersRecursive(folder, true).Reverse().ToList())
            {
                string propertiesPath = Folder.GetFolderPropertiesFilePath(child.FolderPath);
                if (File.Exists(propertiesPath))
                {
                    FileManager.DeleteFile(propertiesPath);
                }
                folders.Remove(child);
                FolderTags.Remove(GetLogicalPathFromDiskPath(child.FolderPath));
            }
            // Last, whatever is left of the directory tree is removed from disk.
            if (Directory.Exists(folder.FolderPath))
            {
                Directory.Delete(folder.FolderPath, true);
            }
        }

        #endregion

        #region Templates

        /// <summary>
        /// Filled during loading, with one Template for each template file found under the
        /// conversations folder.
        /// </summary>
        public List<Template> Templates { get; private set; }

        public TemplateRootFolder GetTemplateRootFolder(Template template)
        {
            // Matched by reference to the Template object held by the root folder.
            return TemplateRootFolders.FirstOrDefault(f => f.Template == template);
        }

        public TemplateTargetRootFolder GetTemplateTargetRootFolderOrNull(string logicalPath)
        {
            string normalized = NormalizeLogicalPath(logicalPath);
            return folders.OfType<TemplateTargetRootFolder>().FirstOrDefault(f =>
            {
                string rootPath = GetLogicalPath(f);
                // The appended '\' keeps "\conversations\AB" from matching a root at
                // "\conversations\A". This comparison is case-sensitive, unlike
                // GetFolderByLogicalPath.
                return normalized == rootPath || normalized.StartsWith(rootPath + "\\");
            });
        }

        public TemplateTargetRootFolder GetTemplateTargetRootFolder(ITemplateTargetItem item)
        {
            var folder = item as Folder ?? GetParentFolder((ConversationModel)item);
            // The nearest target root at or above the item. First throws InvalidOperationException
            // when there is none.
            return GetParentFoldersRecursive(folder, true).OfType<TemplateTargetRootFolder>().First();
        }

        /// <summary>
        /// The template of a template item (by its root folder) or of a target item (by its target root).
        /// </summary>
        public Template GetTemplate(IProjectItem item)
        {
            var folder = item as Folder ?? GetParentFolder((ConversationModel)item);
            if (item is ITemplateTargetItem)
            {
                // A target item finds the template whose TargetPaths contain its target root's
                // logical path. Any other item finds the nearest TemplateRootFolder at or above
                // its folder. Either case returns null when nothing matches.
                string targetPath = GetLogicalPath(GetTemplateTargetRootFolder((ITemplateTargetItem)item));
                return Templates.FirstOrDefault(t => t.TargetPaths.Contains(targetPath));
            }
            var root = GetParentFoldersRecursive(folder, true).OfType<TemplateRootFolder>().FirstOrDefault();
            return root == null ? null : root.Template;
        }

        /// <summary>
        /// The template folder a target folder mirrors: the same path below the template root, with
        /// the target root's suffix taken off each name.
        /// </summary>
        public TemplateFolder FindTemplateFolder(TemplateTargetFolder targetFolder)
        {
            // Starts at the template's root folder and descends one level per folder between the
            // target root and the target folder.
            var targetRoot = GetTemplateTargetRootFolder(targetFolder);
            Folder current = GetTemplateRootFolder(GetTemplate(targetFolder));
            // The chain runs top-down, from just below the target root to the target folder. For
            // the target root itself, it is empty and the template root is the candidate.
            var chain = GetParentFoldersRecursive(targetFolder, true).TakeWhile(f => f != targetRoot).Reverse();
            foreach (var targetSub in chain)
            {
                string name = targetRoot.GetChildObjectNameWithFolderSuffixRemoved(targetSub.Name);
                // Each step matches the suffix-stripped target name exactly against the current
                // template folder's children. A miss returns null.
                current = GetChildFolders(current).FirstOrDefault(f => f.Name == name);
                if (current == null)
                {
                    return null;
                }
            }
            return current as TemplateFolder;
        }

        /// <summary>
        /// Makes the folder a target root of the template; the folder is replaced in the script by
        /// its target root form, which is returned.
        /// </summary>
        public TemplateTargetRootFolder SetTemplateLinkage(Template template, Folder folder, ErrorList issues)
        {
            string path = GetLogicalPath(folder);
            if (!template.TargetPaths.Contains(path))
            {
                // A path already listed is not added twice.
                template.TargetPaths.Add(path);
            }
            SaveTemplate(template, issues);
            var targetRootFolder = new TemplateTargetRootFolder(folder.FolderPath, issues);
            // The new object takes the old folder's index, so list order and RootFolder stay the
            // same. Callers must switch to the returned folder. A folder not in the list makes
            // IndexOf return -1, and the assignment throws.
            folders[folders.IndexOf(folder)] = targetRootFolder;
            return targetRootFolder;
        }

        /// <summary>
        /// Unlinks the target root from the template; it is replaced in the script by a plain
        /// folder, which is returned.
        /// </summary>
        public Folder RemoveTemplateLinkage(Template template, TemplateTargetRootFolder folder, ErrorList issues)
        {
            // Removing a path that is not listed changes nothing, but the template is still saved.
            template.TargetPaths.Remove(GetLogicalPath(folder));
            SaveTemplate(template, issues);
            var plainFolder = new Folder(folder.FolderPath, issues);
            folders[folders.IndexOf(folder)] = plainFolder;
            return plainFolder;
        }

        private static void SaveTemplate(Template template, ErrorList issues)
        {
            // The template file is checked out before writing when source control is connected. A
            // failed Save is reported in issues, not thrown.
            if (FileManager.IsConnected)
            {
                FileManager.CheckoutFile(template.FullPathToTemplateFile);
            }
            if (!template.Save())
            {
                issues.Add("Unable to save " + template.FullPathToTemplateFile);
            }
        }

        #endregion

        #region Conversations

        public IEnumerable<ConversationModel> Conversations
        {
            get { return conversations; }
        }

        public ConversationModel this[int index]
        {
            // Indexes the list in load order, followed by conversations added since.
            get { return conversations[index]; }
        }

        public int ConversationCount
        {
            get { return conversations.Count; }
        }

        public bool ConversationExists(string name)
        {
            // Names are compared across the whole project, ignoring case, not only within one
            // folder.
            return conversations.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Makes a new empty conversation in the folder at the logical path and writes it. Returns
        /// null when a conversation of that name exists already.
        /// </summary>
        public ConversationModel AddNewConversation(string name, string logicalFolderPath, ConversationModel.ConversationTypeEnum type)
        {
            if (ConversationExists(name))
            {
                return null;
            }
            // The folder must exist. With no match, folder is null and GetLogicalPath throws on
            // it.
            var folder = GetFolderByLogicalPath(logicalFolderPath);
            ConversationModel conversation;
            // The folder's class picks the conversation class: template folders get template
            // conversations, target folders get target conversations, and others get plain ones.
            if (folder is TemplateFolder)
            {
                conversation = new TemplateConversationModel(name, type);
            }
            else if (folder is TemplateTargetFolder)
            {
                conversation = new TemplateTargetConversationModel(name, type);
            }
            else
            {
                conversation = new ConversationModel(name, type);
            }
            conversation.ParentScript = this;
            conversation.Subfolder = GetLogicalPath(folder);
            // The file is named after the conversation, with the extension registered for its
            // type, inside the folder's directory.
            conversation.FullPath = Path.Combine(folder.FolderPath, name + ConversationModelFactory.FileExtensions[type]);
            // Written to disk before it joins the list.
            conversation.Save(true);
            conversations.Add(conversation);
            return conversation;
        }

        public void DeleteConversation(ConversationModel conversation)
        {
            if (File.Exists(conversation.FullPath))
            {
                // When connected, the file is deleted through FileManager first. If that is not
                // possible or returns false, it is deleted directly from disk.
                if (!FileManager.IsConnected || !FileManager.DeleteFile(conversation.FullPath))
                {
                    File.Delete(conversation.FullPath);
                }
            }
            // Removed from the model even when the file was already gone.
            conversations.Remove(conversation);
        }

        #endregion
    }
}
