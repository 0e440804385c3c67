/*
 * Holds one named node of a profiling tree, with tick counts (total, minimum, maximum, self), a
 * call count, an optional error message, a display color and child nodes keyed by string.
 */
using System.Collections.Generic;
using System.Drawing;

namespace RENNOTIX.Tools.G2Utility.DebugProfile
{
	internal sealed class DebugProfileTreeNode
	{
		public DebugProfileTreeNode(string name)
		{
			this.name = name;
		}

		public string Name => this.name;

		public long Ticks
		{
			get => this.ticks;
			set => this.ticks = value;
		}
		public long MinTick
		{
			get => this.minTick;
			set => this.minTick = value;
		}
		public long MaxTick
		{
			get => this.maxTick;
			set => this.maxTick = value;
		}
		public long SelfTick
		{
			get => this.selfTick;
			set => this.selfTick = value;
		}

		public int Calls
		{
			get => this.calls;
			set => this.calls = value;
		}

		public Dictionary<string, DebugProfileTreeNode> Children
		{
			get => this.children;
			set => this.children = value;
		}

		public string ErrorMessage
		{
			get => this.errorMessage;
			set => this.errorMessage = value;
		}

		public Color Color
		{
			get => this.color;
			set => this.color = value;
		}

		private string name;
		private Color color;
		private long ticks;
		/// <summary>
		/// Starts at long.MaxValue rather than zero, so any real tick value is smaller or equal and
		/// the first measurement can become the minimum.
		/// </summary>
		private long minTick = long.MaxValue;
		private long maxTick;
		private long selfTick;
		private int calls;
		private string errorMessage;
		/// <summary>
		/// Created empty so callers can add children without a null check; the setter can still
		/// replace it.
		/// </summary>
		private Dictionary<string, DebugProfileTreeNode> children = new Dictionary<string, DebugProfileTreeNode>();
	}
}
