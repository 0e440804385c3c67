/*
 * Holds a list view's sort column and direction, each column's name and width in display order,
 * and the hidden column names, so VirtualListViewEx.Settings can save and restore them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace RENNOTIX.ToolsBase.Controls
{
	[Serializable]
	public sealed class VirtualListViewExSettings
	{
		#region Column Settings

		[Serializable]
		public sealed class ColumnSettings
		{
			[XmlAttribute]
			public string Name { get; set; }

			[XmlAttribute]
			public int Width { get; set; }
		}

		#endregion

		public ListSortDirection? SortOrder { get; set; }

		[XmlAttribute]
		public string SortColumn { get; set; }

		private List<ColumnSettings> columns = new List<ColumnSettings>();
		/// <summary>
		/// List order is column order; the Settings setter maps each Name to its Width, so a
		/// repeated name keeps its last width.
		/// </summary>
		public List<ColumnSettings> Columns
		{
			get { return columns; }
			set { columns = value; }
		}

		private List<string> hiddenColumns = new List<string>();
		public List<string> HiddenColumns
		{
			get { return hiddenColumns; }
			set { hiddenColumns = value; }
		}
	}
}
