using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace resourceserver
{
	internal partial class ErrorListView
	{
		/// <summary>
		/// Hands the rows built off the UI thread to the list, and shows the cache state, the
		/// pending count and the data folder.
		/// </summary>
		private void OnTimer1Tick(object sender, EventArgs e)
		{
			List<ListViewItem> items = null;
			List<ListViewItem> itemsActive = null;
			bool clearPrevious = false;
			lock (lockObj)
			{
				if (updateGui)
				{
					items = newItems;
					itemsActive = newItemsActive;
					clearPrevious = newClearPrevious;
					newItems = new List<ListViewItem>();
					newItemsActive = new List<ListViewItem>();
					newClearPrevious = false;
					updateGui = false;
				}
			}
			if (items != null)
				AddItemsGui(items, itemsActive, clearPrevious);
			UpdateCacheInfo();
			toolStripStatusLabelDataFolder.Text = server.DataFolder;
			Text = string.Format("Resource Server - {0} pending, {1} processed", resourceRequestsPending, resourceRequestsProcessed);
		}

		/// <summary>
		/// Shows a line from the server in the status bar; may be called from any thread.
		/// </summary>
		public void SetStatusText(string text)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(SetStatusText), text);
				return;
			}
			toolStripStatusLabelLastMessage.Text = text;
		}
	}
}
