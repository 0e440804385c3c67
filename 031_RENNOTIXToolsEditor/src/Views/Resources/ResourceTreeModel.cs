/*
 * Keeps a lazily built tree of "assembly:" resources for a tree view and reports its changes
 * through ITreeModel events. Init creates the root and reads the extension whitelist, then
 * LoadAsync builds the whole tree on a thread-pool thread. The finished tree is swapped in through
 * SafeAsyncOperationManager.Synchronizer, which raises StructureChanged and ModelReady and starts
 * the update timer. Resource database changes are filtered and queued by OnResourceChange, then
 * applied on each 500 ms timer tick. Applying them adds missing ancestors, removes subtrees and
 * raises insert, structure or remove events. The nodes dictionary maps every ResourceID in the
 * tree to its node, and all lookups, including search results, go through it.
 */
using System.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using MetaDB;
using Aga.Controls.Tree;

namespace RENNOTIX.Tools.Editor.Views.Resources
{
    internal sealed class ResourceTreeModel : DisposableUtil.StrictDisposable, ITreeModel, ISearchTreeModel
    {
        public event Action ModelReady;
        private ResourceNode root;
        private int monitorID;
        private Timer updateTimer;
        /// <summary>
        /// Includes the root and every descendant. It is replaced wholesale by
        /// PopulateResourceBrowser and trimmed per subtree by RemoveResourceNode.
        /// </summary>
        private Dictionary<ResourceID, ResourceNode> nodes = new Dictionary<ResourceID, ResourceNode>();
        private readonly List<QueuedResourceChange> queuedResourceChanges = new List<QueuedResourceChange>();
        /// <summary>
        /// Static, so whitelist names added by any instance's Init are shared and persist across
        /// Refresh. Entries from settings are stored lowercased, and lookups use the default
        /// case-sensitive comparer.
        /// </summary>
        private static readonly HashSet<string> includedResourceTypes = new HashSet<string>(new[] { "directory" });

        public ResourceTreeModel()
        {
            Init();
            // The monitor only queues changes. They are not applied until the timer runs, and
            // RaiseModelReady starts the timer only after the initial load.
            monitorID = Singleton<ResourceDatabase>.Instance.AddChangeMonitor(OnResourceChange);

            // A Windows Forms timer, so ticks, and the queue processing they trigger, run on the
            // thread that pumps its messages.
            updateTimer = new Timer { Interval = 500 };
            updateTimer.Tick += updateTimer_Tick;
        }

        #region API

        /// <remarks>
        /// notifications are sent through ModelReady and StructureChanged events so there's no need for a MT-specific API call.
        /// </remarks>
        public void Refresh()
        {
            Clear();
            Init();
        }



        /// <returns>null if resource $id is not in the model.</returns>
        public TreePath GetTreePath(ResourceID id)
        {
            ResourceNode node;
            return nodes.TryGetValue(id, out node) ? node.TreePath : null;
        }
        #endregion

        #region Events

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            ProcessResourceChanges();
        }
        #endregion

        #region Private

        private void ProcessResourceChanges()
        {
            // Changes of kinds other than Added and Removed are dropped when the queue is cleared.
            if (queuedResourceChanges.IsNullOrEmpty())
                return;

            foreach (var queuedChange in queuedResourceChanges)
            {
                var change = queuedChange.Change;
                var resource = queuedChange.Resource;

                if (change == ResourceChange.Added)
                {
                    // Skips resources already present, so a duplicate Added notification does
                    // nothing.
                    if (!nodes.ContainsKey(resource))
                        AddNodeWithParents(resource);

                }
                else if (change == ResourceChange.Removed)
                {
                    ResourceNode node;
                    if (nodes.TryGetValue(resource, out node))
                    {
                        var parent = node.Parent;
                        G2Debug.Assert(node.Parent != null);
                        // The parent's path is captured before removal because the removed node is
                        // detached afterwards. The removal event must carry the path where the
                        // node used to be.
                        var parentPath = parent.TreePath;
                        RemoveResourceNode(parent, resource);

                        // we must delay sending the deleted notification until
                        // all dependent state has been removed
                        RaiseNodesRemoved(new MinimalParentSet<ResourceNode>(node, parentPath));
                    }
                }
            }

            queuedResourceChanges.Clear();
        }


