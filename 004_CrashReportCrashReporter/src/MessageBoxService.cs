/*
 * Shows a report as a modal error box over the main window, adding the exception's text after a
 * colon and a line break.
 */
using System;
using System.Windows;

namespace CrashReport.CrashReporter
{
	public class MessageBoxService : IReportService
	{
		public void Report(string message, Exception exception=null)
		{
			var text = new System.Text.StringBuilder(message);
			if(exception!=null)
			{
				text.Append(':').AppendLine().Append(exception);
			}
			// Dispatcher.Invoke runs the box on the UI thread and blocks the calling thread until
			// OK is pressed.
			App.Current.Dispatcher.Invoke(()=>
				MessageBox.Show(App.Current.MainWindow, text.ToString(),
				"Unexpected Error", MessageBoxButton.OK, MessageBoxImage.Error));
		}
	}
}
