/*
 * XML-serializable snapshot of a grid's column widths by field name, its column display order and
 * its fixed column splitter position. It is copied from, and applied to, either a GridControl or a
 * DetailGrid. While Apply runs, the applying flag blocks the property setters and Copy, so
 * anything that reaches them during an apply leaves the stored values unchanged. Columns are
 * matched by FieldName, and stored names missing from the grid are skipped.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using RENNOTIX.Tools.G2Utility;
using Xceed.Grid;
using Xceed.Grid.Collections;

namespace RENNOTIX.Apps.Editor.XceedGrid
{
	public class GridUserSettings
	{
		private ScopeFlag applying = new ScopeFlag();
		private List<string> columnOrder = new List<string>();
		private DictionarySerializationWrapper<string, int> columnWidths = new DictionarySerializationWrapper<string,int>();
		/// <summary>
		/// Holds the splitter position and is serialized as FixedColumnSplitterIndex.
		/// </summary>
		private int fixedColumnCount;

		[XmlElement]
		public DictionarySerializationWrapper<string, int> ColumnWidths
		{
			get { return columnWidths; }
			set
			{
				if (!applying.IsSet)
				{
					columnWidths = value;
				}
			}
		}

		[XmlElement]
		public List<string> ColumnOrder
		{
			get { return columnOrder; }
			set
			{
				if (!applying.IsSet)
				{
					columnOrder = value;
				}
			}
		}

		[XmlAttribute]
		public int FixedColumnSplitterIndex
		{
			get { return fixedColumnCount; }
			set
			{
				if (!applying.IsSet)
				{
					fixedColumnCount = value;
				}
			}
		}

		public GridUserSettings()
		{
		}

		public GridUserSettings( GridControl grid )
		{
			Copy( grid );
		}

		public GridUserSettings( DetailGrid grid )
		{
			Copy( grid );
		}
		
		public void Copy( GridControl grid )
		{
			Copy( grid.Columns, grid.FixedColumnSplitter );
		}

		public void Copy( DetailGrid grid )
		{
			Copy( grid.Columns, grid.FixedColumnSplitter );
		}

		public void Apply( GridControl grid )
		{
			Apply( grid.Columns, grid.FixedColumnSplitter );
		}

		public void Apply( DetailGrid grid )
		{
			Apply( grid.Columns, grid.FixedColumnSplitter );
		}
		
		private void Copy( ColumnList columns, FixedColumnSplitter fixedColumnSplitter )
		{
			if (!applying.IsSet)
			{
				// Copy replaces all three values at once from the grid's current state.
				columnWidths = GetColumnWidths( columns );
				columnOrder = GetColumnOrder( columns );
				fixedColumnCount = fixedColumnSplitter.Position;
			}
		}

		private void Apply( ColumnList columns, FixedColumnSplitter fixedColumnSplitter )
		{
			using (applying.Set())
			{
				SetColumnWidths( columns, columnWidths.Dictionary );
				SetColumnOrder( columns, columnOrder );
				// The stored position is applied only when it lies between 1 and the column count.
				// For example, 5 saved for a grid that now has 4 columns leaves the splitter where
				// it is.
				if (fixedColumnCount > 0 && fixedColumnCount <= columns.Count)
				{
					fixedColumnSplitter.Position = fixedColumnCount;
				}
			}
		}
		
		private static DictionarySerializationWrapper<string, int> GetColumnWidths( ColumnList columns )
		{
			DictionarySerializationWrapper<string, int> widths = new DictionarySerializationWrapper<string,int>();
			foreach( Column c in columns )
			{
				widths.Dictionary[c.FieldName] = c.Width; 
			}
			return widths;
		}
		
		private static void SetColumnWidths( ColumnList columns, IDictionary<string, int> columnWidths )
		{
			int width;
			foreach (Column c in columns)
			{
				if (columnWidths.TryGetValue( c.FieldName, out width ))
				{
					// Width is assigned only when it differs.
					if (c.Width != width)
					{
						c.Width = width;
					}
				}
			}
		}
		
		private static List<string> GetColumnOrder( ColumnList columns )
		{
			List<string> columnOrder = new List<string>();
			// Field names are recorded in visible order, visible index 0 first.
			for( int visibleIndex = 0; visibleIndex < columns.Count; visibleIndex++ )
			{
				columnOrder.Add( columns.GetColumnAtVisibleIndex( visibleIndex ).FieldName );
			}
			return columnOrder;
		}
		
		private static void SetColumnOrder( ColumnList columns, IEnumerable<string> columnOrder )
		{
			int visibleIndex = 0;
			
			foreach( string columnName in columnOrder )
			{
				// Skipped names use no index: for the order [A, X, B] with X missing, A gets 0 and
				// B gets 1. Columns absent from the list keep whatever index the grid gives them.
				if (columns.IndexOf( columnName ) != -1)
				{
				  columns[columnName].VisibleIndex = visibleIndex;
				  visibleIndex++;
				}
			}
		}
	}
}
