using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// Binds a virtual ListViewEx to a data source: the list shows one row per item, built on
	/// demand from the columns provider, and follows the changes a source implementing
	/// INotifyCollectionChanged reports. The highlighted row is drawn in bold.
	/// </summary>
	internal sealed class VirtualListViewDataBinding : IVirtualListViewDataBinding, IDisposable
	{
		private readonly ListViewEx listView;
		private IEnumerable dataSource;
		private IList items = new object[0];
		private IColumnsProvider columnsProvider;
		private int highlightedIndex = -1;
		private Font boldFont;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public VirtualListViewDataBinding(ListViewEx listView)
		{
			this.listView = listView;
			listView.VirtualMode = true;
			listView.VirtualListSize = 0;
			listView.RetrieveVirtualItem += listView_RetrieveVirtualItem;
		}

		/// <summary>
		/// A null source reads back as the empty list it shows, so the selection tracking can always
		/// enumerate it.
		/// </summary>
		public IEnumerable DataSource
		{
			get { return dataSource ?? items; }
			set
			{
				var notifying = dataSource as INotifyCollectionChanged;
				if (notifying != null)
					notifying.CollectionChanged -= dataSource_CollectionChanged;
				dataSource = value;
				notifying = dataSource as INotifyCollectionChanged;
				if (notifying != null)
					notifying.CollectionChanged += dataSource_CollectionChanged;
				Reload(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		public IColumnsProvider ColumnsProvider
		{
			get { return columnsProvider; }
			set
			{
				columnsProvider = value;
				listView.Invalidate();
			}
		}

		public int Count
		{
			get { return items.Count; }
		}

		public object this[int index]
		{
			get { return items[index]; }
		}

		/// <summary>
		/// Index of the row drawn in bold, -1 for none.
		/// </summary>
		public int HighlightedIndex
		{
			get { return highlightedIndex; }
			set
			{
				if (highlightedIndex == value)
					return;
				int old = highlightedIndex;
				highlightedIndex = value;
				RedrawRow(old);
				RedrawRow(value);
			}
		}

		private void RedrawRow(int index)
		{
			if (index >= 0 && index < listView.VirtualListSize && listView.IsHandleCreated)
				listView.RedrawItems(index, index, true);
		}

		private void dataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Reload(e);
		}

		/// <summary>
		/// Takes a snapshot of the source, resizes the list and passes the change on.
		/// </summary>
		private void Reload(NotifyCollectionChangedEventArgs e)
		{
			items = dataSource == null ? (IList)new object[0] : dataSource.Cast<object>().ToList();
			listView.VirtualListSize = items.Count;
			listView.Invalidate();
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}

		private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			object item = e.ItemIndex < items.Count ? items[e.ItemIndex] : null;
			var columns = (columnsProvider != null && item != null) ? columnsProvider.GetColumns(item).ToList() : new List<string>();
			int columnCount = Math.Max(1, listView.Columns.Count);
			var lvi = new ListViewItem(columns.Count > 0 ? columns[0] ?? "" : (item != null && columnsProvider == null ? item.ToString() : ""));
			for (int i = 1; i < columnCount; i++)
				lvi.SubItems.Add(i < columns.Count ? columns[i] ?? "" : "");
			lvi.Tag = item;
			if (columnsProvider != null && item != null)
				columnsProvider.GetStyle(item, new ItemStyle(lvi));
			if (e.ItemIndex == highlightedIndex)
			{
				if (boldFont == null)
					boldFont = new Font(listView.Font, FontStyle.Bold);
				lvi.Font = boldFont;
			}
			e.Item = lvi;
		}

		/// <summary>
		/// Writes an item's style into its list view item.
		/// </summary>
		private sealed class ItemStyle : IItemStyle
		{
			private readonly ListViewItem item;

			public ItemStyle(ListViewItem item)
			{
				this.item = item;
			}

			public string ImageKey
			{
				set { item.ImageKey = value; }
			}

			public Color BackColor
			{
				get { return item.BackColor; }
				set { item.BackColor = value; }
			}

			public Color ForeColor
			{
				get { return item.ForeColor; }
				set { item.ForeColor = value; }
			}
		}

		public void Dispose()
		{
			DataSource = null;
			listView.RetrieveVirtualItem -= listView_RetrieveVirtualItem;
			if (boldFont != null)
			{
				boldFont.Dispose();
				boldFont = null;
			}
		}
	}
}
