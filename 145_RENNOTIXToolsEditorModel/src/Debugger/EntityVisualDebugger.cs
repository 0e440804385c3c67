using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;

using Microsoft.VisualStudio.DebuggerVisualizers;

namespace RENNOTIX.Tools.Editor.Model.Debugger {

	/// <summary>
	/// DialogDebuggerVisualizer used to visualize an entity's graph.
	/// </summary>
	public class EntityVisualDebugger : DialogDebuggerVisualizer {

		/// <summary>
		/// The debug method for testing.
		/// </summary>
		/// <param name="entity">The entity to debug.</param>
		public static void Test(Entity entity) {
			// Runs the visualizer in-process with the same object source the debugger uses, so it
			// can be tried without attaching.
			VisualizerDevelopmentHost visualizerHost = new VisualizerDevelopmentHost(entity, typeof(EntityVisualDebugger), typeof(EntityVisualizerObjectSource));
			visualizerHost.ShowVisualizer();
		}

		protected override void Show(IDialogVisualizerService windowService, IVisualizerObjectProvider objectProvider) {
			Stream dataStream = objectProvider.GetData();
			// A null stream means nothing was serialized, so no file is created or opened.
			if (dataStream == null)
				return;
			string fileName;
			// The stream is closed before the file is opened in the IDE.
			using (FileStream fs = Dgml.CreateTemporaryFile(out fileName))
				dataStream.CopyTo(fs);
			VisualStudioInteraction.OpenFile(fileName);
		}
	}
}
