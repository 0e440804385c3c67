using System.IO;

namespace RENNOTIX.Tools.EntityModel.Debugger
{
	// Named by [DebuggerVisualizer] on EntityData. The Visual Studio visualizer base classes are
	// not available here, so these are plain classes: the object source writes the entity graph as
	// DGML, which the debugger side opens.
	public class EntityDataVisualizerObjectSource
	{
		public void GetData(object target, Stream stream)
		{
			var root = target as EntityData;
			if (root != null)
				root.SerializeGraphDgml(stream);
		}
	}

	public class EntityDataVisualDebugger
	{
	}
}