        /// <returns>newly created node.</returns>
        /// <remarks>
        /// send an Insert/Structure notification for the created node and its missing parents.
        /// </remarks>
        private ResourceNode AddNodeWithParents(ResourceID resourceID)
        {
            ResourceID parentID;
            // GetParent returns null when the parent is not in the tree yet. The recursion then
            // creates the missing ancestors first, each one raising its own notification, until an
            // existing node such as the root is reached.
            var parent = GetParent(resourceID, out parentID);
            if (parent == null) parent = AddNodeWithParents(parentID);

            if (parent != null)
            {
                // A parent that was a leaf now gains children, so its entry changes shape. The
                // grandparent's children are re-sorted and a StructureChanged is raised on the
                // grandparent instead of a single insert. When the parent is the root there is no
                // grandparent, and no event is raised.
                bool wasLeafNode = parent.IsLeaf;
                var node = AddResourceNode(parent, resourceID);

                if (wasLeafNode)
                {
                    var newParent = parent.Parent;
                    if (newParent != null)
                    {
                        newParent.ResortChildren();
                        RaiseStructureChanged(newParent);
                    }
                }
                else
                {
                    RaiseNodeInserted(node);
                }

                return node;
            }

            return null;
        }
        #endregion

        #region MetaData callbacks

        private void Clear()
        {
            root = null;
            nodes.Clear();
        }



        private void Init()
        {
            // The root uses "assembly:" without a slash, while database queries use "assembly:/".
            // Setting Model here is what lets every descendant find this model through its Parent
            // chain.
            root = new ResourceNode(new ResourceID("assembly:")) { Model = this };
            nodes.Add(root.ID, root);

            // Build white list
            var settings = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
            // Each XML node under the whitelist that has attributes contributes its "name"
            // attribute, lowercased, as an included extension.
            foreach (var list in settings.GetEditorSettingsNodes(@"/Settings/AssetWhiteList/IncludeExtension"))
            {
                foreach (XmlNode node in list.Nodes)
                {
                    if (node.Attributes != null)
                    {
                        string nodeName = node.Attributes[@"name"].Value;
                        includedResourceTypes.Add(nodeName.ToLowerInvariant());
                    }
                }
            }

            // Returns immediately, leaving a placeholder child under the root until the background
            // load finishes.
            LoadAsync();
        }



        /// <summary>
        /// get parent node for resource ID.
        /// </summary>
        /// <param name="parentResourceID">parent resource ID corresponding to parent GUI node: equals resourceID if resourceID is unknown.</param>
        /// <returns>the parent GUI node for resourceID: null if none found.</returns>
        private ResourceNode GetParent(ResourceID resourceID, out ResourceID parentResourceID)
        {
            ResourceNode node;
            if (nodes.TryGetValue(resourceID, out node))
            {
                // For a known resource the parent is taken from the tree rather than derived from
                // the ID string.
                parentResourceID = node.Parent.ID;
                return node.Parent;
            }

            // For "assembly:/a/b" the parent ID is "assembly:/a". For "assembly:/a" it is
            // "assembly:", which is the root's ID.
            parentResourceID = ExtractParentPath(resourceID);
            ResourceNode parent;
            return nodes.TryGetValue(parentResourceID, out parent) ? parent : null;
        }



        private ResourceNode FindResourceNode(ResourceID resourceID)
        {
            ResourceNode node;
            nodes.TryGetValue(resourceID, out node);
            return node;
        }



        public ResourceNode AddResourceNode(ResourceNode parentNode, ResourceID resourceID)
        {
            var resourceNode = new ResourceNode(resourceID);
            // Dictionary.Add throws if the ID is already in the map, so callers check with
            // ContainsKey or TryGetValue first.
            nodes.Add(resourceID, resourceNode);
            parentNode.AddChild(resourceNode);
            return resourceNode;
        }



        private void RemoveResourceNode(ResourceNode parentNode, ResourceID resourceID)
        {
            // Throws KeyNotFoundException if the ID is absent. The only caller has already found
            // it with TryGetValue.
            var node = nodes[resourceID];
            nodes.Remove(node.ID);
            parentNode.RemoveChild(node);

            // Descendants stay attached to the removed node, but are dropped from the map so later
            // lookups and searches no longer find them.
            foreach (var descendant in node.NodesRecursive)
            {
                nodes.Remove(descendant.ID);
            }
        }



        private static ResourceID ExtractParentPath(ResourceID resourceID)
        {
            var path = resourceID.ToString();
            int slash = path.LastIndexOf('/');
            // Cuts at the last '/' and then strips any trailing '?' characters, so
            // "assembly:/x?/y" gives "assembly:/x". An ID with no slash, or one only at index 0,
            // yields an empty ID.
            var s = slash <= 0 ? string.Empty : path.Substring(0, slash).TrimEnd('?');
            return new ResourceID(s);
        }
        #endregion

