/*
 * Models one conversation: an ordered list of dialog items, conversation-level settings and links
 * to audio-project objects, with XML load and save and a Modified flag that views watch. Items
 * join through Attach, which takes ownership, settles human-readable id clashes and hooks the
 * item's change event, so any edit other than selection marks the conversation modified.
 * InsertDialogItem and DeleteDialogItem also raise insert and delete events. Load checks the
 * Version attribute, passes the XML through the upgrade manager, then builds items without raising
 * events. Cut and paste push their own undo commands; other edits are pushed by callers through
 * PushCommand.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    using RENNOTIX.Apps.Sweet.SweetDLL.Core.ConversationModelUpgrader;
    using RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// One Sweet conversation (a .sweetDialog / .sweetMenuText file): its dialog items, its place in
    /// the script and the audio-project objects it is bound to; edits go through an undo stack.
    /// </summary>
    public class ConversationModel : IProjectItem, ILockable, ISoundDefinitionsOverrideParent
    {
        /// <summary>
        /// Dialog is a second name for the Conversation value, so the two compare equal.
        /// </summary>
        public enum ConversationTypeEnum
        {
            Conversation,
            MenuText,
            Script,
            LocExport,
            Dialog = Conversation
        }

        /// <summary>
        /// Load refuses files with a higher Version, and ToXml always writes this number.
        /// </summary>
        public const int XmlModelVersion = 7;

        private static readonly ContainerType[] conversationObjectTypes = new[]
        {
            ContainerType.RandomContainer,
            ContainerType.SequenceContainer,
            ContainerType.SwitchContainer,
            ContainerType.VirtualFolder
        };

        /// <summary>
        /// Static, so one clipboard serves all conversations, and an item cut in one can be pasted
        /// in another. It holds a copy, never a live item.
        /// </summary>
        private static DialogItemModel dialogItemInClipboard;

        /// <summary>
        /// Kept in script order; cut and paste commands and the views address items by their index
        /// here.
        /// </summary>
        private readonly List<DialogItemModel> dialogItems = new List<DialogItemModel>();
        private readonly CommandStack commandStack = new CommandStack();
        private readonly OptionalRalbetroObject ralbetroPlayEvent = new OptionalRalbetroObject();
        private string name;
        private bool modified;
        /// <summary>
        /// Null means unlocked; any other value, even an empty string, means locked.
        /// </summary>
        private string reasonForLock;

        public event EventHandler ConversationChanged;
        public event EventHandler ConversationResetChanged;
        public event EventHandler<DialogItemModel> DialogItemInserted;
        public event EventHandler<DialogItemModel> DialogItemDeleted;

        public ConversationModel(string name, ConversationTypeEnum type)
        {
            this.name = name;
            ConversationType = type;
            TagName = name;
            UniqueId = Guid.NewGuid();
            RalbetroActorMixerContainerType = ContainerType.RandomContainer;
            // Any change to the play event marks the conversation modified.
            ralbetroPlayEvent.Modified += (s, e) => Modified = true;
        }

        public ConversationModel(string name, ConversationTypeEnum type, XDocument document, ErrorList issues, bool repairEmptySoundTag)
            : this(name, type)
        {
            Load(document.Root, issues, repairEmptySoundTag);
            // The field is cleared directly, so a freshly loaded conversation starts unmodified
            // without raising ConversationResetChanged, whatever the load flagged.
            modified = false;
        }

        #region Static

        public static Dictionary<string, List<string>> ActorVSCharacterMapping = new Dictionary<string, List<string>>();
        public static List<string> ActorCollection = new List<string>();
        public static List<string> CharacterCollection = new List<string>();

        public static IEnumerable<ContainerType> ConversationObjectTypes
        {
            get { return conversationObjectTypes; }
        }

        /// <summary>
        /// Virtual folders only hang under work units, actor-mixers and other virtual folders;
        /// containers hang under anything but sounds and events.
        /// </summary>
        public static bool ConversationObjectTypeIsPermittedAsChild(ContainerType parentType, ContainerType type)
        {
            // A virtual folder may go under an actor-mixer but not under a random container; a
            // random container may go under a virtual folder but not under a sound.
            if (type == ContainerType.VirtualFolder)
            {
                return parentType == ContainerType.WorkUnit || parentType == ContainerType.ActorMixer
                    || parentType == ContainerType.VirtualFolder;
            }
            return parentType != ContainerType.Sound && parentType != ContainerType.Event;
        }

        public static bool IsClipboardEmpty
        {
            get { return dialogItemInClipboard == null; }
        }

        #endregion

        #region Identity and place

        public string Name
        {
            get { return name; }
        }

        public string TagName { get; set; }

        public Guid UniqueId { get; set; }

        public ConversationTypeEnum ConversationType { get; private set; }

        /// <summary>
        /// The conversation type as its parameters and icons know it.
        /// </summary>
        public string ConversationTypeKey
        {
            get { return GetConversationTypeKey(ConversationType); }
        }

        /// <summary>
        /// The name a type is declared under, as the project tree's "Add New Conversation" menu
        /// offers it.
        /// </summary>
        public static string GetConversationTypeKey(ConversationTypeEnum type)
        {
            // Only MenuText differs from its enum name, becoming "Menu Text" with a space; Script
            // stays "Script".
            return type == ConversationTypeEnum.MenuText ? "Menu Text" : type.ToString();
        }

        public string FullPath { get; set; }

        /// <summary>
        /// Logical folder of the conversation, e.g. \conversations\Chapter1.
        /// </summary>
        public string Subfolder { get; set; }

        public string SubfolderRelativeToConversations
        {
            get
            {
                // A null subfolder counts as empty. "\Conversations\Chapter1\" loses the root
                // (matched ignoring case) and its outer slashes and becomes "Chapter1".
                string subfolder = Subfolder ?? string.Empty;
                const string root = "\\conversations";
                if (subfolder.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    subfolder = subfolder.Substring(root.Length);
                }
                return subfolder.Trim('\\');
            }
        }

        public ScriptModel ParentScript { get; set; }

        /// <summary>
        /// The parameters declared for the conversation's type, shared by all conversations of it.
        /// </summary>
        public ConversationParameters Parameters
        {
            get
            {
                // The new object is not kept here; the lookup below relies on its constructor
                // having registered it under the key. The entry is made once per type and then
                // shared.
                if (!ConversationParameters.DeclaredConversationType.ContainsKey(ConversationTypeKey))
                {
                    new ConversationParameters(ConversationTypeKey, ParentScript);
                }
                return ConversationParameters.DeclaredConversationType[ConversationTypeKey];
            }
        }

        public void Rename(string newName)
        {
            // With the same name, nothing changes and the conversation is not marked modified.
            if (newName == name)
            {
                return;
            }
            if (!string.IsNullOrEmpty(FullPath))
            {
                // Keeps folder and extension, so "d\Old.sweetDialog" becomes "d\New.sweetDialog".
                string newPath = Path.Combine(Path.GetDirectoryName(FullPath), newName + Path.GetExtension(FullPath));
                // When no file exists yet, only the stored path changes. With source control
                // connected, the move goes through FileManager.
                if (File.Exists(FullPath))
                {
                    if (FileManager.IsConnected)
                    {
                        FileManager.MoveFile(FullPath, newPath);
                    }
                    else
                    {
                        File.Move(FullPath, newPath);
                    }
                }
                FullPath = newPath;
            }
            // TagName follows the name only while it still equals it; a custom tag is kept.
            if (TagName == name)
            {
                TagName = newName;
            }
            name = newName;
            Modified = true;
        }

        #endregion

        #region State

        public bool Modified
        {
            get { return modified; }
            set
            {
                modified = value;
                if (!NoUpdate)
                {
                    // Every assignment raises an event, even when the value does not change: true
                    // raises ConversationChanged and false raises ConversationResetChanged.
                    // NoUpdate silences both, but the flag is still stored.
                    var handler = value ? ConversationChanged : ConversationResetChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// While set, changes mark the conversation modified without telling the views.
        /// </summary>
        public bool NoUpdate { get; set; }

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
            // A null reason is stored as an empty string, so the conversation still counts as
            // locked.
            reasonForLock = reason ?? string.Empty;
        }

        public void Unlock()
        {
            reasonForLock = null;
        }

        #endregion

        #region Dialog items

        public IEnumerable<DialogItemModel> DialogItems
        {
            get { return dialogItems; }
        }

        public int DialogItemCount
        {
            get { return dialogItems.Count; }
        }

        public DialogItemModel this[int index]
        {
            get { return dialogItems[index]; }
        }

        public int GetIndexOfDialogItem(DialogItemModel dialogItem)
        {
            return dialogItems.IndexOf(dialogItem);
        }

        public DialogItemModel AddNewDialogItem(bool raiseEvents)
        {
            var dialogItem = new DialogItemModel();
            // Without events, the item is attached silently: Modified is not set and
            // DialogItemInserted is not raised.
            if (raiseEvents)
            {
                InsertDialogItem(dialogItems.Count, dialogItem);
            }
            else
            {
                Attach(dialogItem, dialogItems.Count);
            }
            return dialogItem;
        }

        public void InsertDialogItem(int index, DialogItemModel dialogItem)
        {
            // An index out of range appends, so -1 and Count+3 both go to the end.
            if (index < 0 || index > dialogItems.Count)
            {
                index = dialogItems.Count;
            }
            Attach(dialogItem, index);
            Modified = true;
            var handler = DialogItemInserted;
            if (handler != null)
            {
                handler(this, dialogItem);
            }
        }

        public void DeleteDialogItem(int index)
        {
            // An invalid index throws from the list. The removed item is unhooked and its parent
            // cleared, so its later edits no longer mark this conversation modified.
            var dialogItem = dialogItems[index];
            dialogItems.RemoveAt(index);
            dialogItem.DialogItemChanged -= OnDialogItemChanged;
            dialogItem.ParentConversationModel = null;
            Modified = true;
            var handler = DialogItemDeleted;
            if (handler != null)
            {
                handler(this, dialogItem);
            }
        }

        private void Attach(DialogItemModel dialogItem, int index)
        {
            // Clashes are checked only for items not already owned here. A deleted item has no
            // parent, so inserting it again checks again.
            if (dialogItem.ParentConversationModel != this)
            {
                dialogItem.ResolvePotentialHumanReadableIdConflict(this);
            }
            dialogItems.Insert(index, dialogItem);
            dialogItem.ParentConversationModel = this;
            // Removing the handler first keeps it single even when an item is attached again.
            dialogItem.DialogItemChanged -= OnDialogItemChanged;
            dialogItem.DialogItemChanged += OnDialogItemChanged;
        }

        private void OnDialogItemChanged(object sender, EventArgs args)
        {
            var changedArgs = args as DialogItemChangedEventArgs;
            // Selection changes alone do not mark the conversation modified.
            if (changedArgs != null && changedArgs.OnlySelectionChanged)
            {
                return;
            }
            Modified = true;
        }

        /// <summary>
        /// The id itself when no other line of this conversation uses it, else the id with the
        /// first free number appended.
        /// </summary>
        public string FindNonConflictingHumanReadableId(string uniqueHumanReadableId)
        {
            // Ids compare ignoring case, and null ids are left out. With "Start" and "start_2"
            // taken, "Start" gives "Start_3"; numbering begins at 2.
            var used = new HashSet<string>(
                dialogItems.Select(di => di.UniqueHumanReadableId).Where(id => id != null),
                StringComparer.OrdinalIgnoreCase);
            if (!used.Contains(uniqueHumanReadableId))
            {
                return uniqueHumanReadableId;
            }
            for (int i = 2; ; i++)
            {
                string candidate = uniqueHumanReadableId + "_" + i.ToString(CultureInfo.InvariantCulture);
                if (!used.Contains(candidate))
                {
                    return candidate;
                }
            }
        }

        public bool ContainsLinesWithInvalidId(out int invalidIdCount)
        {
            // Items loaded without a UniqueId carry Constants.InvalidId, as Load assigns.
            invalidIdCount = dialogItems.Count(di => di.UniqueId == Constants.InvalidId);
            return invalidIdCount > 0;
        }

        public int WordCount(string languageCode)
        {
            return dialogItems.Sum(di => di.WordCount(languageCode));
        }

        /// <summary>
        /// Translations saved before timestamps existed count as changed now; true when any was.
        /// </summary>
        public bool MarkTranslationsWithoutTimestampsAsDirty()
        {
            bool dirtied = false;
            foreach (var translation in dialogItems.SelectMany(di => di.Translations))
            {
                // Only translations that have text but no timestamp are marked. ToXml later passes
                // its save time to CommitDirtyTranslations.
                if (translation.LastModificationTime == null && translation.ContainsText)
                {
                    translation.MarkDirty();
                    dirtied = true;
                }
            }
            if (dirtied)
            {
                Modified = true;
            }
            return dirtied;
        }

        public void CopyFrom(ConversationModel other)
        {
            // Deleting from the end raises DialogItemDeleted per item, and each copy then goes
            // through InsertDialogItem and raises DialogItemInserted. This conversation's UniqueId
            // and audio guids are kept.
            while (dialogItems.Count > 0)
            {
                DeleteDialogItem(dialogItems.Count - 1);
            }
            foreach (var otherItem in other.DialogItems)
            {
                var copy = new DialogItemModel();
                copy.CopyFrom(otherItem);
                InsertDialogItem(dialogItems.Count, copy);
            }
            // A tag that followed the other conversation's name follows this one's: source "A"
            // tagged "A" gives this "B" the tag "B", while a custom tag is copied as is.
            TagName = other.TagName == other.Name ? Name : other.TagName;
            RalbetroActorMixerContainerType = other.RalbetroActorMixerContainerType;
            // Only whether the play event should exist is copied, not its guid.
            ralbetroPlayEvent.ShouldExist = other.RalbetroPlayEvent.ShouldExist;
            Modified = true;
        }

        public void GenerateNewGuids()
        {
            UniqueId = Guid.NewGuid();
            foreach (var dialogItem in dialogItems)
            {
                dialogItem.GenerateNewGuids();
            }
            // The audio-project guids are set to null, not renewed, so the Get methods below
            // return null until new ones are assigned.
            RalbetroActorMixerContainerGuid = null;
            RalbetroDialogItemEventsFolderGuid = null;
            ralbetroPlayEvent.Guid = null;
            Modified = true;
        }

        #endregion

        #region Clipboard and undo

        private DialogItemModel SelectedDialogItem
        {
            // Only the first selected item is used, even if several are selected.
            get { return dialogItems.FirstOrDefault(di => di.IsSelected); }
        }

        public void CopySelectedDialogItemToClipboard()
        {
            var selected = SelectedDialogItem;
            if (selected == null)
            {
                return;
            }
            dialogItemInClipboard = new DialogItemModel();
            // A copy is stored, so later edits to the item leave the clipboard as it was.
            dialogItemInClipboard.CopyFrom(selected);
        }

        public void CutSelectedDialogItemToClipboard()
        {
            var selected = SelectedDialogItem;
            if (selected == null)
            {
                return;
            }
            CopySelectedDialogItemToClipboard();
            // The index is read before deleting, while the item is still in the list.
            int index = GetIndexOfDialogItem(selected);
            DeleteDialogItem(index);
            PushCommand(new DeleteDialogItemCommand(this, selected, index));
        }

        public void PasteItemBeforeSelectedItem()
        {
            if (IsClipboardEmpty)
            {
                return;
            }
            var selected = SelectedDialogItem;
            // Pastes before the first selected item, or appends when none is selected.
            int index = selected != null ? GetIndexOfDialogItem(selected) : dialogItems.Count;
            var pasted = new DialogItemModel();
            pasted.CopyFrom(dialogItemInClipboard);
            pasted.GenerateNewGuids();
            // Being a new item with no parent, the paste also passes through Attach's
            // human-readable id clash check.
            InsertDialogItem(index, pasted);
            PushCommand(new PasteDialogItemCommand(this, pasted, index));
        }

        public void PushCommand(Command command)
        {
            commandStack.PushCommand(command);
        }

        public void Undo()
        {
            commandStack.Undo();
            // Marks the conversation modified after every undo, even when nothing was undone or
            // the saved state is reached again.
            Modified = true;
        }

        public void Redo()
        {
            commandStack.Redo();
            // Redo likewise always marks it modified.
            Modified = true;
        }

        #endregion

        #region Audio project

        public Guid? RalbetroActorMixerContainerGuid { get; set; }

        public ContainerType RalbetroActorMixerContainerType { get; set; }

        public Guid? RalbetroDialogItemEventsFolderGuid { get; set; }

        public OptionalRalbetroObject RalbetroPlayEvent
        {
            get { return ralbetroPlayEvent; }
        }

        public RalbetroContainer GetRalbetroActorMixerContainer(RalbetroDatabase database)
        {
            if (RalbetroActorMixerContainerGuid == null)
            {
                return null;
            }
            // Null when no guid is stored or the object found is not a RalbetroContainer.
            return database.ActorMixerHierarchy.GetItem(RalbetroActorMixerContainerGuid.Value) as RalbetroContainer;
        }

        public VirtualFolder GetRalbetroDialogItemEventsFolder(RalbetroDatabase database)
        {
            if (RalbetroDialogItemEventsFolderGuid == null)
            {
                return null;
            }
            // Null when no guid is stored or the object found is not a VirtualFolder.
            return database.Events.GetItem(RalbetroDialogItemEventsFolderGuid.Value) as VirtualFolder;
        }

        public Event GetRalbetroPlayEvent(RalbetroDatabase database)
        {
            if (RalbetroPlayEvent.Guid == null)
            {
                return null;
            }
            // Null when the play event has no guid or the object found is not an Event.
            return database.Events.GetItem(RalbetroPlayEvent.Guid.Value) as Event;
        }

        /// <summary>
        /// The conversation's play event plays its actor-mixer container.
        /// </summary>
        public RalbetroContainer GetRalbetroPlayEventTarget(RalbetroDatabase database)
        {
            return GetRalbetroActorMixerContainer(database);
        }

        /// <summary>
        /// Conversations hold no sound definitions of their own (dropped in model version 6), so
        /// they always use their folder's.
        /// </summary>
        public bool GetSoundDefinitionsShouldFallback(ScriptModel script)
        {
            return true;
        }

        #endregion

        #region Load and save

        private void Load(XElement root, ErrorList issues, bool repairEmptySoundTag)
        {
            int version = 0;
            var versionAttribute = root.Attribute("Version");
            // A missing Version attribute counts as version 0; one that does not parse throws.
            if (versionAttribute != null && !int.TryParse(versionAttribute.Value, out version))
            {
                throw new InvalidDataException("Unable to parse version number");
            }
            if (version > XmlModelVersion)
            {
                throw new Utilities.XmlModelVersionTooNewException(string.Format(
                    "Conversation version {0} is too new (we only know up to version {1})", version, XmlModelVersion));
            }
            // The XML passes through the upgrade manager before anything below reads it.
            ConversationModelUpgradeManager.Upgrade(root, name, ConversationType);

            // Missing elements fall back: TagName to the name, and UniqueId to
            // Constants.InvalidId.
            TagName = (string)root.Element("TagName") ?? name;
            var uniqueId = Utilities.ReadNullableGuidFromElement(root.Element("UniqueId"));
            UniqueId = uniqueId ?? Constants.InvalidId;
            var containerType = (string)root.Element("RalbetroActorMixerContainerType");
            if (containerType != null)
            {
                // Enum.Parse is case-sensitive here and throws on an unknown name. When the
                // element is absent, the constructor's RandomContainer stays.
                RalbetroActorMixerContainerType = (ContainerType)Enum.Parse(typeof(ContainerType), containerType);
            }
            RalbetroActorMixerContainerGuid = Utilities.ReadNullableGuidFromElement(root.Element("RalbetroActorMixerContainerGuid"));
            RalbetroDialogItemEventsFolderGuid = Utilities.ReadNullableGuidFromElement(root.Element("RalbetroDialogItemEventsFolderGuid"));
            var playEvent = root.Element("RalbetroPlayEvent");
            // A play event element without its inner OptionalRalbetroObject leaves the default in
            // place.
            if (playEvent != null && playEvent.Element("OptionalRalbetroObject") != null)
            {
                ralbetroPlayEvent.Deserialize(playEvent.Element("OptionalRalbetroObject"));
            }

            foreach (var itemElement in root.Elements("DialogItem"))
            {
                var dialogItem = new DialogItemModel();
                var itemId = Utilities.ReadNullableGuidFromElement(itemElement.Element("UniqueId"));
                dialogItem.UniqueId = itemId ?? Constants.InvalidId;
                dialogItem.Action = (string)itemElement.Element("Action") ?? string.Empty;
                dialogItem.CharacterName = (string)itemElement.Element("CharacterName") ?? string.Empty;
                dialogItem.Parenthetical = (string)itemElement.Element("Parenthetical") ?? string.Empty;
                dialogItem.RalbetroSoundItemGuid = Utilities.ReadNullableGuidFromElement(itemElement.Element("RalbetroSoundItemGuid"));
                var itemPlayEvent = itemElement.Element("RalbetroPlayEvent");
                if (itemPlayEvent != null && itemPlayEvent.Element("OptionalRalbetroObject") != null)
                {
                    dialogItem.RalbetroPlayEvent.Deserialize(itemPlayEvent.Element("OptionalRalbetroObject"));
                }
                foreach (var columnElement in itemElement.Elements("CustomColumn"))
                {
                    dialogItem.AssignCustomColumnValue((string)columnElement.Attribute("name"), columnElement.Value);
                }
                // This only reports. The issue is added when the file held a SoundTag column but
                // its value reads back empty; the line is numbered from 1 because the item is not
                // attached yet.
                if (repairEmptySoundTag && string.IsNullOrEmpty(dialogItem.ObtainCustomColumnValue("SoundTag"))
                    && itemElement.Elements("CustomColumn").Any(c => (string)c.Attribute("name") == "SoundTag"))
                {
                    issues.Add("Conversation " + name + ": empty sound tag removed from line " + (dialogItems.Count + 1));
                }
                // Timestamps are read with RoundtripKind, matching the "o" format ToXml writes; a
                // malformed timestamp throws.
                dialogItem.Translations.AddRange(itemElement.Elements("Translation").Select(t => new DialogItemTranslation(
                    (string)t.Attribute("language"),
                    t.Value,
                    t.Attribute("lastModified") != null
                        ? DateTime.Parse((string)t.Attribute("lastModified"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                        : (DateTime?)null)));
                var humanReadableId = (string)itemElement.Element("UniqueHumanReadableId");
                // Attach is used rather than InsertDialogItem, so loading raises no insert events
                // and does not set Modified.
                Attach(dialogItem, dialogItems.Count);
                // Assigned after Attach, so Attach's clash check runs before the stored id is set;
                // only menu texts keep a stored id.
                if (humanReadableId != null && ConversationType == ConversationTypeEnum.MenuText)
                {
                    dialogItem.UniqueHumanReadableId = humanReadableId;
                }
            }
        }

        protected virtual XElement ToXml()
        {
            // One time for the whole save, so every translation committed here gets the same
            // stamp.
            var utcNow = DateTime.UtcNow;
            var root = new XElement("Conversation", new XAttribute("Version", XmlModelVersion),
                new XElement("TagName", TagName ?? name),
                new XElement("UniqueId", UniqueId));
            // Only plain conversations write the container type; other types load back with the
            // constructor's RandomContainer.
            if (ConversationType == ConversationTypeEnum.Conversation)
            {
                root.Add(new XElement("RalbetroActorMixerContainerType", RalbetroActorMixerContainerType.ToString()));
            }
            if (RalbetroActorMixerContainerGuid != null)
            {
                root.Add(new XElement("RalbetroActorMixerContainerGuid", RalbetroActorMixerContainerGuid.Value));
            }
            if (RalbetroDialogItemEventsFolderGuid != null)
            {
                root.Add(new XElement("RalbetroDialogItemEventsFolderGuid", RalbetroDialogItemEventsFolderGuid.Value));
            }
            root.Add(new XElement("RalbetroPlayEvent", ralbetroPlayEvent.Serialize()));

            foreach (var dialogItem in dialogItems)
            {
                // Commits dirty translations as a side effect of serializing, so SaveToString
                // commits them too.
                dialogItem.Translations.CommitDirtyTranslations(utcNow);
                var itemElement = new XElement("DialogItem",
                    new XElement("UniqueId", dialogItem.UniqueId),
                    new XElement("Action", dialogItem.Action ?? string.Empty),
                    new XElement("CharacterName", dialogItem.CharacterName ?? string.Empty),
                    new XElement("Parenthetical", dialogItem.Parenthetical ?? string.Empty));
                // Only ids the user assigned are written; generated ones are not stored.
                if (ConversationType == ConversationTypeEnum.MenuText && dialogItem.UniqueHumanReadableIdIsUserAssigned)
                {
                    itemElement.Add(new XElement("UniqueHumanReadableId", dialogItem.UniqueHumanReadableId));
                }
                if (dialogItem.RalbetroSoundItemGuid != null)
                {
                    itemElement.Add(new XElement("RalbetroSoundItemGuid", dialogItem.RalbetroSoundItemGuid.Value));
                }
                // Each item writes its play event element whether or not it has a guid, as the
                // conversation does above.
                itemElement.Add(new XElement("RalbetroPlayEvent", dialogItem.RalbetroPlayEvent.Serialize()));
                foreach (var translation in dialogItem.Translations)
                {
                    // A null translation text is written as empty, so it loads back as an empty
                    // string.
                    var translationElement = new XElement("Translation", new XAttribute("language", translation.Language), translation.Text ?? string.Empty);
                    if (translation.LastModificationTime != null)
                    {
                        translationElement.Add(new XAttribute("lastModified",
                            translation.LastModificationTime.Value.ToString("o", CultureInfo.InvariantCulture)));
                    }
                    itemElement.Add(translationElement);
                }
                foreach (var column in dialogItem.CustomColumnValues)
                {
                    itemElement.Add(new XElement("CustomColumn", new XAttribute("name", column.Key), column.Value ?? string.Empty));
                }
                root.Add(itemElement);
            }
            return root;
        }

        public string SaveToString()
        {
            var builder = new StringBuilder();
            // Indented and without an XML declaration, unlike Save, which writes a utf-8
            // declaration.
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                ToXml().Save(writer);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes the conversation to FullPath (checked out first when source control is up);
        /// without force only a modified conversation is written.
        /// </summary>
        public bool Save(bool force)
        {
            // When there is nothing to write, it returns true at once.
            if (!force && !modified)
            {
                return true;
            }
            if (string.IsNullOrEmpty(FullPath))
            {
                throw new InvalidOperationException("Conversation " + name + " has no file path.");
            }
            bool existed = File.Exists(FullPath);
            // An existing file is checked out before it is overwritten; a new one is added to
            // source control only after it exists on disk.
            if (existed && FileManager.IsConnected)
            {
                FileManager.CheckoutFile(FullPath);
            }
            // Creates the folder when missing, so a first save into a new subfolder works.
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
            new XDocument(new XDeclaration("1.0", "utf-8", null), ToXml()).Save(FullPath);
            if (!existed && FileManager.IsConnected)
            {
                FileManager.AddFile(FullPath);
            }
            // Clearing Modified raises ConversationResetChanged unless NoUpdate is set. Failures
            // throw rather than return false.
            Modified = false;
            return true;
        }

        /// <summary>
        /// Reads the conversation's file again, dropping unsaved edits; false when it failed to
        /// load completely.
        /// </summary>
        public bool Reload(ErrorList issues)
        {
            // Success means no issue was added during this reload.
            int issueCount = issues.Count;
            XDocument document;
            try
            {
                document = XDocument.Load(FullPath);
            }
            catch (Exception e)
            {
                issues.Add("Unable to reload conversation " + FullPath + ": " + e.Message);
                // A file that cannot be read leaves the model unchanged.
                return false;
            }
            // NoUpdate only silences the Modified events; each deletion still raises
            // DialogItemDeleted.
            NoUpdate = true;
            while (dialogItems.Count > 0)
            {
                DeleteDialogItem(dialogItems.Count - 1);
            }
            // Reloading always runs with sound-tag repair reporting on.
            Load(document.Root, issues, true);
            NoUpdate = false;
            // Undo history is dropped because its commands refer to the items just replaced.
            commandStack.Clear();
            Modified = false;
            return issues.Count == issueCount;
        }

        #endregion

        public override string ToString()
        {
            return name;
        }
    }
}
