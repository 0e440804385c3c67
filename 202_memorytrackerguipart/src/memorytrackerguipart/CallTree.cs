/*
 * Builds a call-tree view of recorded memory events for an Aga TreeView. The stack frames of each
 * event are merged into a prefix tree of CallStackNode objects keyed by frame address, and every
 * node on an event's path adds that event's size and one to its count. A CallTreeNode wraps one or
 * more such nodes. On demand it resolves their child addresses to names through the IProcessor and
 * merges children that resolve to the same name. CallTreeModel rebuilds these trees from an
 * AllocationHistory while holding a lock on it, then raises StructureChanged so the view reloads.
 */
using System;
using System.Collections.Generic;
using memorytracker;
using Aga.Controls.Tree;
using RENNOTIX.Tools.G2Utility;

namespace memorytrackerguipart
{
	public class CallStackNode
	{
		private ulong address;
		private ulong allocSize;
		private int allocCount;


		#region properties

		public ulong Address
		{
			get { return address; }
		}

		public ulong AllocSize
		{
			get { return allocSize; }
		}

		public int AllocCount
		{
			get { return allocCount; }
		}

		public IEnumerable<CallStackNode> Children
		{
			get { return children.Values; }
		}

		public bool IsLeaf
		{
			get { return children.Count == 0; }
		}

		#endregion properties


		public CallStackNode( ulong address )
		{
			this.address = address;
			allocSize = 0;
			allocCount = 0;
		}


		/// <summary>
		/// Keyed by frame address, so stacks that share a frame at the same depth under the same
		/// parent share one child node.
		/// </summary>
		private Dictionary<ulong, CallStackNode> children = new Dictionary<ulong, CallStackNode>();


		/// <summary>
		/// Adds allocSize and one count to this node, then descends one frame per depth until depth
		/// reaches the stack length. With invert false, frames are taken from the end of the array:
		/// for stack [a,b,c] the path is root→c→b→a. With invert true it is root→a→b→c. Callers
		/// start at depth 0 on a root node whose address is unused.
		/// </summary>
		public void AddStack( ulong[] stack, int depth, ulong allocSize, bool invert )
		{
			this.allocSize += allocSize;
			allocCount++;

			// At full depth this node holds the last frame and gets no child, so an empty stack
			// only adds to the root.
			if( stack.Length == depth )
				return;

			int idx;
			if( invert )
				idx = depth;
			else
				idx = stack.Length - depth - 1;

			CallStackNode child;
			if( !children.TryGetValue( stack[idx], out child ) )
			{
				child = new CallStackNode( stack[idx] );
				children.Add( stack[idx], child );
			}

			child.AddStack( stack, depth+1, allocSize, invert );
		}
	}

	public class CallTreeNode
	{
		#region properties

		public string Text
		{
			get { return text; }
		}

		public String AllocSize
		{
			get { return allocSize.ToString(); }
		}

		public String AllocCount
		{
			get { return allocCount.ToString(); }
		}

		/// <summary>
		/// Built on the first read of Children or IsLeaf and then cached, so address resolution
		/// happens only when the tree asks for a node's children.
		/// </summary>
		public IEnumerable<CallTreeNode> Children
		{
			get
			{
				if( children == null )
					GenerateChildren();
				return children;
			}
		}

		public bool IsLeaf
		{
			get
			{
				if( children == null )
					GenerateChildren();
				return children.Count == 0;
			}
		}

		#endregion properties


		protected string text;
		private ulong allocSize;
		private int allocCount;

		private IProcessor resolver;

		private List<CallStackNode> stackNodes;

		private List<CallTreeNode> children;


		/// <summary>
		/// Totals are sums over all merged stack nodes and are fixed here; later additions to those
		/// nodes are not reflected.
		/// </summary>
		public CallTreeNode( string text, List<CallStackNode> stackNodes, IProcessor resolver )
		{
			this.text = text;

			this.stackNodes = stackNodes;
			this.resolver = resolver;

			allocSize = 0;
			allocCount = 0;
			foreach( var topNode in stackNodes )
			{
				allocSize += topNode.AllocSize;
				allocCount += topNode.AllocCount;
			}
		}

		/// <summary>
		/// Groups the children of every merged node by resolved name. For example, two different
		/// return addresses in the same function become one row that combines both subtrees and
		/// their sizes.
		/// </summary>
		private void GenerateChildren()
		{
			MultiMap<string, CallStackNode> groups = new MultiMap<string, CallStackNode>();

			foreach( var curNode in stackNodes )
				foreach( var child in curNode.Children )
				{
					string name = resolver.ResolveAddress( child.Address );
					groups[name].Add( child );
				}

			children = new List<CallTreeNode>();
			foreach( var key in groups.Keys )
				children.Add( new CallTreeNode( key, groups[key], resolver ) );
			// Returns -1 when a has the larger size, so the biggest consumers come first.
			children.Sort( (CallTreeNode a, CallTreeNode b) => { return a.allocSize == b.allocSize ? 0 : a.allocSize < b.allocSize ? 1 : -1; } );
		}
	}

	public class CallTreeModel : ITreeModel
	{
		#region ITreeModel Members

