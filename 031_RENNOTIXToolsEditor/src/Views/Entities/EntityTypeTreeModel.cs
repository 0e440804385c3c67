/*
 * Builds and keeps current a tree of entity types for a tree view, with one node per type path
 * plus intermediate nodes that carry no resource. The constructor registers a resource change
 * monitor and loads the metadata on a thread-pool thread. InsertTypes then runs back on the
 * synchronizer thread, swaps the "Loading" placeholder for the full tree, raises StructureChanged
 * and ModelReady, and starts the timer. After that, resource changes are queued and applied in
 * batches on each 500 ms tick as removals followed by insertions, with NodesRemoved and
 * NodesInserted raised for each batch. Static exclude and include prefix lists, replaced by the
 * filter methods, decide which type paths AddType admits, and every instance shares them.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors;
using RENNOTIX.Tools.EntityModel;
using System.Windows.Forms;
using RENNOTIX.Editor.Conditions;

namespace RENNOTIX.Tools.Editor.Views.Entities
{
	/// <summary>
	/// Implements the tree model and search model that the Aga tree view reads; the nodes
	/// themselves are EntityTypeNode instances.
	/// </summary>
	public class EntityTypeTreeModel : RENNOTIX.Tools.G2Utility.DisposableUtil.StrictDisposable, Aga.Controls.Tree.ITreeModel, Aga.Controls.Tree.ISearchTreeModel
	{
		/// <summary>
		/// The root has an empty type path and is registered in nodes, so parent lookups can end at
		/// it.
		/// </summary>
		private readonly EntityTypeNode root;
		/// <summary>
		/// The entity extentions must be updated when an entity type with a new extention is added.
		/// (eg ssi and osi)!!!!
		/// </summary>
		private static readonly string[] entityTypeExtentions = new string[] { "class", "entitytemplate" };

		/// <summary>
		/// AddType drops any path that starts with one of these prefixes, unless it also starts
		/// with a prefix in includedTypePaths. For example, with the default "Tool.Manipulator" and
		/// no includes, "Tool.ManipulatorX" is dropped as well, because the match is a plain
		/// StartsWith.
		/// </summary>
		private static readonly List<string> excludedTypePaths = new List<string>();
		private static readonly List<string> includedTypePaths = new List<string>();

		/// <summary>
		/// Returned by AddChangeMonitor and needed by Dispose to unregister the callback.
		/// </summary>
		private int monitorID;
		/// <summary>
		/// Maps every type path to its node, including intermediate nodes, with case-insensitive
		/// lookup, so the duplicate check in AddType ignores case.
		/// </summary>
		private readonly Dictionary<string, EntityTypeNode> nodes = new Dictionary<string, EntityTypeNode>(StringComparer.CurrentCultureIgnoreCase);
		/// <summary>
		/// Filled on load and refreshed by GetNewTypePaths; AddType reads it, so an ID's category
		/// must be stored before that ID is added.
		/// </summary>
		private readonly Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> resourceIDCategory = new Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string>();
		/// <summary>
		/// OnResourceChange appends to this in arrival order, and ProcessResourceChanges drains it
		/// on each timer tick.
		/// </summary>
		private readonly List<QueuedResourceChange> queuedResourceChanges = new List<QueuedResourceChange>();
		/// <summary>
		/// A Windows Forms timer, so ticks run on the UI thread; it only starts once the model is
		/// ready, and changes arriving earlier simply wait in the queue.
		/// </summary>
		private Timer updateTimer;

		public EntityTypeTreeModel()
		{
            // The monitor is registered before loading begins, so changes made during the
            // background load are queued rather than lost.
            this.monitorID = Tools.G2Utility.Singleton<Tools.Resource.ResourceDatabase>.Instance.AddChangeMonitor(OnResourceChange);

			this.updateTimer = new Timer();
			this.updateTimer.Interval = 500;
			this.updateTimer.Tick += this.updateTimer_Tick;

			this.root = new EntityTypeNode(string.Empty);
			this.nodes.Add(this.root.TypePath, this.root);

            this.LoadAsync();
		}

		public event Action ModelReady;
		/// <summary>
		/// Adds the placeholder first because InsertTypes removes the root's first child. The
		/// metadata queries run on a pool thread, and the two dictionaries are read only after
		/// Invoke has marshalled InsertTypes back to the synchronizer.
		/// </summary>
		private void LoadAsync()
		{
			this.root.AddNode(new EntityTypeNode("Loading"));

			Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> loadedResourceIDCategories = new Dictionary<Tools.G2Utility.ResourceID, string>();
			Dictionary<Tools.G2Utility.ResourceID, string> loadedResourceIDNames = new Dictionary<Tools.G2Utility.ResourceID, string>();
			RENNOTIX.Tools.Base.ThreadPoolHelper.QueueUserWorkItem(_ =>
			{
				foreach (var kvp in G2Utility.DisposableSingleton<MetaDB.MetaData2>.Instance.GetResourcesWithProperty("Category"))
					loadedResourceIDCategories[kvp.Key] = kvp.Value;
				foreach (var kvp in G2Utility.DisposableSingleton<MetaDB.MetaData2>.Instance.GetResourcesWithProperty("LogicalEntityType"))
					loadedResourceIDNames[kvp.Key] = kvp.Value;

				RENNOTIX.Tools.G2Utility.SafeAsyncOperationManager.Synchronizer.Invoke(new Action(() =>
				{
					this.InsertTypes(loadedResourceIDNames, loadedResourceIDCategories);
				}), new object[0]);
			});
		}

		/// <summary>
		/// A synchronous rebuild on the calling thread, used after a filter change. The root's
		/// children are detached without raising NodesRemoved, and the single StructureChanged from
		/// InsertTypes refreshes the view. Queued resource changes are kept.
		/// </summary>
		public void Reload()
		{
			this.nodes.Clear();
			while (this.root.ChildCount > 0)
			{
				EntityTypeNode node = this.root.Children.First();
				this.root.RemoveNode(node);
			}
			// nodes.Clear also removed the root, and AddType needs it as the final parent.
			this.nodes.Add(this.root.TypePath, this.root);
			this.resourceIDCategory.Clear();

			// InsertTypes expects this placeholder as the root's first child and removes it.
			this.root.AddNode(new EntityTypeNode("Loading"));

			Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> loadedResourceIDCategories = new Dictionary<Tools.G2Utility.ResourceID, string>();
			Dictionary<Tools.G2Utility.ResourceID, string> loadedResourceIDNames = new Dictionary<Tools.G2Utility.ResourceID, string>();
			foreach (var kvp in G2Utility.DisposableSingleton<MetaDB.MetaData2>.Instance.GetResourcesWithProperty("Category"))
				loadedResourceIDCategories[kvp.Key] = kvp.Value;
			foreach (var kvp in G2Utility.DisposableSingleton<MetaDB.MetaData2>.Instance.GetResourcesWithProperty("LogicalEntityType"))
				loadedResourceIDNames[kvp.Key] = kvp.Value;

			this.InsertTypes(loadedResourceIDNames, loadedResourceIDCategories);
		}

		/// <summary>
		/// Replaces both static lists with the Path attribute of every ExcludeType and IncludeType
		/// node under the project filter settings. This also drops the default "Tool.Manipulator"
		/// exclusion. Nodes already in a tree are not touched until they are reloaded.
		/// </summary>
		public static void ProjectFilter()
		{
			excludedTypePaths.Clear();
			IEditorSettingsService editorSettingsService = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			foreach (IXmlNodeListOccurence xmlNodeListOccurence in editorSettingsService.GetEditorSettingsNodes("/Settings/ProjectFilter/ExcludeType"))
				foreach (System.Xml.XmlNode node in xmlNodeListOccurence.Nodes)
					excludedTypePaths.Add(node.Attributes["Path"].Value);
			includedTypePaths.Clear();
			foreach (IXmlNodeListOccurence xmlNodeListOccurence in editorSettingsService.GetEditorSettingsNodes("/Settings/ProjectFilter/IncludeType"))
				foreach (System.Xml.XmlNode node in xmlNodeListOccurence.Nodes)
					includedTypePaths.Add(node.Attributes["Path"].Value);
		}

		/// <summary>
		/// Same as ProjectFilter, but reads the personal filter section.
		/// </summary>
		public static void PersonalFilter()
		{
			excludedTypePaths.Clear();
			IEditorSettingsService editorSettingsService = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			foreach (IXmlNodeListOccurence xmlNodeListOccurence in editorSettingsService.GetEditorSettingsNodes("/Settings/PersonalFilter/ExcludeType"))
				foreach (System.Xml.XmlNode node in xmlNodeListOccurence.Nodes)
					excludedTypePaths.Add(node.Attributes["Path"].Value);
			includedTypePaths.Clear();
			foreach (IXmlNodeListOccurence xmlNodeListOccurence in editorSettingsService.GetEditorSettingsNodes("/Settings/PersonalFilter/IncludeType"))
				foreach (System.Xml.XmlNode node in xmlNodeListOccurence.Nodes)
					includedTypePaths.Add(node.Attributes["Path"].Value);
		}

		/// <summary>
		/// Empties both lists, so AddType admits every type path, "Tool.Manipulator" included.
		/// </summary>
		public static void NoFilter()
		{
			excludedTypePaths.Clear();
			includedTypePaths.Clear();
		}

		/// <summary>
		/// The filter defaults to "Project", and when several EntityFilter nodes exist the last
		/// Filter attribute wins. Each recognised value replaces the lists and clears the default
		/// exclusion. Any other value keeps only "Tool.Manipulator" excluded and leaves the active
		/// filter unset.
		/// </summary>
		static EntityTypeTreeModel() 
		{
			excludedTypePaths.Add("Tool.Manipulator");
			string setting = "Project";

			IEditorSettingsService editorSettingsService = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			foreach (IXmlNodeListOccurence xmlNodeListOccurence in editorSettingsService.GetEditorSettingsNodes("/Settings/EntityFilter"))
				foreach (System.Xml.XmlNode node in xmlNodeListOccurence.Nodes)
					setting = node.Attributes["Filter"].Value;
			
			switch(setting)
			{
				case "Project":
					EntityViewActions.SetActiveEntityFilter(EntityViewActions.EntityFilterEnum.ProjectFilter);
					EntityTypeTreeModel.ProjectFilter();
					break;
				case "Personal":
					EntityViewActions.SetActiveEntityFilter(EntityViewActions.EntityFilterEnum.PersonalFilter);
					EntityTypeTreeModel.PersonalFilter();
					break;
				case "None":
					EntityViewActions.SetActiveEntityFilter(EntityViewActions.EntityFilterEnum.NoFilter);
					EntityTypeTreeModel.NoFilter();
					break;
			}
		}

		/// <summary>
		/// The accessors discard every handler, so subscribers to this event never hear from it.
		/// </summary>
		public event EventHandler<Aga.Controls.Tree.TreeModelEventArgs> NodesChanged
		{
			add { }
			remove { }
		}

		/// <summary>Raised when the tree structure changed: a lot of nodes where added/removed or modified.</summary>
		public event EventHandler<Aga.Controls.Tree.TreePathEventArgs> StructureChanged;

		public event EventHandler<Aga.Controls.Tree.TreeModelEventArgs> NodesInserted;

		public event EventHandler<Aga.Controls.Tree.TreeModelEventArgs> NodesRemoved;

		/// <summary>
		/// An empty path means the top level, so the root's children are returned; otherwise the
		/// last node of the path is expected to be an EntityTypeNode.
		/// </summary>
		public System.Collections.IEnumerable GetChildren(Aga.Controls.Tree.TreePath treePath)
		{
			if (treePath.IsEmpty())
				return this.root.Children;

			EntityTypeNode node = (EntityTypeNode)treePath.LastNode;
			return node.Children;
		}

		public bool IsLeaf(Aga.Controls.Tree.TreePath treePath)
		{
			return ((Aga.Controls.Tree.Node)treePath.LastNode).IsLeaf;
		}

		/// <summary>
		/// Runs the search synchronously and hands back an already completed task.
		/// </summary>
		Task Aga.Controls.Tree.ISearchTreeModel.Search(string searchPattern, Aga.Controls.Tree.SearchCallback callback)
		{
			Search(searchPattern, new Aga.Controls.Tree.SeachCallback(callback));
			return Task.FromResult(0);
		}

		/// <summary>
		/// Every node gets the same sort value.
		/// </summary>
		public int GetCustomSortValue(Aga.Controls.Tree.TreePath path)
		{
			return 0;
		}

		/// <summary>
		/// Spaces and asterisks act as wildcards. Spaces become "*" before escaping because
		/// Regex.Escape would otherwise escape them too. For example, "ent tmp" becomes "ent*tmp",
		/// which escapes to "ent\*tmp" and is rewritten to "ent.*tmp". The regex is unanchored and
		/// ignores case, so it matches anywhere in the node text. The callback's continueSearch
		/// output is ignored.
		/// </summary>
		public void Search(string searchPattern, Aga.Controls.Tree.SeachCallback callback)
		{
			List<Aga.Controls.Tree.TreePath> searchResult = new List<Aga.Controls.Tree.TreePath>();
			string pattern = System.Text.RegularExpressions.Regex.Escape(searchPattern.Replace(" ", "*"));
			pattern = pattern.Replace(System.Text.RegularExpressions.Regex.Escape("*"), ".*");
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			DoNodeSearch(regex, this.root, searchResult);

			bool continueSearch;
			callback(searchPattern, searchResult, out continueSearch);
		}

		/// <summary>
		/// Depth-first in pre-order, covering every descendant of parent but not parent itself; a
		/// child is visited whether or not its parent matched.
		/// </summary>
		private static void DoNodeSearch(System.Text.RegularExpressions.Regex searchPattern, EntityTypeNode parent, List<Aga.Controls.Tree.TreePath> result)
		{
			foreach (EntityTypeNode child in parent.Children)
			{
				if (searchPattern.IsMatch(child.Text))
					result.Add(child.TreePath);
				DoNodeSearch(searchPattern, child, result);
			}
		}

		public string GetNodeText(Aga.Controls.Tree.TreePath path)
		{
			return ((EntityTypeNode)path.LastNode).Text;
		}

		public string GetNodeString(Aga.Controls.Tree.TreePath path)
		{
			return path.LastNode.ToString();
		}

		/// <summary>
		/// The monitor is removed on both the disposing and the finalizer path; the timer is
		/// disposed only when disposing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Tools.G2Utility.Singleton<Tools.Resource.ResourceDatabase>.Instance.RemoveChangeMonitor(this.monitorID);
			if (disposing)
			{
				this.monitorID = -1;
				RENNOTIX.Tools.G2Utility.DisposableUtil.DisposeAndNull(ref this.updateTimer);
			}
		}

		/// <summary>
		/// Categories are merged before any type is added, so AddType can assign them. A single
		/// StructureChanged on the root makes the view reread the whole tree instead of reacting to
		/// each insert.
		/// </summary>
		private void InsertTypes(Dictionary<Tools.G2Utility.ResourceID, string> loadedResourceIDNames, Dictionary<Tools.G2Utility.ResourceID, string> loadedResourceIDCategories)
		{
			// Remove the loading node, and fill the tree in one 'atomic' operation.
			EntityTypeNode node = this.root.Children.First();
			// Assumes the first child is the placeholder added by LoadAsync or Reload.
			this.root.RemoveNode(node);

			Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> parentSet = new Aga.Controls.Tree.MinimalParentSet<EntityTypeNode>();
			RENNOTIX.Tools.G2Utility.CollectionUtil.AddRange<KeyValuePair<Tools.G2Utility.ResourceID, string>>(this.resourceIDCategory, loadedResourceIDCategories);
			RENNOTIX.Tools.G2Utility.EnumerableUtil.Run<KeyValuePair<Tools.G2Utility.ResourceID, string>>(loadedResourceIDNames, delegate(KeyValuePair<Tools.G2Utility.ResourceID, string> kvp)
			{
				this.AddType(kvp.Value, kvp.Key, parentSet);
			});

			this.RaiseStructureChanged(this.root);
			this.RaiseModelReady();
		}

		/// <summary>
		/// Starting the timer here means queued changes are applied only to a fully built tree.
		/// After a Reload it is started again.
		/// </summary>
		private void RaiseModelReady()
		{
			if (this.ModelReady != null)
				this.ModelReady();

			this.updateTimer.Start();
		}

		private void RaiseStructureChanged(EntityTypeNode node)
		{
			if (this.StructureChanged != null)
			{
				this.StructureChanged(this, new Aga.Controls.Tree.TreePathEventArgs(node.TreePath));
			}
		}

		/// <summary>
		/// Raises one event for each entry in parentSet, pairing the added subtree top with the
		/// parent path recorded when it was attached.
		/// </summary>
		private void RaiseNodesInserted(Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> parentSet)
		{
			if (this.NodesInserted != null)
				foreach (KeyValuePair<EntityTypeNode, Aga.Controls.Tree.TreePath> kvp in parentSet.Parents)
					this.NodesInserted(this, new Aga.Controls.Tree.TreeModelEventArgs(kvp.Value, new object[] { kvp.Key }));
		}

		private void RaiseNodesRemoved(Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> parentSet)
		{
			if (this.NodesRemoved != null)
				foreach (KeyValuePair<EntityTypeNode, Aga.Controls.Tree.TreePath> kvp in parentSet.Parents)
					this.NodesRemoved(this, new Aga.Controls.Tree.TreeModelEventArgs(kvp.Value, new object[] { kvp.Key }));
		}

		/// <summary>
		/// Collects all descendants in pre-order, not counting node itself.
		/// </summary>
		private static void GetChildrenRecursive(EntityTypeNode node, List<EntityTypeNode> children)
		{
			foreach (EntityTypeNode child in node.Children)
			{
				children.Add(child);
				GetChildrenRecursive(child, children);
			}
		}

		private void updateTimer_Tick(object sender, EventArgs e)
		{
			// Guards against a tick arriving after disposal.
			if (this.IsDisposed)
				return;

			this.ProcessResourceChanges();
		}

		private void OnResourceChange(RENNOTIX.Tools.Resource.ResourceChange change, RENNOTIX.Tools.G2Utility.ResourceID resource)
		{
			// Only resources with a "class" or "entitytemplate" extension are queued, compared
			// case-insensitively; all others are ignored.
			if (!entityTypeExtentions.Any(extension => StringComparer.OrdinalIgnoreCase.Compare(extension, resource.Extension) == 0))
				return;

			this.queuedResourceChanges.Add(new QueuedResourceChange(change, resource));
		}

		/// <summary>
		/// Old paths are read from the current tree before anything is removed, and new paths are
		/// read from the resource database. Removals come before insertions, so a replaced resource
		/// loses its old node and can come back at a new path. The queue is cleared only after both
		/// passes have finished.
		/// </summary>
		private void ProcessResourceChanges()
		{
			if (RENNOTIX.Tools.G2Utility.EnumerableUtil.IsNullOrEmpty(this.queuedResourceChanges))
				return;

			RENNOTIX.Tools.G2Utility.DiffList<RENNOTIX.Tools.G2Utility.ResourceID> changedList;
			RENNOTIX.Tools.G2Utility.Set<RENNOTIX.Tools.G2Utility.ResourceID> replacedResourceIDs;
			GetChangeGroups(this.queuedResourceChanges, out changedList, out replacedResourceIDs);
			Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> newTypePaths = GetNewTypePaths(changedList.Added, replacedResourceIDs);
			Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> oldTypePaths = GetOldTypePaths(changedList.Removed, replacedResourceIDs);

			Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> removedNodes = new Aga.Controls.Tree.MinimalParentSet<EntityTypeNode>();
			foreach (Tools.G2Utility.ResourceID resourceId in changedList.Removed.Concat(replacedResourceIDs))
			{
				string typePath;
				EntityTypeNode node;
				// A resource with no node, for instance because the filter excluded it, is
				// skipped.
				if (oldTypePaths.TryGetValue(resourceId, out typePath) && this.nodes.TryGetValue(typePath, out node))
					RemoveType(node, removedNodes);
			}
			this.RaiseNodesRemoved(removedNodes);

			Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> insertedNodes = new Aga.Controls.Tree.MinimalParentSet<EntityTypeNode>();
			foreach (Tools.G2Utility.ResourceID resourceId in changedList.Added.Concat(replacedResourceIDs))
			{
				string typePath;
				if (newTypePaths.TryGetValue(resourceId, out typePath))
					this.AddType(typePath, resourceId, insertedNodes);
			}
			this.RaiseNodesInserted(insertedNodes);

			this.queuedResourceChanges.Clear();
		}

		/// <summary>
		/// Climbs past parents that have no resource, have this chain as their only child, and are
		/// not the root, so no empty intermediate nodes remain. For example, if B has no resource,
		/// C is its only child, and B sits under the root, then removing C detaches B instead. The
		/// detached node and all its descendants are dropped from nodes.
		/// </summary>
		private void RemoveType(EntityTypeNode node, Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> removedNodes)
		{
			EntityTypeNode topNode = node.Parent;
			while (topNode.ChildCount == 1 && !topNode.HasResource && !topNode.IsRoot)
			{
				node = topNode;
				topNode = node.Parent;
			}

			this.nodes.Remove(node.TypePath);
			List<EntityTypeNode> childList = new List<EntityTypeNode>();
			GetChildrenRecursive(node, childList);
			foreach (EntityTypeNode child in childList)
				this.nodes.Remove(child.TypePath);

			// The parent's path is captured before detaching, for the NodesRemoved event.
			Aga.Controls.Tree.TreePath path = topNode.TreePath;
			topNode.RemoveNode(node);
			removedNodes.Add(node, path);
		}

		/// <summary>
		/// Rejects a duplicate path with a trace warning, and this includes a path already held by
		/// an intermediate node, reported as "a pure virtual node". Next the filter is checked.
		/// Then resource-less parents are created upward until a registered parent is found. Only
		/// the topmost new node is attached to that parent and recorded in parentSet.
		/// </summary>
		private void AddType(string typePath, Tools.G2Utility.ResourceID resourceID, Aga.Controls.Tree.MinimalParentSet<EntityTypeNode> parentSet)
		{
			if (this.nodes.ContainsKey(typePath))
			{
				List<string> existingEntities = GetLeafNodeIDs(this.nodes[typePath]).ToList();
				string existingEntitiesSummary = RENNOTIX.Tools.G2Utility.EnumerableUtil.IsEmpty(existingEntities) ? "a pure virtual node" : RENNOTIX.Tools.G2Utility.StringUtil.Join(", ", existingEntities);
				Tools.Trace.TraceSink.TraceWarning("Editor", string.Format("Duplicate entity type {0} ({1}); already provided by {2}.",
					resourceID, typePath, existingEntitiesSummary));
				return;
			}

			if (excludedTypePaths.Any(typePath.StartsWith) && !includedTypePaths.Any(typePath.StartsWith))
				return;

			EntityTypeNode newNode = new EntityTypeNode(typePath, resourceID);
			string categoryName;
			if (this.resourceIDCategory.TryGetValue(resourceID, out categoryName))
				newNode.SetCategory(categoryName);

			this.nodes.Add(typePath, newNode);
			EntityTypeNode existingParent;
			// Each pass registers a new intermediate parent, hangs the current chain under it, and
			// moves up one level.
			while (!this.nodes.TryGetValue(newNode.ParentTypePath, out existingParent))
			{ // existingParent == null
				existingParent = new EntityTypeNode(newNode.ParentTypePath);
				this.nodes.Add(existingParent.TypePath, existingParent);
				existingParent.AddNode(newNode);
				newNode = existingParent;
			}

			// existingParent != null
			existingParent.AddNode(newNode);
			parentSet.Add(newNode, existingParent.TreePath);
		}

		/// <summary>
		/// Lists "ID (path)" for the node and for every descendant with a non-empty ID,
		/// depth-first; it is used only for the duplicate warning.
		/// </summary>
		private static IEnumerable<string> GetLeafNodeIDs(EntityTypeNode node)
		{
			if (!node.ID.IsEmpty)
			{
				yield return string.Format("{0} ({1})", node.ID, node.TypePath);
			}
			foreach (EntityTypeNode child in node.Children)
			{
				foreach (string leafNodeIDs in GetLeafNodeIDs(child))
				{
					yield return leafNodeIDs;
				}
			}
		}

		/// <summary>
		/// An immutable pair of a change kind and a resource ID, as received from the monitor.
		/// </summary>
		private struct QueuedResourceChange
		{
			private readonly RENNOTIX.Tools.Resource.ResourceChange change;
			private readonly RENNOTIX.Tools.G2Utility.ResourceID resource;

			public QueuedResourceChange(RENNOTIX.Tools.Resource.ResourceChange change, RENNOTIX.Tools.G2Utility.ResourceID resource)
			{
				this.change = change;
				this.resource = resource;
			}

			public RENNOTIX.Tools.Resource.ResourceChange Change { get { return this.change; } }
			public RENNOTIX.Tools.G2Utility.ResourceID Resource { get { return this.resource; } }
		}

		/// <summary>
		/// Every ID with an Added or Removed event goes into replacedResourceIDs, and the DiffList
		/// records the same events; any other change kind is ignored. Whatever is still in
		/// replacedResourceIDs after the removal below is removed and re-added by
		/// ProcessResourceChanges.
		/// </summary>
		private static void GetChangeGroups(IEnumerable<QueuedResourceChange> changes, out RENNOTIX.Tools.G2Utility.DiffList<RENNOTIX.Tools.G2Utility.ResourceID> resourceIDDiff, out RENNOTIX.Tools.G2Utility.Set<RENNOTIX.Tools.G2Utility.ResourceID> replacedResourceIDs)
		{
			resourceIDDiff = new Tools.G2Utility.DiffList<Tools.G2Utility.ResourceID>();
			replacedResourceIDs = new Tools.G2Utility.Set<Tools.G2Utility.ResourceID>();

			foreach (var queuedChange in changes)
			{
				if (queuedChange.Change == RENNOTIX.Tools.Resource.ResourceChange.Added)
				{
					resourceIDDiff.Add(queuedChange.Resource);
					replacedResourceIDs.Add(queuedChange.Resource);
				}
				else if (queuedChange.Change == RENNOTIX.Tools.Resource.ResourceChange.Removed)
				{
					resourceIDDiff.Remove(queuedChange.Resource);
					replacedResourceIDs.Add(queuedChange.Resource);
				}
			}
			// The queue is read in arrival order, so for one ID the last Added or Removed event
			// decides which diff bucket it ends in.
			replacedResourceIDs.RemoveRange(resourceIDDiff.Changed);
		}
		/// <summary>
		/// Reads each resource's current properties. An ID without LogicalEntityType gets no entry
		/// and is therefore not re-inserted. A category is overwritten only when the property is
		/// present, so an older stored category otherwise stays.
		/// </summary>
		private Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> GetNewTypePaths(IEnumerable<RENNOTIX.Tools.G2Utility.ResourceID> addedResourceIDs, IEnumerable<RENNOTIX.Tools.G2Utility.ResourceID> modifiedResourceIDs)
		{
			Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> newTypePaths = new Dictionary<Tools.G2Utility.ResourceID, string>();
			foreach (Tools.G2Utility.ResourceID resourceID in addedResourceIDs.Concat(modifiedResourceIDs))
			{
				Dictionary<string, string> props = RENNOTIX.Tools.G2Utility.Singleton<Tools.Resource.ResourceDatabase>.Instance.GetResourceProperties(resourceID);
				string typePath;
				if (props.TryGetValue("LogicalEntityType", out typePath))
				{
					string categoryName;
					if (props.TryGetValue("Category", out categoryName))
						this.resourceIDCategory[resourceID] = categoryName;
					newTypePaths[resourceID] = typePath;
				}
			}
			return newTypePaths;
		}

		/// <summary>
		/// Finds old paths by matching node IDs across all registered nodes. The scan is skipped
		/// when there is nothing to look up, and it must run before RemoveType changes the tree.
		/// </summary>
		private Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> GetOldTypePaths(System.Collections.Generic.ICollection<RENNOTIX.Tools.G2Utility.ResourceID> removedResourceIDs, RENNOTIX.Tools.G2Utility.Set<RENNOTIX.Tools.G2Utility.ResourceID> modifiedResourceIDs)
		{
			Dictionary<RENNOTIX.Tools.G2Utility.ResourceID, string> oldTypePaths = new Dictionary<Tools.G2Utility.ResourceID, string>();
			if (!RENNOTIX.Tools.G2Utility.EnumerableUtil.IsEmpty(removedResourceIDs) || !modifiedResourceIDs.IsEmpty)
			{
				foreach (EntityTypeNode node in this.nodes.Values)
				{
					if (removedResourceIDs.Contains(node.ID) || modifiedResourceIDs.Contains(node.ID))
						oldTypePaths.Add(node.ID, node.TypePath);
				}
			}
			return oldTypePaths;
		}
	}
}
