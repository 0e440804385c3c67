using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.SoundServices.NodeTypes
{
	/// <summary>
	/// Sound node with no children
	/// </summary>
	public class WaveFileNode : WaveNodeBase
	{

		#region Construction

		/// <summary>
		/// Construct this node with a parent
		/// </summary>
		/// <param name="parent">Parent of this node, or null for root</param>
		/// <param name="id">ResourceID for this node in the tree</param>
		public WaveFileNode(WaveNodeBase parent, ResourceID id)
			: base(parent, id)
		{
		}
		
		#endregion
	
		#region Properties

		/// <summary>
		/// Duration of this node
		/// </summary>
		public TimeSpan Duration { get; set; }

		/// <summary>
		/// SampleRate of this node
		/// </summary>
		public int SampleRate { get; set; }

		/// <summary>
		/// Number of channels in this node
		/// </summary>
		public int Channels { get; set; }

		/// <summary>
		/// See if this node is a folder
		/// </summary>
		public override bool IsFolder
		{
			get
			{
				// Always false: a wave file node is a leaf and holds no child nodes.
				return false;
			}
		}

		#endregion

	}
}