		/// <summary>
		/// An empty path asks for the top level: one root in allocation mode, or the allocation and
		/// free roots in events mode.
		/// </summary>
		public System.Collections.IEnumerable GetChildren( TreePath treePath )
		{
			if( treePath.IsEmpty() )
			{
				if( !eventsMode )
					return new[] { root };
				else
					return new[] { allocRoot, freeRoot };
			}
			CallTreeNode node = treePath.LastNode as CallTreeNode;
			return node.Children;
		}

		/// <summary>
		/// The top level is never a leaf.
		/// </summary>
		public bool IsLeaf( TreePath treePath )
		{
			if( treePath.IsEmpty() )
				return false;

			CallTreeNode node = treePath.LastNode as CallTreeNode;
			return node.IsLeaf;
		}

		#pragma warning disable 0067
		/// <summary>
		/// Empty delegate initializers let these events be raised without a null check; only
		/// StructureChanged is raised here.
		/// </summary>
		public event EventHandler<TreeModelEventArgs> NodesChanged = delegate { };
		public event EventHandler<TreeModelEventArgs> NodesInserted = delegate { };
		public event EventHandler<TreeModelEventArgs> NodesRemoved = delegate { };
		public event EventHandler<TreePathEventArgs> StructureChanged = delegate { };
		#pragma warning restore 0067

		#endregion

		private AllocationHistory history;
		private IEnumerable<int> eventIndices;
		private IEnumerable<int> allocIndices;
		private IEnumerable<int> freeIndices;
		private CallTreeNode root;

		private bool eventsMode;
		private CallTreeNode allocRoot;
		private CallTreeNode freeRoot;

		private readonly IProcessor resolver;


		public CallTreeModel( IProcessor resolver )
		{
			this.resolver = resolver;
			root = new CallTreeNode( "ROOT", new List<CallStackNode>(), resolver );
		}


		/// <summary>
		/// Shows a single empty "ALLOCATIONS" root and forgets the history, so Repopulate does
		/// nothing until the next Populate call.
		/// </summary>
		public void ClearData()
		{
			eventsMode = false;
			CallStackNode newNode = new CallStackNode( 0 );
			root = new CallTreeNode( "ALLOCATIONS", new List<CallStackNode> { newNode }, resolver );
			OnStructureChanged();

			history = null;
			eventIndices = null;
			allocIndices = null;
			freeIndices = null;
		}

		/// <summary>
		/// Rebuilds from the history and indices stored by the last Populate call, for example to
		/// switch inversion, keeping that call's mode.
		/// </summary>
		public void Repopulate( bool invert )
		{
			if( history == null )
				return;

			if( eventsMode )
				PopulateWithEvents( history, allocIndices, freeIndices, invert );
			else
				PopulateWithAllocations( history, eventIndices, invert );
		}

		public void PopulateWithAllocations( AllocationHistory history, IEnumerable<int> eventIndices, bool invert )
		{
			eventsMode = false;
			this.history = history;
			this.eventIndices = eventIndices;

			CallStackNode newNode = new CallStackNode( 0 );
			// The history is read only while holding its lock, and the new root replaces the old
			// one inside the same lock.
			lock( history )
			{
				foreach( int index in eventIndices )
				{
					AllocationInfo info = history.GetMemoryEvent( index ).AllocationInfo;
					newNode.AddStack( info.stack.Frames, 0, info.size, invert );
				}

				root = new CallTreeNode( "ALLOCATIONS", new List<CallStackNode> { newNode }, resolver );
			}

			OnStructureChanged();
		}

		public void PopulateWithEvents( AllocationHistory history, IEnumerable<int> allocIndices, IEnumerable<int> freeIndices, bool invert )
		{
			eventsMode = true;
			this.history = history;
			this.allocIndices = allocIndices;
			this.freeIndices = freeIndices;

			CallStackNode newAllocNode = new CallStackNode( 0 );
			CallStackNode newFreeNode = new CallStackNode( 0 );
			lock( history )
			{
				foreach( int index in allocIndices )
				{
					MemoryEvent me = history.GetMemoryEvent( index );
					AllocationInfo info = me.AllocationInfo;
					newAllocNode.AddStack( info.stack.Frames, 0, info.size, invert );
				}
				foreach( int indexFree in freeIndices )
				{
					MemoryEvent meFree = history.GetMemoryEvent(indexFree);
					FreeInfo infoFree = meFree.FreeInfo;
					// A free event's size is taken from the allocation event it refers to, so free
					// totals count the bytes released.
					AllocationInfo infoFreeAlloc = history.GetMemoryEvent(history.GetMemoryEvent(indexFree).AllocationEventIndex).AllocationInfo;
					// Frees without a recorded stack are skipped entirely and add neither size nor
					// count.
					if( infoFree.stack != null )
						newFreeNode.AddStack( infoFree.stack.Frames, 0, infoFreeAlloc.size, invert );
				}

				allocRoot = new CallTreeNode( "ALLOCATION EVENTS", new List<CallStackNode> { newAllocNode }, resolver );
				freeRoot = new CallTreeNode( "FREE EVENTS", new List<CallStackNode> { newFreeNode }, resolver );
			}

			OnStructureChanged();
		}

		public void OnStructureChanged()
		{
			StructureChanged( this, new TreePathEventArgs() );
		}
	}
}
