/*
 * Represents one project folder. Its settings are read from the properties file when the object is
 * constructed and written back by Save. Load and ToXml mirror each other element by element, and a
 * Version attribute turns away files from newer models. The audio-project getters resolve the
 * stored GUIDs to containers and events in a RalbetroDatabase the caller passes in, returning null
 * when a GUID is unset. The lock state and the naming helpers live in memory only and are not
 * saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// A folder of the project on disk. Its settings (audio-project objects, sound definitions,
    /// implemented character classes) live in a properties file inside the folder.
    /// </summary>
    public class Folder : IProjectItem, ILockable, ISoundDefinitionsOverrideParent
    {
        public const string FolderPropertiesFileName = "folder.sweetFolder";
        /// <summary>
        /// Load refuses files with a higher Version, and ToXml stamps this value.
        /// </summary>
        public const int XmlModelVersion = 1;

        /// <summary>
        /// Read-only: Load fills these instances in place instead of replacing them.
        /// </summary>
        private readonly OptionalRalbetroObject ralbetroActorMixer = new OptionalRalbetroObject();
        private readonly OptionalRalbetroObject ralbetroPlayEvent = new OptionalRalbetroObject();
        /// <summary>
        /// Null means unlocked.
        /// </summary>
        private string reasonForLock;

        /// <summary>
        /// Defaults are set before Load, so a missing properties file leaves virtual-folder
        /// container types and empty class lists. A malformed file throws out of the constructor.
        /// </summary>
        public Folder(string folderPath, ErrorList issues)
        {
            FolderPath = folderPath;
            ImplementsCharacterClasses = new List<string>();
            validCharacterClasses = new List<string>();
            RalbetroActorMixerContainerType = ContainerType.VirtualFolder;
            RalbetroEventsContainerType = ContainerType.VirtualFolder;
            string propertiesPath = GetFolderPropertiesFilePath(folderPath);
            if (File.Exists(propertiesPath))
            {
                Load(XDocument.Load(propertiesPath).Root);
            }
        }

        public static IEnumerable<ContainerType> FolderObjectTypes
        {
            // A new array is created on every read.
            get { return new[] { ContainerType.VirtualFolder, ContainerType.WorkUnit }; }
        }

        /// <summary>
        /// Example: a WorkUnit under a VirtualFolder gives false, while a VirtualFolder under
        /// either type gives true.
        /// </summary>
        public static bool FolderObjectTypeIsPermittedAsChild(ContainerType parentType, ContainerType type)
        {
            // A work unit may hold virtual folders and further work units; a virtual folder only
            // virtual folders.
            return parentType == ContainerType.WorkUnit || type == ContainerType.VirtualFolder;
        }

        public static string GetFolderPropertiesFilePath(string folderPath)
        {
            return Path.Combine(folderPath, FolderPropertiesFileName);
        }

        public string FolderPath { get; set; }

        public string Name
        {
            // Trailing separators are trimmed first, so C:\proj\Town\ still gives Town.
            get { return Path.GetFileName(FolderPath.TrimEnd('\\', '/')); }
        }

        public void Rename(string newName)
        {
            // Keeps the parent directory and swaps the last component; only FolderPath changes,
            // and nothing is moved on disk.
            FolderPath = Path.Combine(Path.GetDirectoryName(FolderPath.TrimEnd('\\', '/')), newName);
        }

        public bool HasSoundDefinitions { get; set; }

        public string FallbackSoundDefinitionName { get; set; }

        /// <summary>
        /// The template character classes a template target root folder implements.
        /// </summary>
        public IEnumerable<string> ImplementsCharacterClasses { get; set; }

        /// <summary>
        /// The character classes a template subfolder is made for (empty: all).
        /// </summary>
        protected IEnumerable<string> validCharacterClasses;

        /// <summary>
        /// Child objects of a folder carry the folder name as suffix ("Intro" in "Town" is "Intro_Town").
        /// </summary>
        public string GetChildObjectNameWithFolderSuffixAppended(string name)
        {
            return name + "_" + Name;
        }

        /// <summary>
        /// First tries to strip _ plus Name, then a bare Name. In Town, both Intro_Town and
        /// IntroTown give Intro, and any other name comes back unchanged. Matching is
        /// case-sensitive.
        /// </summary>
        public string GetChildObjectNameWithFolderSuffixRemoved(string name)
        {
            string suffix = "_" + Name;
            if (name.EndsWith(suffix))
            {
                return name.Substring(0, name.Length - suffix.Length);
            }
            return name.EndsWith(Name) ? name.Substring(0, name.Length - Name.Length) : name;
        }

        public bool GetSoundDefinitionsShouldFallback(ScriptModel script)
        {
            // True whenever a fallback name is set, including an empty one.
            return FallbackSoundDefinitionName != null;
        }

        #region Locking

        public bool IsLocked
        {
            get { return reasonForLock != null; }
        }

        public string ReasonForLock
        {
            get { return reasonForLock; }
        }

        public void Lock(string reason)
        {
            // A null reason is stored as an empty string, so the folder still counts as locked.
            reasonForLock = reason ?? string.Empty;
        }

        public void Unlock()
        {
            reasonForLock = null;
        }

        #endregion

        #region Ralbetro

        /// <summary>
        /// The optional actor-mixer of this folder; conversations of the folder go inside it.
        /// </summary>
        public OptionalRalbetroObject RalbetroActorMixer
        {
            get { return ralbetroActorMixer; }
        }

        public OptionalRalbetroObject RalbetroPlayEvent
        {
            get { return ralbetroPlayEvent; }
        }

        /// <summary>
        /// Null until the folder is linked to a container; the lookups below then return null.
        /// </summary>
        public Guid? RalbetroActorMixerContainerGuid { get; set; }

        public ContainerType RalbetroActorMixerContainerType { get; set; }

        public Guid? RalbetroEventsContainerGuid { get; set; }

        public ContainerType RalbetroEventsContainerType { get; set; }

        /// <summary>
        /// The folder's own container in the actor-mixer hierarchy, above its optional actor-mixer.
        /// </summary>
        public RalbetroContainer GetRalbetroActorMixerContainerHighestLevel(RalbetroDatabase database)
        {
            if (RalbetroActorMixerContainerGuid == null)
            {
                return null;
            }
            // The as-cast gives null when the item is missing or is not a container.
            return database.ActorMixerHierarchy.GetItem(RalbetroActorMixerContainerGuid.Value) as RalbetroContainer;
        }

        /// <summary>
        /// Where the conversation objects of this folder go: the actor-mixer when there is one,
        /// else the folder's container.
        /// </summary>
        public RalbetroContainer GetRalbetroActorMixerContainerForConversationObjects(RalbetroDatabase database)
        {
            // Falls back to the folder's own container both when no mixer GUID is set and when
            // that GUID no longer resolves to a container.
            if (RalbetroActorMixer.Guid != null)
            {
                var mixer = database.ActorMixerHierarchy.GetItem(RalbetroActorMixer.Guid.Value) as RalbetroContainer;
                if (mixer != null)
                {
                    return mixer;
                }
            }
            return GetRalbetroActorMixerContainerHighestLevel(database);
        }

        public RalbetroContainer GetRalbetroEventsContainer(RalbetroDatabase database)
        {
            if (RalbetroEventsContainerGuid == null)
            {
                return null;
            }
            return database.Events.GetItem(RalbetroEventsContainerGuid.Value) as RalbetroContainer;
        }

        public Event GetRalbetroPlayEvent(RalbetroDatabase database)
        {
            if (RalbetroPlayEvent.Guid == null)
            {
                return null;
            }
            // As with the containers, a missing item or one that is not an Event gives null.
            return database.Events.GetItem(RalbetroPlayEvent.Guid.Value) as Event;
        }

        public RalbetroContainer GetRalbetroPlayEventTarget(RalbetroDatabase database)
        {
            // Play events target the same container that the conversation objects use.
            return GetRalbetroActorMixerContainerForConversationObjects(database);
        }

        #endregion

        #region Load and save

        private void Load(XElement root)
        {
            // A missing Version attribute reads as 0 and is accepted. A non-numeric value throws,
            // as does a version above XmlModelVersion, such as 2.
            int version = 0;
            var versionAttribute = root.Attribute("Version");
            if (versionAttribute != null && !int.TryParse(versionAttribute.Value, out version))
            {
                throw new InvalidDataException("Unable to parse version number");
            }
            if (version > XmlModelVersion)
            {
                throw new Utilities.XmlModelVersionTooNewException(string.Format(
                    "Folder version {0} is too new (we only know up to version {1})", version, XmlModelVersion));
            }
            // Values read directly replace the defaults: a missing HasSoundDefinitions becomes
            // false, a missing fallback name null, and missing class lists empty.
            HasSoundDefinitions = (bool?)root.Element("HasSoundDefinitions") ?? false;
            FallbackSoundDefinitionName = (string)root.Element("FallbackSoundDefinitionName");
            ImplementsCharacterClasses = root.Elements("ImplementsCharacterClass").Select(e => e.Value).ToList();
            validCharacterClasses = root.Elements("ValidCharacterClass").Select(e => e.Value).ToList();
            RalbetroActorMixerContainerGuid = Utilities.ReadNullableGuidFromElement(root.Element("RalbetroActorMixerContainerGuid"));
            RalbetroEventsContainerGuid = Utilities.ReadNullableGuidFromElement(root.Element("RalbetroEventsContainerGuid"));
            var type = (string)root.Element("RalbetroActorMixerContainerType");
            // Container types are overwritten only when their element is present; Enum.Parse
            // throws on a name that ContainerType does not define.
            if (type != null)
            {
                RalbetroActorMixerContainerType = (ContainerType)Enum.Parse(typeof(ContainerType), type);
            }
            type = (string)root.Element("RalbetroEventsContainerType");
            if (type != null)
            {
                RalbetroEventsContainerType = (ContainerType)Enum.Parse(typeof(ContainerType), type);
            }
            var mixer = root.Element("RalbetroActorMixer");
            if (mixer != null)
            {
                // Serialize's output sits one level down, inside the wrapper element that ToXml
                // writes.
                ralbetroActorMixer.Deserialize(mixer.Element("OptionalRalbetroObject"));
            }
            var playEvent = root.Element("RalbetroPlayEvent");
            if (playEvent != null)
            {
                ralbetroPlayEvent.Deserialize(playEvent.Element("OptionalRalbetroObject"));
            }
        }

        private XElement ToXml()
        {
            // HasSoundDefinitions and both container types are always written. Optional values are
            // written only when set, and Load reads their absence back as null or empty.
            var root = new XElement("Folder", new XAttribute("Version", XmlModelVersion),
                new XElement("HasSoundDefinitions", HasSoundDefinitions),
                new XElement("RalbetroActorMixerContainerType", RalbetroActorMixerContainerType.ToString()),
                new XElement("RalbetroEventsContainerType", RalbetroEventsContainerType.ToString()));
            if (FallbackSoundDefinitionName != null)
            {
                root.Add(new XElement("FallbackSoundDefinitionName", FallbackSoundDefinitionName));
            }
            // One repeated element per class, matching Load's Elements query.
            foreach (var characterClass in ImplementsCharacterClasses)
            {
                root.Add(new XElement("ImplementsCharacterClass", characterClass));
            }
            foreach (var characterClass in validCharacterClasses)
            {
                root.Add(new XElement("ValidCharacterClass", characterClass));
            }
            if (RalbetroActorMixerContainerGuid != null)
            {
                root.Add(new XElement("RalbetroActorMixerContainerGuid", RalbetroActorMixerContainerGuid.Value));
            }
            if (RalbetroEventsContainerGuid != null)
            {
                root.Add(new XElement("RalbetroEventsContainerGuid", RalbetroEventsContainerGuid.Value));
            }
            root.Add(new XElement("RalbetroActorMixer", ralbetroActorMixer.Serialize()));
            root.Add(new XElement("RalbetroPlayEvent", ralbetroPlayEvent.Serialize()));
            return root;
        }

        /// <summary>
        /// Writes the folder properties file (checked out or added when source control is up).
        /// </summary>
        public void Save()
        {
            // Checking out before the write opens the existing file for edit, and adding after the
            // write needs the file to exist. Offline, neither call is made.
            string path = GetFolderPropertiesFilePath(FolderPath);
            bool existed = File.Exists(path);
            if (existed && FileManager.IsConnected)
            {
                FileManager.CheckoutFile(path);
            }
            // Creates the folder if it does not exist on disk yet.
            Directory.CreateDirectory(FolderPath);
            // Overwrites the whole file and writes a UTF-8 XML declaration.
            new XDocument(new XDeclaration("1.0", "utf-8", null), ToXml()).Save(path);
            if (!existed && FileManager.IsConnected)
            {
                FileManager.AddFile(path);
            }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
