using System.Windows.Forms;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler {
	/// <summary>
	/// Hosts a StackedBarGraph on a tool strip.
	/// </summary>
	internal sealed class ToolStripStackedBarGraph : ToolStripControlHost {
		public ToolStripStackedBarGraph()
			: base(new StackedBarGraph()) {
		}

		public new StackedBarGraph Control {
			get { return (StackedBarGraph)base.Control; }
		}
	}
}
