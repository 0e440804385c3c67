using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer.Properties;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tools.TraceViewer
{
	/// <summary>
	/// The list of trace messages: the columns of TraceMessageColumnsProvider with an image for
	/// each trace level. CustomShortcuts are tried before the list's own shortcuts.
	/// </summary>
	public class MessagesView : VirtualListViewEx, IKeyboardShortcutScope
	{
		public MessagesView()
		{
			if (!DesignMode)
			{
				ColumnsProvider = new TraceMessageColumnsProvider();
				AddImage(TraceMessage.TraceLevel.Error.ToString(), Resources.TraceLevel_Error);
				AddImage(TraceMessage.TraceLevel.Warning.ToString(), Resources.TraceLevel_Warning);
				AddImage(TraceMessage.TraceLevel.Information.ToString(), Resources.TraceLevel_Information);
				AddImage(TraceMessage.TraceLevel.Print.ToString(), Resources.TraceLevel_Print);
				SelectedItemsChanged += OnSelectedItemsChanged;
				ItemDoubleClicked += OnItemDoubleClicked;
			}
		}

		public event System.Action SelectedMessagesChanged;

		public event Action<TraceMessage> MessageDoubleClicked;

		public IEnumerable<TraceMessage> ItemsSource
		{
			get { return (IEnumerable<TraceMessage>)DataSource; }
			// The list's data binding cannot reload from a null source, so "none" is an empty one.
			set { DataSource = value ?? new TraceMessage[0]; }
		}

		public IEnumerable<TraceMessage> SelectedMessages
		{
			get { return SelectedItems.Cast<TraceMessage>().ToList(); }
		}

		public ActionGroup CustomShortcuts { get; set; }

		public new bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
		{
			if (CustomShortcuts != null && repeatCount == 1 && !wasKeyDown && CustomShortcuts.HandleShortcut(keys))
			{
				return true;
			}
			return base.HandleShortcutKeyDown(keys, repeatCount, wasKeyDown);
		}

		private void OnSelectedItemsChanged()
		{
			if (SelectedMessagesChanged != null)
			{
				SelectedMessagesChanged();
			}
		}

		private void OnItemDoubleClicked(object item)
		{
			if (MessageDoubleClicked != null && item is TraceMessage)
			{
				MessageDoubleClicked((TraceMessage)item);
			}
		}
	}
}
