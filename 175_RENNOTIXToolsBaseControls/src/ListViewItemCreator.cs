/*
 * Turns an arbitrary object into a ListViewItem through an IColumnsProvider. The provider first
 * styles the item through a small adapter that writes straight onto it. It then supplies the
 * column strings: the first becomes the item text and the rest become sub-items, each shortened to
 * the list's length limit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.ToolsBase.Controls
{
	public static class ListViewItemCreator
	{
		private static readonly String ellipsis = Char.ConvertFromUtf32(8230);
		private const int UNDOCUMENTED_MAX_LIST_ITEM_STRING_LENGTH = 259; // 260 UTF-16 code points minus 1 code point alloted for line termination

		public static ListViewItem CreateListViewItem(Object item, IColumnsProvider columnsProvider, GetImageIndexHandler getImageIndex)
		{
			ListViewItem result = new ListViewItem();
			ItemStyleHelper styleHelper = new ItemStyleHelper(result, getImageIndex);
			columnsProvider.GetStyle(item, styleHelper);
			IEnumerator<String> columns = columnsProvider.GetColumns(item).GetEnumerator();
			// With no columns, the item is returned without text and without the object in Tag.
			if (!columns.MoveNext()) { return result; }
			result.Text = GetStringWithEllipsis(columns.Current);
			while (columns.MoveNext())
			{
				String columnText = GetStringWithEllipsis(columns.Current);
				result.SubItems.Add(columnText);
			}
			result.Tag = item;
			return result;
		}

		private static String GetStringWithEllipsis(String value)
		{
			// Longer strings are cut so that the kept prefix plus the ellipsis is exactly the
			// limit in length.
			return (value.Length <= UNDOCUMENTED_MAX_LIST_ITEM_STRING_LENGTH)
				? value
				: value.Substring(0, UNDOCUMENTED_MAX_LIST_ITEM_STRING_LENGTH - ellipsis.Length) + ellipsis;
		}

		private sealed class ItemStyleHelper : IItemStyle
		{
			public ItemStyleHelper(ListViewItem listViewItem, GetImageIndexHandler getImageIndex)
			{
				this.listViewItem = listViewItem;
				this.getImageIndex = getImageIndex;
			}

			/// <summary>
			/// The property is write-only: the key is turned into an index through the caller's
			/// delegate.
			/// </summary>
			public String ImageKey { set { listViewItem.ImageIndex = getImageIndex(value); } }
			public Color BackColor { get { return listViewItem.BackColor; } set { listViewItem.BackColor = value; } }
			public Color ForeColor { get { return listViewItem.ForeColor; } set { listViewItem.ForeColor = value; } }

			private readonly ListViewItem listViewItem;
			private readonly GetImageIndexHandler getImageIndex;
		}
	}
}
