/*
 * Builds a lazily expanded tree that compares an old and a new version of a runtime resource
 * graph, where each node is also the bindable list of its own visible children for a grid. A root
 * wraps a diff item's per-version source nodes in placeholder references. Load walks each
 * version's Users and merges the references by target node ID, so one child stands for the same
 * node in both versions. Every child is kept in a prototype map, and only the children that pass
 * the filter go into the bound list. Per-version event bindings keep the tree live: Users changes
 * update children one by one, state changes make the parent test a child against the filter again,
 * and filter or diff-item changes reload the children.
 */
namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using Base.Model.EngineResourceGraph;
	using JetBrains.Annotations;
	using Tools.G2Utility;
	using Tools.G2Utility.Collections;
	using Tools.Base;

	internal sealed class ResourceProfilerNode : DisposableUtil.ManagedStrictDisposable, IBindingList, ITypedList
	{
		private const bool ENABLE_XCEED_GRID_WORKAROUND = true;

		/// <summary>
		/// Has no parent, a filter that accepts everything and no references, so IsLeaf is true and
		/// NodeID is null because the node is neither a root nor non-empty.
		/// </summary>
		public ResourceProfilerNode()
			: this(null, new DummyFilterProvider(), new EnumDictionary<DataVersion, ResourceReference>())
		{
		}

		/// <summary>
		/// A child shares its parent's filter provider, so one FilterChanged event reaches every
		/// node in the tree and each loaded node reloads.
		/// </summary>
		public ResourceProfilerNode(ResourceProfilerNode parent, IDictionary<DataVersion, ResourceReference> references)
			: this(parent, parent.FilterProvider, references)
		{
		}

		public ResourceProfilerNode(IFilterProvider<IRuntimeResourceGraphNode> filterProvider, DiffRuntimeResourceNode diffItem)
			: this(null, filterProvider, GetSourceNodes(diffItem))
		{
			this.diffItem = diffItem;
			// Unsubscribed again in DisposeManagedResources.
			diffItem.SourceNodeChanged += diffItem_SourceNodeChanged;
		}


		[DisplayName("Name")]
		public IRuntimeResourceGraphNode CanonicalInnerNode
		{
			get
			{
				// Uses the first reference, so it throws when the node has no references.
				return CanonicalReference.Source;
			}
		}

		[DisplayName("Versions")]
		public string VersionsString
		{
			get
			{
				// For example, a node with only an Old reference shows "Old", and an empty root
				// shows "None".
				bool hasOldVersion = HasVersion(DataVersion.Old);
				bool hasNewVersion = HasVersion(DataVersion.New);
				if (hasNewVersion)
				{
					if (!hasOldVersion)
					{
						return "New";
					}
					else
					{
						return "Both";
					}
				}
				else
				{
					if (hasOldVersion)
					{
						return "Old";
					}
					else
					{
						return "None";
					}
				}
			}
		}

		[DisplayName("Streaming Policy on Reference")]
		[UsedImplicitly]
		public StreamingPolicy? NewReferenceStreamingPolicy
		{
			get
			{
				return GetReferenceStreamingPolicy(DataVersion.New);
			}
		}

		[DisplayName("Streaming Policy on Reference (old)")]
		[UsedImplicitly]
		public StreamingPolicy? OldReferenceStreamingPolicy
		{
			get
			{
				return GetReferenceStreamingPolicy(DataVersion.Old);
			}
		}


		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(typeof (ResourceProfilerNode));
			// The grid gets exactly these four columns whatever listAccessors holds. Each string
			// must match a property name, or the indexer yields null.
			return new PropertyDescriptorCollection(
				new[]
				{
					descriptors["CanonicalInnerNode"],
					descriptors["VersionsString"],
					descriptors["NewReferenceStreamingPolicy"],
					descriptors["OldReferenceStreamingPolicy"]
				});
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return string.Empty;
		}

		public bool IsLeaf
		{
			get
			{
				// isLeaf is set once any attached source is a graph root. A node with no
				// references has nothing to expand either.
				return isLeaf || EnumerableUtil.IsNullOrEmpty(references);
			}
		}

		public bool IsRoot
		{
			get
			{
				return diffItem != null;
			}
		}

		public bool IsDisposed
		{
			get
			{
				return base.IsDisposed;
			}
		}

		public RuntimeResourceGraphNodeID NodeID
		{
			get
			{
				if (!IsEmpty)
				{
					// A non-empty node takes its ID from the canonical source. This ID is the key
					// in the parent's childPrototypeMap.
					return CanonicalInnerNode.NodeID;
				}
				else
				{
					if (!IsRoot)
					{
						return null;
					}
					// An empty root falls back to the diff item's ID. An empty non-root has no ID,
					// which is why UpdateChildren reads the ID before clearing a version.
					return new RuntimeResourceGraphNodeID(diffItem.ID);
				}
			}
		}

		public ResourceReference GetVersionContents(DataVersion version)
		{
			ResourceReference reference;
			// TryGetValue leaves reference null when the version is absent.
			references.TryGetValue(version, out reference);
			return reference;
		}

		public bool HasVersion(DataVersion version)
		{
			return references.ContainsKey(version);
		}

		public IEnumerable<KeyValuePair<DataVersion, ResourceReference>> Versions
		{
			get
			{
				return references;
			}
		}

		public void Load()
		{
			// The flag makes repeated calls do nothing. Reload clears it first to force a rebuild.
			if (!loaded)
			{
				loaded = true;
				if (!isLeaf)
				{
					// Merges per ID. If the old source has a user X, and the new source has users
					// X and Y, this gives X with {Old, New} and Y with {New}.
					Dictionary<RuntimeResourceGraphNodeID, EnumDictionary<DataVersion, ResourceReference>> childRefMap = new Dictionary<RuntimeResourceGraphNodeID, EnumDictionary<DataVersion, ResourceReference>>();

					foreach (var versionReference in references)
					{
						// The cast throws when the assertion does not hold.
						G2Debug.Assert(versionReference.Value.Source is IRuntimeResourceNode);
						IRuntimeResourceNode srcNode = (IRuntimeResourceNode) versionReference.Value.Source;
						foreach (ResourceReference reference in srcNode.Users)
						{
							childRefMap.GetValueOrAddNew(reference.Source.NodeID)[versionReference.Key] = reference;
						}
					}

					{
						// The old children are disposed only after the new ones are bound, so the
						// grid never holds disposed nodes.
						List<ResourceProfilerNode> oldChildren = new List<ResourceProfilerNode>(childPrototypeMap.Values);
						childPrototypeMap.Clear();

						foreach (EnumDictionary<DataVersion, ResourceReference> refs in childRefMap.Values)
						{
							ResourceProfilerNode newItem = new ResourceProfilerNode(this, refs);
							childPrototypeMap.Add(newItem.NodeID, newItem);
						}
						// The bound list gets only the children that pass the filter. The map
						// keeps the filtered-out ones, so a later state change can show them
						// again.
						children.ReplaceBindingListContents(childPrototypeMap.Values.Where(IsChildNodeIncluded));
						DisposeAll(oldChildren);
					}
				}
			}
		}

		/// <summary>
		/// Clears the bound list before disposing, because the map's values include every bound
		/// child.
		/// </summary>
		public void Unload()
		{
			if (loaded)
			{
				loaded = false;
				children.Clear();
				DisposeAll(childPrototypeMap.Values);
				childPrototypeMap.Clear();
			}
		}


		#region IBindingList

		public void AddIndex(PropertyDescriptor property)
		{
			((IBindingList) children).AddIndex(property);
		}

		/// <summary>
		/// The list is read-only in structure: adding, inserting, removing and setting items all
		/// throw, while sorting, search and indexing delegate to children.
		/// </summary>
		public object AddNew()
		{
			throw new NotSupportedException();
		}

		public bool AllowEdit
		{
			get
			{
				return false;
			}
		}

		public bool AllowNew
		{
			get
			{
				return false;
			}
		}

		public bool AllowRemove
		{
			get
			{
				return true;
			}
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			((IBindingList) children).ApplySort(property, direction);
		}

		public int Find(PropertyDescriptor property, object key)
		{
			return ((IBindingList) children).Find(property, key);
		}

		public bool IsSorted
		{
			get
			{
				return ((IBindingList) children).IsSorted;
			}
		}

		/// <summary>
		/// Raised from children_ListChanged with this node as sender, so the grid sees each change
		/// of the child list as a change of this node.
		/// </summary>
		public event ListChangedEventHandler ListChanged;

		public void RemoveIndex(PropertyDescriptor property)
		{
			((IBindingList) children).RemoveIndex(property);
		}

		public void RemoveSort()
		{
			((IBindingList) children).RemoveSort();
		}

		public ListSortDirection SortDirection
		{
			get
			{
				return ((IBindingList) children).SortDirection;
			}
		}

		public PropertyDescriptor SortProperty
		{
			get
			{
				return ((IBindingList) children).SortProperty;
			}
		}

		public bool SupportsChangeNotification
		{
			get
			{
				return ((IBindingList) children).SupportsChangeNotification;
			}
		}

		public bool SupportsSearching
		{
			get
			{
				return ((IBindingList) children).SupportsSearching;
			}
		}

		public bool SupportsSorting
		{
			get
			{
				return ((IBindingList) children).SupportsSorting;
			}
		}

		#endregion

		#region IList

		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			return ((IList) children).Contains(value);
		}

		public int IndexOf(object value)
		{
			return ((IList) children).IndexOf(value);
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public bool IsFixedSize
		{
			get
			{
				return ((IList) children).IsFixedSize;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public object this[int index]
		{
			get
			{
				return ((IList) children)[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		#endregion

		#region ICollection

		public void CopyTo(Array array, int index)
		{
			((ICollection) children).CopyTo(array, index);
		}

		public int Count
		{
			get
			{
				return ((ICollection) children).Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return ((ICollection) children).IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return ((ICollection) children).SyncRoot;
			}
		}

		#endregion

		#region IEnumerable

		public IEnumerator GetEnumerator()
		{
			return ((IEnumerable) children).GetEnumerator();
		}

		#endregion


		protected override void DisposeManagedResources()
		{
			// Unsubscribes from the filter and from children first, so Unload's Clear does not
			// raise ListChanged and a filter change cannot reload a half-disposed node.
			if (IsDisposed)
			{
				return;
			}

			filterProvider.FilterChanged -= filterProvider_FilterChanged;
			children.ListChanged -= children_ListChanged;

			Unload();

			// DetachSourceNode changes only eventBindings, so enumerating references here is not
			// disturbed. references is cleared after the loop.
			foreach (ResourceReference reference in references.Values)
			{
				DetachSourceNode(reference);
			}
			references.Clear();

			if (diffItem != null)
			{
				diffItem.SourceNodeChanged -= diffItem_SourceNodeChanged;
				diffItem = null;
			}
		}


		/// <summary>
		/// The subset of childPrototypeMap that currently passes the filter, in display order.
		/// </summary>
		private readonly BindingList<ResourceProfilerNode> children = new BindingList<ResourceProfilerNode>();
        /// <summary>
        /// All loaded children keyed by NodeID, whether they pass the filter or not. This map owns
        /// them and disposes them.
        /// </summary>
        private readonly Dictionary<RuntimeResourceGraphNodeID, ResourceProfilerNode> childPrototypeMap = new Dictionary<RuntimeResourceGraphNodeID, ResourceProfilerNode>();
		/// <summary>
		/// Holds one binding per version, with the same keys as references.
		/// </summary>
		private readonly IDictionary<DataVersion, EventBinding> eventBindings = new EnumDictionary<DataVersion, EventBinding>();


		/// <summary>
		/// references must be assigned before AttachSourceNode, because the binding's version is
		/// looked up in it.
		/// </summary>
		private ResourceProfilerNode(ResourceProfilerNode parent, IFilterProvider<IRuntimeResourceGraphNode> filterProvider, IDictionary<DataVersion, ResourceReference> references)
		{
			this.parent = parent;
			this.filterProvider = filterProvider;
			filterProvider.FilterChanged += filterProvider_FilterChanged;

			this.references = references;

			foreach (ResourceReference reference in references.Values)
			{
				AttachSourceNode(reference);
			}

			children.ListChanged += children_ListChanged;
		}

		private ResourceReference CanonicalReference
		{
			get
			{
				return references.Values.First();
			}
		}

		private IFilterProvider<IRuntimeResourceGraphNode> FilterProvider
		{
			get
			{
				return filterProvider;
			}
		}



		private void DetachSourceNode(ResourceReference reference)
		{
			// Finds the version by matching the source object, so this must run while the
			// reference is still in references. SetVersionContents keeps that order.
			DataVersion version = FindSourceNodeVersion(reference.Source);
			eventBindings[version].Dispose();
			eventBindings.Remove(version);
		}

		private void AttachSourceNode(ResourceReference reference)
		{
			// isLeaf is only ever set here and is never cleared.
			if (reference.Source.IsRoot)
			{
				isLeaf = true;
			}

			eventBindings[FindSourceNodeVersion(reference.Source)] = new EventBinding(this, reference.Source);
		}



		#region children_ListChanged

		private void children_ListChanged(object sender, ListChangedEventArgs e)
		{
			ListChangedEventHandler handler = ListChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion

		#region diffItem_SourceNodeChanged

		private void diffItem_SourceNodeChanged(DataVersion version, IRuntimeResourceNode newNode)
		{
			// A null node removes that version. Either way, the children are rebuilt from the new
			// sources.
			SetVersionContents(version, newNode != null ? CreateDummyReference(newNode) : null);
			Reload();
		}

		#endregion

		#region filterProvider_FilterChanged

		private void filterProvider_FilterChanged()
		{
			Reload();
		}

		#endregion

		#region OnRuntimeResourceGraphNodeStateChanged

		private void OnRuntimeResourceGraphNodeStateChanged(IRuntimeResourceGraphNode srcNode, RuntimeResourceGraphNodeStateChangedEventArgs e)
		{
			// Roots have no parent and ignore state changes. A child asks its parent to test it
			// against the filter again.
			if (parent != null)
			{
				parent.OnChildRuntimeResourceGraphNodeStateChanged(this);
			}
		}

		private void OnChildRuntimeResourceGraphNodeStateChanged(ResourceProfilerNode childNode)
		{
			// Changes only the bound list, adding at the end. The prototype map is left as it is.
			int childNodeIndex = children.IndexOf(childNode);
			bool isAtBindingList = (childNodeIndex != -1);
			bool include = IsChildNodeIncluded(childNode);
			if (!isAtBindingList)
			{
				if (include)
				{
					children.Add(childNode);
				}
			}
			else
			{
				if (!include)
				{
					children.RemoveAt(childNodeIndex);
				}
			}
		}

		#endregion

		#region OnUsersCollectionChanged

		private void OnUsersCollectionChanged(IRuntimeResourceNode senderNode, NotifyCollectionChangedEventArgs e)
		{
			// Nothing is tracked before Load, because Load reads Users afresh.
			if (!loaded)
			{
				return;
			}

			DataVersion version = FindSourceNodeVersion(senderNode);
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				{
					UpdateChildren(version, e.NewItems.Cast<ResourceReference>(), new ResourceReference[0]);
					break;
				}
				case NotifyCollectionChangedAction.Remove:
				{
					UpdateChildren(version, new ResourceReference[0], e.OldItems.Cast<ResourceReference>());
					break;
				}
				case NotifyCollectionChangedAction.Replace:
				{
					UpdateChildren(version, e.NewItems.Cast<ResourceReference>(), e.OldItems.Cast<ResourceReference>());
					break;
				}
				case NotifyCollectionChangedAction.Reset:
				{
					// A reset gives no item lists, so everything is rebuilt.
					Reload();
					break;
				}
			}
		}

		private void UpdateChildren(DataVersion version, IEnumerable<ResourceReference> addedReferences,
									IEnumerable<ResourceReference> removedReferences)
		{
			// Removed references must be in the map, or the indexer throws.
			Set<ResourceProfilerNode> removedItems = new Set<ResourceProfilerNode>();
			removedItems.AddRange(
				removedReferences.Select(removedReference => childPrototypeMap[removedReference.Source.NodeID]));

			foreach (ResourceReference reference in addedReferences)
			{
				ResourceProfilerNode existingChildProto;
				// A Replace of X by X finds X here. Its version is updated and it is taken back
				// out of removedItems, so it survives.
				if (childPrototypeMap.TryGetValue(reference.Source.NodeID, out existingChildProto))
				{
					existingChildProto.SetVersionContents(version, reference);
					removedItems.Remove(existingChildProto);
				}
				else
				{
					IDictionary<DataVersion, ResourceReference> refs = new EnumDictionary<DataVersion, ResourceReference>();
					refs[version] = reference;
					ResourceProfilerNode newItem = new ResourceProfilerNode(this, refs);
					// A new child goes into the map in any case, but into the bound list only if a
					// version passes the filter.
					if (IsChildNodeIncluded(newItem))
					{
						children.Add(newItem);
					}
					childPrototypeMap.Add(newItem.NodeID, newItem);
				}
			}

			foreach (ResourceProfilerNode item in removedItems)
			{
				// The ID is read before clearing, because an empty non-root node reports a null
				// NodeID.
				RuntimeResourceGraphNodeID itemID = item.NodeID;
				item.SetVersionContents(version, null);
				// A child that still holds another version stays. For example, X with {Old, New}
				// keeps Old when New is removed.
				if (item.IsEmpty)
				{
					children.Remove(item);
					childPrototypeMap.Remove(itemID);
					item.Dispose();
				}
			}
		}

		#endregion


		private bool IsEmpty
		{
			get
			{
				return EnumerableUtil.IsEmpty(references);
			}
		}

		private bool IsReferenceIncluded(ResourceReference reference)
		{
			return filterProvider.Filter(reference.Source);
		}

		private bool IsChildNodeIncluded(ResourceProfilerNode node)
		{
			// A child is included if any of its versions passes the filter.
			foreach (KeyValuePair<DataVersion, ResourceReference> refPair in node.Versions)
			{
				if (IsReferenceIncluded(refPair.Value))
				{
					return true;
				}
			}

			return false;
		}

		private StreamingPolicy? GetReferenceStreamingPolicy(DataVersion version)
		{
			ResourceReference reference;
			// Returns null when the version is absent, which tells "no reference" apart from a
			// real policy.
			if (!references.TryGetValue(version, out reference))
			{
				return null;
			}

			return reference.StreamingPolicy;
		}

		private void SetVersionContents(DataVersion version, ResourceReference newReference)
		{
			// Detaches before removing and adds before attaching, because FindSourceNodeVersion
			// searches references. A null newReference only removes the version.
			if (references.ContainsKey(version))
			{
				DetachSourceNode(references[version]);
				references.Remove(version);
			}

			if (newReference != null)
			{
				references[version] = newReference;
				AttachSourceNode(newReference);
			}
		}


		private void Reload()
		{
			// Unloaded nodes ignore the change and pick up current data on their next Load.
			if (loaded)
			{
				loaded = false;
				Load();
			}
		}

		private DataVersion FindSourceNodeVersion(IRuntimeResourceGraphNode sourceNode)
		{
			foreach (KeyValuePair<DataVersion, ResourceReference> pair in references)
			{
				// Matches by identity, not by equality.
				if (ReferenceEquals(pair.Value.Source, sourceNode))
				{
					return pair.Key;
				}
			}

			// An unknown node fails in debug builds and falls back to Old.
			G2Debug.Fail("Unknown node.");
			return DataVersion.Old;
		}


		private static IDictionary<DataVersion, ResourceReference> GetSourceNodes(DiffRuntimeResourceNode diffItem)
		{
			IDictionary<DataVersion, ResourceReference> references = new EnumDictionary<DataVersion, ResourceReference>();
			foreach (var pair in diffItem.SourceNodes)
			{
				references[pair.Key] = CreateDummyReference(pair.Value);
			}
			return references;
		}

		private static ResourceReference CreateDummyReference(IRuntimeResourceNode source)
		{
			// The diff item gives only nodes, so a placeholder reference wraps each one with fixed
			// settings; the streaming policy shown for a root is therefore always NonStreamable.
			return new ResourceReference(source, null, false, StreamingPolicy.NonStreamable);
		}

		private static void DisposeAll<T>(IEnumerable<T> items) where T : IDisposable
		{
			// Unload passes childPrototypeMap.Values directly and clears the map only after this
			// loop.
			foreach (T item in items)
			{
				IDisposable disposable = item;
				disposable.Dispose();
			}
		}


		private DiffRuntimeResourceNode diffItem;

		private bool loaded;
		private bool isLeaf;

		private readonly IDictionary<DataVersion, ResourceReference> references;

		private readonly ResourceProfilerNode parent;
		private readonly IFilterProvider<IRuntimeResourceGraphNode> filterProvider;


		/// <summary>
		/// Accepts every node and never raises FilterChanged, so the empty accessors keep no
		/// subscribers.
		/// </summary>
		private sealed class DummyFilterProvider : IFilterProvider<IRuntimeResourceGraphNode>
		{
			public event Action FilterChanged
			{
				add
				{
				}
				remove
				{
				}
			}

			public Func<IRuntimeResourceGraphNode, bool> Filter
			{
				get
				{
					return True;
				}
			}


			private static bool True(IRuntimeResourceGraphNode node)
			{
				return true;
			}
		}


		/// <summary>
		/// Connects one version's source node to its profiler node, forwarding Users changes and
		/// state changes. Dispose removes both handlers.
		/// </summary>
		private sealed class EventBinding : DisposableUtil.ManagedStrictDisposable
		{
			private readonly ResourceProfilerNode profilerNode;
			private readonly IRuntimeResourceGraphNode srcNode;


			public EventBinding(ResourceProfilerNode profilerNode, IRuntimeResourceGraphNode srcNode)
			{
				this.srcNode = srcNode;
				this.profilerNode = profilerNode;
				IRuntimeResourceNode resourceNode = srcNode as IRuntimeResourceNode;
				if (resourceNode != null)
				{
					((INotifyCollectionChanged) resourceNode.Users).CollectionChanged += srcNode_Users_CollectionChanged;
				}
				srcNode.RuntimeResourceGraphNodeStateChanged += srcNode_RuntimeResourceGraphNodeStateChanged;
			}

			private void srcNode_RuntimeResourceGraphNodeStateChanged(RuntimeResourceGraphNodeStateChangedEventArgs e)
			{
				profilerNode.OnRuntimeResourceGraphNodeStateChanged(srcNode, e);
			}

			private void srcNode_Users_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				// The cast holds because this handler is attached only when srcNode is an
				// IRuntimeResourceNode.
				profilerNode.OnUsersCollectionChanged((IRuntimeResourceNode) srcNode, e);
			}


			protected override void DisposeManagedResources()
			{
				if (IsDisposed)
				{
					return;
				}
				IRuntimeResourceNode resourceNode = srcNode as IRuntimeResourceNode;
				// Removes the Users handler only when the node still exposes Users.
				if (resourceNode != null && resourceNode.Users != null)
				{
					((INotifyCollectionChanged) resourceNode.Users).CollectionChanged -= srcNode_Users_CollectionChanged;
				}
				srcNode.RuntimeResourceGraphNodeStateChanged -= srcNode_RuntimeResourceGraphNodeStateChanged;
			}
		}
	}
}