        #region ResourceMonitor callbacks

        private void OnResourceChange(ResourceChange change, ResourceID resourceID)
        {
            // Resources under other protocols, and those whose extension is not whitelisted, are
            // ignored before queueing.
            if (resourceID.ProtocolName != root.ID.ProtocolName)
                return;

            if (IsExcluded(resourceID))
                return;

            queuedResourceChanges.Add(new QueuedResourceChange(change, resourceID));
        }
        #endregion

        #region ISearchTreeModel Members

        public IEnumerable GetChildren(TreePath treePath)
        {
            // An empty path means the root, so the top level of the view is the root's children
            // rather than the root itself.
            var node = treePath.IsEmpty() ? root : (ResourceNode)treePath.LastNode;
            // Returns the node's live child list, not a copy.
            return node.Nodes;

        }



        public bool IsLeaf(TreePath treePath)
        {
            return ((ResourceNode)treePath.LastNode).IsLeaf;
        }



        Task ISearchTreeModel.Search(string searchPattern, SearchCallback callback)
        {
            // Returns an already completed task once Search has returned.
            Search(searchPattern, new SeachCallback(callback));
            return Task.FromResult(0);
        }

        public int GetCustomSortValue(TreePath path)
        {
            return 0;
        }

        public void Search(string searchPattern, SeachCallback callback)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan callbackTime = TimeSpan.Zero;

            // An empty pattern returns without invoking the callback at all.
            if (searchPattern.Length == 0)
            {
                return;
            }
            // Converts to a LIKE pattern: spaces and '*' become '%', and the whole pattern is
            // wrapped in '%'. "foo bar" becomes "%foo%bar%", and "a*b" becomes "%a%b%".
            searchPattern = "%" + searchPattern.Replace(' ', '%').Replace('*', '%') + "%";
            // Results arrive in batches from the database query. Each batch is handed to the
            // lambda, which turns IDs into tree paths and passes them to the callback together
            // with its cancel flag.
            MetaDB.MetaData2.TimedBatchQuery<ResourceID>(
                DisposableSingleton<MetaDB.MetaData2>.Instance.FindResources(
                    searchPattern,
                    new ResourceID("assembly:/"),
                    includedResourceTypes),
                TimeSpan.FromMilliseconds(500),
                (IEnumerable<ResourceID> idCollection, out bool cancelSearch) =>
                {
                    List<TreePath> paths = new List<TreePath>();
                    foreach (ResourceID id in idCollection)
                    {
                        // IDs the database returns but the model does not hold are dropped from
                        // the batch.
                        var node = this.FindResourceNode(id);
                        if (node != null)
                        {
                            paths.Add(node.TreePath);
                        }
                    }
                    DateTime startCallbackTime = DateTime.Now;
                    // The callback receives the transformed pattern, not the caller's original
                    // text.
                    callback(searchPattern,
                             paths,
                             out cancelSearch);
                    DateTime endCallbackTime = DateTime.Now;
                    // Only time spent inside the callback is summed here. It is traced next to the
                    // total search time.
                    callbackTime += (endCallbackTime - startCallbackTime);

                },
                () => { });
            DateTime endTime = DateTime.Now;

