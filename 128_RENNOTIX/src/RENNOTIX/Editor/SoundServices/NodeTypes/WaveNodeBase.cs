using RENNOTIX.Tools.G2Utility;
using TreeNode = Aga.Controls.Tree.Node;

namespace RENNOTIX.Editor.SoundServices.NodeTypes
{
	/// <summary>
	/// Base of the wave tree nodes: a tree node for a resource, placed below its parent.
	/// </summary>
	public abstract class WaveNodeBase : TreeNode
	{
		/// <summary>
		/// Construct this node with a parent
		/// </summary>
		/// <param name="parent">Parent of this node, or null for root</param>
		/// <param name="id">ResourceID for this node in the tree</param>
		protected WaveNodeBase(WaveNodeBase parent, ResourceID id)
			: base(id.ToString())
		{
			Parent = parent;
		}

		/// <summary>
		/// See if this node is a folder
		/// </summary>
		public abstract bool IsFolder { get; }
	}
}
