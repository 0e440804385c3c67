/*
 * Loads the work-unit XML files of one directory and keeps every item reachable from the work
 * units of the requested content type in a Guid-keyed dictionary. Items whose exact type is listed
 * at construction are also kept in a name index. The constructor enumerates LoadWorkUnits lazily
 * through RebuildIndex, which walks each work unit breadth-first and registers items through
 * AddItem. AddItem subscribes to rename and save-state events so both indexes and the dirty flag
 * follow later edits. Parent lookup crosses from a nested work unit to the item that references
 * it, and path building, ancestry checks and consistency checks all rely on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    /// <summary>
    /// An ad-hoc collection of ralbetro items, not directly associated with a natural 
    /// ralbetro object. Similar to ReferenceCollectionRalbetroDocument, but providing better indexing.
    /// </summary>
    public class RalbetroItemCollection
    {
        /// <summary>
        /// Backing field for the collection-wide dirty flag; the property setter raises
        /// NeedsToBeSavedChanged only when the value actually flips.
        /// </summary>
        private bool needsToBeSaved;
        public bool NeedsToBeSaved {
            get { return needsToBeSaved; }
            set
            {
                if (value != needsToBeSaved)
                {
                    needsToBeSaved = value;
                    OnNeedsToBeSavedChanged();
                }
            }
        }
        public event EventHandler<NeedsToBeSavedChangedEventArgs> NeedsToBeSavedChanged;
        private void OnNeedsToBeSavedChanged()
        {
            if (NeedsToBeSavedChanged != null)
            {
                NeedsToBeSavedChanged(this, new NeedsToBeSavedChangedEventArgs(needsToBeSaved));
            }
        }
        /// <summary>
        /// Sticky OR: once any work unit reports true the collection stays dirty, and a work unit
        /// reporting false never clears it; only direct assignment (constructor, RemoveAllItems)
        /// sets it back to false.
        /// </summary>
        private void OnSingleWorkUnitNeedsToBeSavedChanged(object sender, NeedsToBeSavedChangedEventArgs args)
        {
            NeedsToBeSaved = NeedsToBeSaved || args.NeedsToBeSaved;
        }
        /// <summary>
        /// Exposes the live dictionary values, so adding or removing items while enumerating this
        /// makes the enumerator throw.
        /// </summary>
        public IEnumerable<RalbetroItem> Index
        {
            get { return items.Values; }
        }

        /// <summary>
        /// The full path for the file this collection is loaded from (if it is stored that way)
        /// </summary>
        public string RootPath { get; private set; }

        /// <summary>
        /// Last path segment of RootPath, e.g. "a/b/Events" gives "Events"; after Reset it is null
        /// because GetFileName(null) returns null.
        /// </summary>
        public string Name { get { return System.IO.Path.GetFileName(RootPath); } }
        public DocumentContentType ContentType { get; private set; }

        /// <summary>
        /// Compared by exact type in ShouldIncludeItemInNameIndex; the constructor replaces this
        /// empty default.
        /// </summary>
        private Type[] typesToIndexByName = new Type[] { };

        private readonly Dictionary<Guid, RalbetroItem> items
            = new Dictionary<Guid, RalbetroItem>();

        /// <summary>
        /// Holds at most one item per name; later items with the same name stay only in items.
        /// </summary>
        private readonly DictionaryLowerCaseStringKeysAccessor<RalbetroNamedItem> indexedItems
            = new DictionaryLowerCaseStringKeysAccessor<RalbetroNamedItem>();

        /// <summary>
        /// Thrown by MemberItemNameChanged when a rename collides with another indexed item's name.
        /// </summary>
        public class DuplicateNameException : Exception
        {
            public RalbetroNamedItem NewObject;
            public RalbetroNamedItem ExistingObject;
        }


        /// <summary>
        /// Order matters: the index is built before the final progress report, and the dirty flag
        /// is cleared last so the freshly loaded collection starts clean whatever events fired
        /// during indexing.
        /// </summary>
        public RalbetroItemCollection(string path, DocumentContentType contentType, Type[] _typesToIndexByName, ProgressMarshaller progress, int progressId)
        {
            typesToIndexByName = _typesToIndexByName;
            RootPath = path;
            ContentType = contentType;
            // LoadWorkUnits is an iterator, so no file is read until RebuildIndex enumerates the
            // result.
            var workUnits = LoadWorkUnits(path, contentType, progress, progressId);
            RebuildIndex(workUnits);
            if (progress != null)
            {
                progress.UpdateProgress(progressId, 1.0f);
            }
            NeedsToBeSaved = false;
        }

        /// <summary>
        /// Only nested work units are checked; each one whose owner has no child with the same Id
        /// is reported through issues, and the method returns false if any was found.
        /// </summary>
        public bool CheckConsistency(ErrorList issues)
        {
            bool healthy = true;

            foreach (RalbetroItem item in items.Values)
            {
                if (item is WorkUnit)
                {
                    WorkUnit workUnit = item as WorkUnit;
                    if (workUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Nested)
                    {
                        WorkUnit refereeWorkUnit = GetReferenceWorkUnit(workUnit);
                        if (refereeWorkUnit == null)
                        {
                            issues.Add("Can't find reference to nested work unit " + GetPathToItem(workUnit) + " - the work unit is disconnected");
                            healthy = false;
                        }
                    }
                }
            }

            return healthy;
        }

        /// <summary>
        /// Recurses through GetParentItem up to a root, then prefixes the collection Name; e.g.
        /// item "Steps" in container "SFX" in standalone work unit "Default" of collection "Hier"
        /// gives "Hier/Default/SFX/Steps".
        /// </summary>
        public string GetPathToItem(RalbetroItem item)
        {
            G2Debug.Assert(HasItem(item), "Item is not in this collection");

            string itemName = "";
            if (item is RalbetroNamedItem)
            {
                itemName = (item as RalbetroNamedItem).Name;
            }
            else
            {
                itemName = "<unnamed>";
            }

            RalbetroContainer parent = GetParentItem(item);
            if (parent != null)
            {
                return GetPathToItem(parent) + "/" + itemName;
            }
            return Name + "/" + itemName;
        }

        public string GetDescriptionOfItem(RalbetroItem item)
        {
            return item.GetType().Name + ":" +GetPathToItem(item) + "{" + item.Id + "}";
        }

        /// <summary>
        /// Standalone work units are roots; reference work units use their own ParentItem; nested
        /// work units borrow the parent of the reference that points at them, so a missing
        /// reference makes them look like roots.
        /// </summary>
        public RalbetroContainer GetParentItem(RalbetroItem item)
        {
            G2Debug.Assert(HasItem(item), "Item is not in this collection");
            if (item is WorkUnit)
            {
                WorkUnit workUnit = item as WorkUnit;

                if (workUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Standalone)
                {
                    return null;
                }
                if (workUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Reference)
                {
                    return workUnit.ParentItem;
                }

                WorkUnit referenceWorkUnit = GetReferenceWorkUnit(workUnit);
                if (referenceWorkUnit == null)
                {
                    return null;
                }

                return referenceWorkUnit.ParentItem;

            }
            return item.ParentItem;
        }

        /// <summary>
        /// The walk starts at child itself, so an item counts as descended from itself; identity is
        /// checked with reference equality, which is why reference work units are ruled out by the
        /// asserts.
        /// </summary>
        public bool ItemIsDescendedFromItem(RalbetroItem child, RalbetroItem possibleAncestor)
        {
            G2Debug.AssertNotNull(GetItem(child.Id), "child is not in this collection");
            G2Debug.AssertNotNull(GetItem(possibleAncestor.Id), "possibleAncestor is not in this collection");
            G2Debug.Assert(!(child is WorkUnit) || !(child as WorkUnit).PersistMode.Equals(WorkUnit.WorkUnitPersistMode.Reference), "This does not work with reference work unit as child");
            G2Debug.Assert(!(possibleAncestor is WorkUnit) || !(possibleAncestor as WorkUnit).PersistMode.Equals(WorkUnit.WorkUnitPersistMode.Reference), "This does not work with reference work unit as possibleAncestor");

            for (RalbetroItem current = child; current != null; current = GetParentItem(current))
            {
                if (current == possibleAncestor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the items are the same or either lies in the other's parent chain.
        /// </summary>
        public bool ItemDescendencyOverlaps(RalbetroItem itemA, RalbetroItem itemB)
        {
            return (ItemIsDescendedFromItem(itemA, itemB) ||
                    ItemIsDescendedFromItem(itemB, itemA));
        }

        /// <summary>
        /// A reference and its nested work unit share the same Id; references are never stored, so
        /// an Id lookup finds only the nested one.
        /// </summary>
        public WorkUnit GetNestedWorkUnit(WorkUnit referenceWorkUnit)
        {
            G2Debug.Assert(referenceWorkUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Reference, "referenceWorkUnit must have PersistMode=Reference");
            WorkUnit result = GetItem(referenceWorkUnit.Id) as WorkUnit;
            if (result != null)
            {
                if (result.PersistMode != WorkUnit.WorkUnitPersistMode.Nested)
                {
                    TraceSink.TraceError("sweet", "Found a work unit " + result + " but it is " + result.PersistMode + " (should be " + WorkUnit.WorkUnitPersistMode.Nested);
                    return null;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Finds the owner by OwnerId, then asks that container for its child with the nested
        /// unit's Id, which is the reference entry.
        /// </summary>
        public WorkUnit GetReferenceWorkUnit(WorkUnit nestedWorkUnit)
        {
            G2Debug.Assert(nestedWorkUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Nested, "nestedWorkUnit must have PersistMode=Nested");
            Guid id = nestedWorkUnit.OwnerId;
            G2Debug.AssertNotNull(id, "Nested work unit must have an owner");

            RalbetroContainer owner = GetItem(id) as RalbetroContainer;
            if (owner != null)
            {
                WorkUnit result = owner.GetChild(nestedWorkUnit.Id) as WorkUnit;
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Completely resets the index
        /// </summary>
        private void RemoveAllItems()
        {
            // Copied to an array because RemoveItem removes entries from items during the loop.
            RalbetroItem[] allItems = items.Values.ToArray();
            foreach (RalbetroItem item in allItems)
            {
                RemoveItem(item);
            }
            // Clears any name entries that RemoveItem left behind, because it only removes an
            // entry that still maps to the removed item.
            indexedItems.Clear();
            NeedsToBeSaved = false;
        }

        /// <summary>
        /// typesToIndexByName survives a reset.
        /// </summary>
        public void Reset()
        {
            RemoveAllItems();
            RootPath = null;
            ContentType = DocumentContentType.Unknown;
        }

        /// <summary>
        /// Determine if the item is in this document collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool HasItem(RalbetroItem item)
        {
            // Reference work units are not stored, so membership is judged by their parent
            // instead.
            WorkUnit workUnit = item as WorkUnit;
            if (workUnit != null && workUnit.PersistMode == WorkUnit.WorkUnitPersistMode.Reference)
            {
                return HasItem(workUnit.ParentItem);
            }
            return HasItem(item.Id);
        }

        /// <summary>
        /// Determine if an item with the matching Id is in this document collection
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool HasItem(Guid id)
        {
            return items.ContainsKey(id);
        }

        /// <summary>
        /// Retrieve an item with the matching ID, or null if it cannot be found
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public RalbetroItem GetItem(Guid id)
        {
            if (!HasItem(id)) return null;
            return items[id];
        }

        /// <summary>
        /// Returns null both when the name is not indexed and when the indexed item is not a T.
        /// </summary>
        public T GetItem<T>(string name)
            where T : RalbetroNamedItem
        {
            RalbetroNamedItem item;
            if (indexedItems.TryGetValue(name, out item))
            {
                return item as T;
            }

            return null;
        }

        /// <summary>
        /// Exact type match only: a subclass of a listed type is not indexed, and an empty array
        /// indexes nothing.
        /// </summary>
        private bool ShouldIncludeItemInNameIndex(RalbetroItem item)
        {
            foreach (Type t in typesToIndexByName)
            {
                if (t.Equals(item.GetType()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Detaches the event handlers AddItem attached, then drops the name entry only if it
        /// points at this very item, so removing a same-named second item leaves the first one
        /// indexed.
        /// </summary>
        public void RemoveItem(RalbetroItem ralbetroItem)
        {
            if (ralbetroItem is WorkUnit)
            {
                WorkUnit workUnit = ralbetroItem as WorkUnit;
                workUnit.NeedsToBeSavedChanged -= OnSingleWorkUnitNeedsToBeSavedChanged;
            }
            items.Remove(ralbetroItem.Id);
            if (ShouldIncludeItemInNameIndex(ralbetroItem))
            {
                RalbetroNamedItem item = ralbetroItem as RalbetroNamedItem;
                item.NameChanged -= MemberItemNameChanged;
                RalbetroNamedItem indexedItem;
                if (indexedItems.TryGetValue(item.Name, out indexedItem) && indexedItem == item)
                {
                    indexedItems.Remove(item.Name);
                }
            }
        }

        /// <summary>
        /// items.Add throws on a duplicate Id, and it runs first so that GetPathToItem's membership
        /// assert holds when the warning below builds a path for this item.
        /// </summary>
        public void AddItem(RalbetroItem ralbetroItem)
        {
            items.Add(ralbetroItem.Id, ralbetroItem);
            if (ShouldIncludeItemInNameIndex(ralbetroItem))
            {
                RalbetroNamedItem item = ralbetroItem as RalbetroNamedItem;
                if (indexedItems.ContainsKey(item.Name))
                {
                    // Placeholders: {3} collection name, {0} item name, {1} path of the kept item,
                    // {2} path of the new one; the new item is not subscribed to renames.
                    TraceSink.TraceWarning("sweet", "RalbetroItemCollection {3} was asked to add multiple items named '{0}' ({1}, {2}). Only the first will be returned when querying items by name.",
                        item.Name, GetPathToItem(indexedItems[item.Name]), GetPathToItem(item), Name);
                }
                else
                {
                    item.NameChanged += MemberItemNameChanged;
                    indexedItems.Add(item.Name, item);
                }
            }
            // Lets a work unit's dirty flag raise the collection's flag through
            // OnSingleWorkUnitNeedsToBeSavedChanged.
            if (ralbetroItem is WorkUnit)
            {
                (ralbetroItem as WorkUnit).NeedsToBeSavedChanged += OnSingleWorkUnitNeedsToBeSavedChanged;
            }
        }

        /// <summary>
        /// Handles only items indexed under the old name. On a collision, e.g. renaming "A" to "B"
        /// when "B" is taken, the "A" entry is already removed before the throw, so the renamed
        /// item leaves the name index.
        /// </summary>
        public void MemberItemNameChanged(object o, NameChangedEventArgs e)
        {
            RalbetroNamedItem item;
            if (indexedItems.TryGetValue(e.OldName, out item))
            {
                G2Debug.Assert(item == o, "The item we know about is different to the one that was renamed");
                indexedItems.Remove(e.OldName);
                if (indexedItems.ContainsKey(item.Name))
                {
                    throw new DuplicateNameException()
                    {
                        NewObject = item,
                        ExistingObject = indexedItems[item.Name]
                    };
                }
                indexedItems.Add(item.Name, item);
            }
        }
        
        /// <summary>
        /// Scans only the top directory for *.wwu files. Progress divides by Count+1, so the loop
        /// never reports 1.0; three files report 0.25, 0.5 and 0.75, then 1.0 after the loop. Files
        /// of another content type still advance progress.
        /// </summary>
        private static IEnumerable<WorkUnit> LoadWorkUnits(string actorMixerHierarchyPath, DocumentContentType contentType, ProgressMarshaller progressMarshaller = null, int progressMarshallerIndex = -1)
        {
            List<string> workUnitFiles = Directory.EnumerateFiles(actorMixerHierarchyPath, "*.wwu", SearchOption.TopDirectoryOnly).ToList();
            int itemsLoadedSoFar = 0;
            foreach (string workUnitFile in workUnitFiles)
            {
                XDocument doc = XDocument.Load(workUnitFile);
                RalbetroDocument wwData = new RalbetroDocument(doc.Root);
                itemsLoadedSoFar++;
                if (progressMarshaller != null)
                {
                    progressMarshaller.UpdateProgress(progressMarshallerIndex, (float)itemsLoadedSoFar / (float)(workUnitFiles.Count + 1));
                }
                if (wwData.ContentType != contentType) continue;

                WorkUnit workUnit = wwData.ContentItem as WorkUnit;
                G2Debug.AssertNotNull(workUnit, "Didn't load a work unit from " + workUnitFile);

                // Cleared before AddItem subscribes, so loading does not mark the collection
                // dirty.
                workUnit.NeedsToBeSaved = false;
                yield return workUnit;
            }

            if (progressMarshaller != null)
            {
                progressMarshaller.UpdateProgress(progressMarshallerIndex, 1.0f);
            }
        }

        /// <summary>
        /// Breadth-first walk over the loaded work units and all their descendants.
        /// </summary>
        private void RebuildIndex(IEnumerable<WorkUnit> workUnits)
        {
            // make sure we can't mess with anything currently being used
            RemoveAllItems();

            Queue<RalbetroItem> newItems = new Queue<RalbetroItem>(workUnits);
            while (newItems.Any())
            {
                RalbetroItem currentItem = newItems.Dequeue();

                // Reference work units are skipped along with their children, leaving their Id to
                // the nested work unit.
                if (currentItem is WorkUnit && (currentItem as WorkUnit).PersistMode == WorkUnit.WorkUnitPersistMode.Reference)
                    continue;

                if (currentItem is RalbetroContainer)
                {
                    // Children are queued before the duplicate check, so a duplicate item's
                    // children are still walked.
                    IEnumerable<RalbetroItem> children = (currentItem as RalbetroContainer).Children;
                    children.Run((e) => newItems.Enqueue(e));
                }

                // On a duplicate GUID the first item is kept, and the clash is traced and reported
                // through G2Debug.Fail.
                if (items.ContainsKey(currentItem.Id))
                {
                    string existing = (items[currentItem.Id] is RalbetroNamedItem) ? (items[currentItem.Id] as RalbetroNamedItem).Name : "<unnamed>";
                    string duplicated = (currentItem is RalbetroNamedItem) ? (currentItem as RalbetroNamedItem).Name : "<unnamed>";
                    string msg = String.Format("RalbetroItemCollection.RebuildIndex {0} detected duplicate item GUID {1} (existing item '{2}', duplicating item '{3}'). This is bad.", Name, currentItem.Id, existing, duplicated);
                    RENNOTIX.Tools.Trace.TraceSink.TraceError("sweet", msg);
                    G2Debug.Fail("duplicate ralbetro item GUID, this shouldn't happen");
                }
                else
                {
                    AddItem(currentItem);
                }
            }

        }
    }
}