            TimeSpan delta = endTime - startTime;
            TraceSink.TracePrint("Profile", "SearchTime: {0}s CallbackTime: {1}s", delta.TotalSeconds, callbackTime.TotalSeconds);
        }



        public string GetNodeText(TreePath path)
        {
            // Text is the ID's CharacteristicName, while GetNodeString returns the full ID string
            // through ResourceNode.ToString.
            var fullName = ((ResourceNode)path.LastNode).Text;
            return fullName;
        }



        public string GetNodeString(TreePath path)
        {
            var fullName = path.LastNode.ToString();
            return fullName;
        }
        #endregion

        #region ITreeModel Members

        public event EventHandler<TreeModelEventArgs> NodesChanged
        {
            // Handlers are discarded and the event is never raised; node text does not change in
            // place.
            add {}
            remove {}
        }



        public event EventHandler<TreeModelEventArgs> NodesInserted;



        public event EventHandler<TreeModelEventArgs> NodesRemoved;



        public event EventHandler<TreePathEventArgs> StructureChanged;
        #endregion

        #region Notifications

        private void RaiseNodeInserted(ResourceNode node)
        {
            if (NodesInserted != null)
            {
                // The index is taken after the sorted insert, so it is the node's real position
                // among its siblings.
                int i = node.Parent.Nodes.IndexOf(node);
                G2Debug.Assert(i >= 0);
                NodesInserted(this, new TreeModelEventArgs(node.ParentTreePath, new[] { i }, new object[] { node }));
            }
        }



        private void RaiseStructureChanged(ResourceNode node)
        {
            if (StructureChanged != null)
                StructureChanged(this, new TreePathEventArgs(node.TreePath));
        }



        private void RaiseNodesRemoved(MinimalParentSet<ResourceNode> parentSet)
        {
            if (NodesRemoved != null)
            {
                // One event per entry: the Value is the parent path and the Key is the removed
                // node.
                foreach (var parent in parentSet.Parents)
                    NodesRemoved(this, new TreeModelEventArgs(parent.Value, new object [] { parent.Key }));
            }
        }
        #endregion

        #region Dispose support

        protected override void Dispose(bool disposing)
        {
            // The timer is released only on explicit disposal. The change monitor is removed on
            // either path, and the -1 sentinel stops it from being removed twice.
            if (disposing)
            {
                DisposableUtil.DisposeAndNull(ref updateTimer);
            }

            if (monitorID != -1)
            {
                Singleton<ResourceDatabase>.Instance.RemoveChangeMonitor(monitorID);
                monitorID = -1;
            }
        }
        #endregion

        #region Filters

        private static bool IsExcluded(ResourceID resource)
        {
            // Only resources whose Extension is in the whitelist pass, starting with "directory".
            return !includedResourceTypes.Contains(resource.Extension);
        }



        // Converts a Sql 'Like' type expression to a case insenstivie regex.
        private static Regex GetRegex(string sqlLikeExpression)
        {
            StringBuilder sb = new StringBuilder();
            // The pattern is anchored at both ends and each '%' becomes ".*", with the literal
            // runs between them escaped. "%ab%c" becomes "^.*ab.*c$". Only '%' is treated as a
            // wildcard.
            sb.Append("^");

            int firstIndex = 0;
            for (int i = 0; i < sqlLikeExpression.Length; ++i)
            {
                if (sqlLikeExpression[i] == '%')
                {
                    sb.Append(Regex.Escape(sqlLikeExpression.Substring(firstIndex, i - firstIndex)));
                    sb.Append(@".*");
                    firstIndex = i + 1;
                }
            }

            if (firstIndex < sqlLikeExpression.Length)
            {
                sb.Append(Regex.Escape(sqlLikeExpression.Substring(firstIndex, sqlLikeExpression.Length - firstIndex)));
            }

            sb.Append("$");

            return new Regex(sb.ToString(), RegexOptions.IgnoreCase);
        }
        #endregion

        #region QueuedResourceChange

        private struct QueuedResourceChange
        {
            private readonly ResourceChange change;
            private readonly ResourceID resource;



            public QueuedResourceChange(ResourceChange change, ResourceID resource)
            {
                this.change = change;
                this.resource = resource;
            }



            public ResourceChange Change
            {
                get { return change; }
            }



            public ResourceID Resource
            {
                get { return resource; }
            }
        }
        #endregion

        #region Load Async methods
        private void LoadAsync()
        {
            // The placeholder is added to the root but not to the nodes map.
            // PopulateResourceBrowser removes it with the rest of the root's children.
            root.AddChild(new ResourceNode("assembly:/Loading...".AsResourceID()));

            List<ResourceNode> newRootChildren = null;
            Dictionary<ResourceID, ResourceNode> newNodes = null;
            ThreadPoolHelper.QueueUserWorkItem(delegate(object _)
                                               {
                                                   TraceSink.TraceInfo(typeof(ResourceNode).Name, "Starting query for all nodes...");
                                                   // Runs off the UI thread and reads all child lists
                                                   // below "assembly:/" for the whitelisted types in
                                                   // one query. Tree building is then done by the
                                                   // static CreateNodes, which does not touch model
                                                   // state.
                                                   Dictionary<ResourceID, IEnumerable<ResourceID>> idsByAssembly =
                                                       DisposableSingleton<MetaDB.MetaData2>.Instance.GetChildMap(
                                                           new ResourceID("assembly:/"),
                                                           includedResourceTypes)
                                                           .ToDictionary(k => k.Key, v => v.Value);
                                                   TraceSink.TraceInfo(typeof (ResourceNode).Name,
                                                                       "Query for all nodes completed");
                                                   CreateNodes(idsByAssembly, out newRootChildren, out newNodes);
                                                   // Hands the finished nodes to
                                                   // PopulateResourceBrowser through the synchronizer,
                                                   // so the live tree is only changed there.
                                                   SafeAsyncOperationManager.Synchronizer.Invoke(new Action(() =>
                                                                                                            PopulateResourceBrowser(
                                                                                                                newRootChildren,
                                                                                                                newNodes)
                                                       ), null);
                                               },
                                               null);
        }



        private void PopulateResourceBrowser(IList<ResourceNode> newRootChildren, Dictionary<ResourceID, ResourceNode> newNodes)
        {
            using (Operation.Start("Populating resource browser"))
            {
                // Removes the placeholder along with any other children, then adds the loaded
                // top-level nodes, sorted.
                root.RemoveChildren();
                root.AddChildren(newRootChildren, true);
                nodes = newNodes;
                // The new map comes from CreateNodes without the root, so the root is added back
                // for lookups such as GetParent.
                nodes.Add(root.ID, root);
                RaiseStructureChanged(root);
                RaiseModelReady();
            }
        }



        private static void CreateNodes(IDictionary<ResourceID, IEnumerable<ResourceID>> childMap, out List<ResourceNode> newRootChildren, out Dictionary<ResourceID, ResourceNode> newNodes)
        {
            newRootChildren = new List<ResourceNode>();
            newNodes = new Dictionary<ResourceID, ResourceNode>();
            var rootId = "assembly:/".AsResourceID();
            IEnumerable<ResourceID> assemblies;
            // If the map has no entry for "assembly:/", both outputs stay empty and the tree ends
            // up with no children.
            if (childMap.TryGetValue(rootId, out assemblies))
            {
                foreach (var assembly in assemblies)
                {
                    if (assembly == rootId)
                    {
                        TraceSink.TraceError("Editor", "Resource is child if itself: {0}", assembly);
                        continue;
                    }
                    var parentNode = new ResourceNode(assembly);
                    newRootChildren.Add(parentNode);
                    newNodes.Add(assembly, parentNode);
                    InsertChildren(parentNode, childMap, newNodes);
                }

                // Children were appended unsorted by AddResourceNodes. Every node is re-sorted
                // here so that later AddChild binary searches see ordered lists.
                foreach (var newNode in newNodes)
                {
                    newNode.Value.ResortChildren();
                }
            }
        }



        private static void InsertChildren(ResourceNode parentNode, IDictionary<ResourceID, IEnumerable<ResourceID>> childMap, Dictionary<ResourceID, ResourceNode> newNodes)
        {
            // The root's ID "assembly:" is looked up under the map's key "assembly:/".
            var parentId = parentNode.ID == "assembly:".AsResourceID() ? "assembly:/".AsResourceID() : parentNode.ID;
            IEnumerable<ResourceID> children;
            if (childMap.TryGetValue(parentId, out children))
            {
                var childrenNodes = AddResourceNodes(parentNode, children, newNodes);
                foreach (var child in childrenNodes)
                {
                    InsertChildren(child, childMap, newNodes);
                }
            }
        }



        private static IEnumerable<ResourceNode> AddResourceNodes(ResourceNode parentNode, IEnumerable<ResourceID> childResourceIDs, Dictionary<ResourceID, ResourceNode> newNodes)
        {
            var resourceNodes = new List<ResourceNode>();
            foreach (var childResourceID in childResourceIDs)
            {
                if (childResourceID == parentNode.ID)
                {
                    TraceSink.TraceError("Editor", "Resource is child if itself: {0}", childResourceID);
                    continue;
                }
                var resourceNode = new ResourceNode(childResourceID);
                resourceNodes.Add(resourceNode);
                // A duplicate ID still gets a node attached under this parent, but the map keeps
                // the first node, so lookups find only that one.
                if (newNodes.ContainsKey(childResourceID))
                {
                    TraceSink.TraceError("Editor", "Duplicate resource: {0} attempted inserted into resource tree", childResourceID);
                }
                else
                {
                    newNodes.Add(childResourceID, resourceNode);
                }
            }

            parentNode.AddChildren(resourceNodes, false);

            return resourceNodes;
        }
        #endregion

        #region Model changed notification
        private void RaiseModelReady()
        {
            if (ModelReady != null)
            {
                ModelReady();
            }
            // The timer starts only after ModelReady handlers have run, so queued changes are
            // applied to the loaded tree.
            updateTimer.Start();
        }
        #endregion
    }
}
