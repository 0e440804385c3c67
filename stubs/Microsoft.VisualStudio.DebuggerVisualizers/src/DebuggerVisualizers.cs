// Stands in for Microsoft.VisualStudio.DebuggerVisualizers (ships with Visual Studio, not served).
// Only what callers use: an object source writes the debugged object to a stream, a dialog
// visualizer shows that data, and the development host runs both in-process.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.DebuggerVisualizers
{
	public interface IDialogVisualizerService
	{
		DialogResult ShowDialog(Form form);
	}

	public interface IVisualizerObjectProvider
	{
		Stream GetData();
	}

	/// <summary>Debuggee side: serializes the inspected object.</summary>
	public class VisualizerObjectSource
	{
		public virtual void GetData(object target, Stream outgoingData)
		{
		}
	}

	/// <summary>Debugger side: shows the data the object source wrote.</summary>
	public abstract class DialogDebuggerVisualizer
	{
		protected internal abstract void Show(IDialogVisualizerService windowService, IVisualizerObjectProvider objectProvider);
	}

	/// <summary>Runs a visualizer on an object in this process, as the debugger would.</summary>
	public class VisualizerDevelopmentHost
	{
		private readonly object target;
		private readonly Type visualizer;
		private readonly Type objectSource;

		public VisualizerDevelopmentHost(object objectToVisualize, Type visualizer, Type visualizerObjectSource)
		{
			target = objectToVisualize;
			this.visualizer = visualizer;
			objectSource = visualizerObjectSource;
		}

		public void ShowVisualizer()
		{
			var source = (VisualizerObjectSource)Activator.CreateInstance(objectSource);
			var data = new MemoryStream();
			source.GetData(target, data);
			data.Position = 0;
			var shower = (DialogDebuggerVisualizer)Activator.CreateInstance(visualizer);
			shower.Show(new DialogService(), new ObjectProvider(data));
		}

		private class DialogService : IDialogVisualizerService
		{
			public DialogResult ShowDialog(Form form)
			{
				return form.ShowDialog();
			}
		}

		private class ObjectProvider : IVisualizerObjectProvider
		{
			private readonly Stream data;

			public ObjectProvider(Stream data)
			{
				this.data = data;
			}

			public Stream GetData()
			{
				return data;
			}
		}
	}
}
