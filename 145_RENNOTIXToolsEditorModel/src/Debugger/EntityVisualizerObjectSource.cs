/*
 * Writes a debugged Entity into the stream as a DGML graph; a null target or one that is not an
 * Entity leaves the stream untouched.
 */
using System.IO;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

using Microsoft.VisualStudio.DebuggerVisualizers;

namespace RENNOTIX.Tools.Editor.Model.Debugger {
	public class EntityVisualizerObjectSource : VisualizerObjectSource {

		public override void GetData(object target, Stream stream) {
			if (target != null) {
				Entity root = target as Entity;
				if (root != null)
					EntityGraph.SerializeGraphDgml(root, stream, false);
			}
		}
	}
}
