/*
 * Keeps four in-memory lists of entity list items, indexed 0 to 3. They are filled from scene
 * entities, from clones of other items or from an XML file, and emptied wholesale, by item or by
 * error flag. Each change to a list's contents raises ListChanged with its index, while
 * ListUpdated re-announces every list after a main scene load. The constructor registers one
 * SelectionManager context per list, and SetSelection pushes the chosen items, and their entities
 * in the current scene, into it.
 */
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RENNOTIX.Editor.EntityListModel
{
    /// <summary>
    /// Holds the entity lists shown by the entity list windows, one selection context per list.
    /// ListChanged tells that the items of a list changed, ListUpdated that the items stay but
    /// their state (e.g. being in the current scene) may have changed.
    /// </summary>
    public sealed class EntityListManager : Singleton<EntityListManager>
    {
        const int LIST_COUNT = 4;

        readonly List<EntityListItem>[] lists = new List<EntityListItem>[LIST_COUNT];
        IDOMService domService;

        public event EntityListEventHandler ListChanged;
        public event EntityListEventHandler ListUpdated;

        private EntityListManager()
        {
            for (int i = 0; i < LIST_COUNT; ++i)
            {
                lists[i] = new List<EntityListItem>();
                Singleton<SelectionManager>.Instance.AddSelectionContext(GetSelectionContextName(i));
            }
        }

        public int ListCount
        {
            get { return LIST_COUNT; }
        }

        private IDOMService DomService
        {
            get
            {
                // The service is fetched on first use, and only then is the scene-load handler
                // attached. Until something reads DomService (IsInCurrentScene, AddEntities,
                // SetSelection), a scene load raises no ListUpdated.
                if (domService == null)
                {
                    domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                    domService.MainSceneLoaded += delegate
                    {
                        // A new scene changes which items IsInCurrentScene accepts but not the
                        // lists' contents, hence ListUpdated rather than ListChanged.
                        for (int i = 0; i < LIST_COUNT; ++i)
                            OnListUpdated(i);
                    };
                }
                return domService;
            }
        }

        public static string GetSelectionContextName(int listIndex)
        {
            return "EntityList" + listIndex;
        }

        public IEnumerable<EntityListItem> GetList(int listIndex)
        {
            return lists[listIndex];
        }

        public bool IsInCurrentScene(EntityListItem item)
        {
            return DomService.CurrentScene != null && item.SceneResourceID == DomService.CurrentSceneResourceID;
        }

        public void SetList(int listIndex, IEnumerable<EntityListItem> items)
        {
            // items is enumerated after the clear, so it can't be a lazy query over this same
            // list; LoadList materialises its items first. The objects are stored as given,
            // whereas AddItemsToList stores clones.
            lists[listIndex].Clear();
            lists[listIndex].AddRange(items);
            OnListChanged(listIndex);
        }

        public void AddItemsToList(int listIndex, IEnumerable<EntityListItem> items)
        {
            lists[listIndex].AddRange(items.Select(item => item.Clone()));
            OnListChanged(listIndex);
        }

        public void AddEntity(int listIndex, EntityReference reference)
        {
            AddEntities(listIndex, new[] { reference });
        }

        public void AddEntities(int listIndex, IEnumerable<EntityReference> references)
        {
            Scene scene = DomService.CurrentScene;
            // With no open scene nothing is added and no ListChanged is raised; FindEntity results
            // go through ExceptNull before items are built.
            if (scene != null)
                AddEntities(listIndex, references.Select(scene.FindEntity).ExceptNull());
        }

        public void AddEntities(int listIndex, IEnumerable<Entity> entities)
        {
            // There is no duplicate check, so adding an entity twice gives two items, and
            // ListChanged fires even for an empty sequence.
            lists[listIndex].AddRange(entities.Select(entity => new EntityListItem(entity)));
            OnListChanged(listIndex);
        }

        public void Clear(int listIndex)
        {
            lists[listIndex].Clear();
            OnListChanged(listIndex);
        }

        public void RemoveErrors(int listIndex)
        {
            if (lists[listIndex].RemoveAll(item => item.HasErrors) > 0)
                OnListChanged(listIndex);
        }

        public void RemoveItems(IEnumerable<EntityListItem> items)
        {
            // The set turns each membership test in RemoveAll into a hash lookup. The items are
            // taken out of all four lists, and only lists that lost something raise ListChanged.
            var toRemove = new HashSet<EntityListItem>(items);
            for (int i = 0; i < LIST_COUNT; ++i)
            {
                if (lists[i].RemoveAll(toRemove.Contains) > 0)
                    OnListChanged(i);
            }
        }

        /// <summary>
        /// Selects the items in the list's selection context, together with those of their
        /// entities that are found in the current scene.
        /// </summary>
        public void SetSelection(int listIndex, IEnumerable<EntityListItem> items)
        {
            // Materialised so items is enumerated once, though it feeds both the entity lookup and
            // the selection.
            var selected = items.ToList();
            string contextName = GetSelectionContextName(listIndex);
            Scene scene = DomService.CurrentScene;
            var entities = scene == null
                ? new List<Entity>()
                : selected.Where(IsInCurrentScene).Select(item => scene.FindEntity(item.EntityID)).ExceptNull().ToList();

            // Both calls go to the list's context, items first and entities second; entities is
            // empty when no scene is open or no selected item belongs to it.
            Singleton<SelectionManager>.Instance.SetSelection(contextName, selected);
            Singleton<SelectionManager>.Instance.SetSelection(contextName, entities);
        }

        public void SaveList(int listIndex, string fileName)
        {
            // A null path, comments or errors value is written as an empty attribute, so it comes
            // back from LoadList as an empty string, not null.
            new XDocument(new XElement("EntityList",
                lists[listIndex].Select(item => new XElement("Item",
                    new XAttribute("EntityID", item.EntityID.ToString()),
                    new XAttribute("Path", item.EntityPath ?? ""),
                    new XAttribute("Type", item.TypeResourceID.ToString()),
                    new XAttribute("Scene", item.SceneResourceID.ToString()),
                    new XAttribute("StoredIn", item.StoredInResourceID.ToString()),
                    new XAttribute("Comments", item.Comments ?? ""),
                    new XAttribute("Errors", item.Errors ?? ""))))).Save(fileName);
        }

        public void LoadList(int listIndex, string fileName)
        {
            // The string cast of a missing attribute gives null, which is passed as is to the
            // EntityID and ResourceID constructors; ToList runs every constructor before SetList
            // clears the target list.
            var items = XDocument.Load(fileName).Root.Elements("Item").Select(element => new EntityListItem(
                new EntityID((string)element.Attribute("EntityID")),
                (string)element.Attribute("Path"),
                new ResourceID((string)element.Attribute("Type")),
                new ResourceID((string)element.Attribute("Scene")),
                new ResourceID((string)element.Attribute("StoredIn")),
                (string)element.Attribute("Comments"),
                (string)element.Attribute("Errors"),
                null)).ToList();
            SetList(listIndex, items);
        }

        private void OnListChanged(int listIndex)
        {
            var handler = ListChanged;
            if (handler != null)
                handler(listIndex);
        }

        private void OnListUpdated(int listIndex)
        {
            var handler = ListUpdated;
            if (handler != null)
                handler(listIndex);
        }
    }
}
