/*
 * Holds one profiling event: its tick stamp, thread id, name and display color.
 */
using System.Drawing;

namespace RENNOTIX.Tools.G2Utility.DebugProfile
{
	internal struct DebugProfileEventRecord
	{
		public long ticks;
		public int threadID;

		public string name;
		public Color color;
	}
}
