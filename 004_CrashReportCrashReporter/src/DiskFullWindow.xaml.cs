/*
 * A window whose close command, created before its XAML components load, simply closes the window
 * when invoked.
 */
using System.Windows;
using System.Windows.Input;
using RENNOTIX.Tools.WPF.Utils;

namespace CrashReport.CrashReporter
{
	public partial class DiskFullWindow
	{
		public DiskFullWindow()
		{
			CloseCommand = new DelegateCommand(ExecuteClose);
			InitializeComponent();
		}

		public ICommand CloseCommand { get; private set; }

		private void ExecuteClose()
		{
			Close();
		}
	}
}
