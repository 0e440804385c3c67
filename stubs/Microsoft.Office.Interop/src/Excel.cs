// Stand-in for Microsoft.Office.Interop.Excel: an in-memory workbook of worksheets of cells, saved to
// and opened from SpreadsheetML (XML Spreadsheet 2003) with the document properties and custom XML
// parts kept beside the table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }
	public enum XlCorruptLoad { xlNormalLoad = 0, xlRepairFile = 1, xlExtractData = 2 }
	public enum XlFileFormat { xlWorkbookNormal = -4143, xlXMLSpreadsheet = 46 }
	public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
	public enum XlAutoFilterOperator { xlAnd = 1, xlOr = 2 }
	public enum XlCellType { xlCellTypeLastCell = 11 }
	public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
	public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
	public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
	public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }

	public interface Application
	{
		Workbooks Workbooks { get; }
		void Quit();
	}

	public class ApplicationClass : Application
	{
		public ApplicationClass()
		{
			Workbooks = new Workbooks();
		}

		public Workbooks Workbooks { get; private set; }

		public void Quit()
		{
		}
	}

	public class Workbooks
	{
		/// <summary>
		/// The template is ignored: the new workbook always has one sheet, Sheet1, whatever Excel's
		/// settings for new workbooks.
		/// </summary>
		public Workbook Add(object template)
		{
			return new Workbook();
		}

		/// <summary>
		/// Only filename is used, and only SpreadsheetML as SaveAs writes it can be read; Excel
		/// opens many formats and honours these arguments.
		/// </summary>
		public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password,
			object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable,
			object notify, object converter, object addToMru, object local, object corruptLoad)
		{
			return Workbook.Load(filename);
		}
	}

	public class Workbook
	{
		const string SS = "urn:schemas-microsoft-com:office:spreadsheet";
		const string O = "urn:schemas-microsoft-com:office:office";

		public Workbook()
		{
			Worksheets = new Sheets();
			Worksheets.Add(new Worksheet("Sheet1"));
			CustomXMLParts = new CustomXMLParts();
			CustomDocumentProperties = new DocumentProperties();
		}

		public Sheets Worksheets { get; private set; }

		public CustomXMLParts CustomXMLParts { get; private set; }

		public object CustomDocumentProperties { get; private set; }

		/// <summary>
		/// Every argument but filename is ignored, so the file is SpreadsheetML whatever fileFormat
		/// asks for, unlike Excel.
		/// </summary>
		public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
			object createBackup, object accessMode, object conflictResolution, object addToMru, object textCodepage,
			object textVisualLayout, object local)
		{
			XNamespace ss = SS, o = O;
			var properties = new XElement(o + "CustomDocumentProperties");
			foreach (DocumentProperty property in (DocumentProperties)CustomDocumentProperties)
			{
				properties.Add(new XElement(o + property.Name, new XAttribute("type", property.Type.ToString()),
					Convert.ToString(property.Value, CultureInfo.InvariantCulture)));
			}
			var parts = new XElement(o + "CustomXMLParts",
				CustomXMLParts.Cast<CustomXMLPart>().Select(p => new XElement(o + "Part", new XAttribute("id", p.Id), p.XML)));
			var root = new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", SS), new XAttribute(XNamespace.Xmlns + "o", O),
				properties, parts);
			foreach (Worksheet sheet in Worksheets)
			{
				root.Add(sheet.ToXml(ss));
			}
			new XDocument(new XDeclaration("1.0", "utf-8", null), new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""), root)
				.Save((string)filename);
		}

		internal static Workbook Load(string filename)
		{
			XNamespace ss = SS, o = O;
			var root = XDocument.Load(filename).Root;
			var workbook = new Workbook();
			workbook.Worksheets.Clear();
			foreach (var sheetElement in root.Elements(ss + "Worksheet"))
			{
				workbook.Worksheets.Add(Worksheet.FromXml(ss, sheetElement));
			}
			var properties = (DocumentProperties)workbook.CustomDocumentProperties;
			foreach (var property in root.Elements(o + "CustomDocumentProperties").Elements())
			{
				var type = (MsoDocProperties)Enum.Parse(typeof(MsoDocProperties), (string)property.Attribute("type"));
				properties.Add(property.Name.LocalName, false, type, ParseProperty(type, property.Value));
			}
			foreach (var part in root.Elements(o + "CustomXMLParts").Elements(o + "Part"))
			{
				workbook.CustomXMLParts.Add(new CustomXMLPart { Id = (string)part.Attribute("id"), XML = part.Value });
			}
			return workbook;
		}

		static object ParseProperty(MsoDocProperties type, string text)
		{
			switch (type)
			{
				case MsoDocProperties.msoPropertyTypeNumber: return int.Parse(text, CultureInfo.InvariantCulture);
				case MsoDocProperties.msoPropertyTypeBoolean: return bool.Parse(text);
				case MsoDocProperties.msoPropertyTypeDate: return DateTime.Parse(text, CultureInfo.InvariantCulture);
				case MsoDocProperties.msoPropertyTypeFloat: return float.Parse(text, CultureInfo.InvariantCulture);
				default: return text;
			}
		}

		/// <summary>
		/// Does nothing: changes are not saved even when saveChanges is true, as Excel would save
		/// them.
		/// </summary>
		public void Close(object saveChanges, object filename, object routeWorkbook)
		{
		}
	}

	/// <summary>The worksheets of a workbook; the indexer is 1-based.</summary>
	public class Sheets : IEnumerable
	{
		readonly List<Worksheet> sheets = new List<Worksheet>();

		internal void Add(Worksheet sheet)
		{
			sheets.Add(sheet);
		}

		internal void Clear()
		{
			sheets.Clear();
		}

		/// <summary>
		/// Takes only a 1-based number; Excel's Sheets also accepts a sheet name.
		/// </summary>
		public object this[object index]
		{
			get { return sheets[Convert.ToInt32(index) - 1]; }
		}

		public int Count
		{
			get { return sheets.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return sheets.GetEnumerator();
		}
	}

	internal class CellData
	{
		public object Value;
		public string Comment;
		public int? ColorIndex;
		public bool WrapText;
	}

	public class Worksheet
	{
		internal readonly Dictionary<Tuple<int, int>, CellData> cells = new Dictionary<Tuple<int, int>, CellData>();
		internal readonly Dictionary<int, double> columnWidths = new Dictionary<int, double>();
		internal readonly Dictionary<int, int> rowColorIndexes = new Dictionary<int, int>();
		internal readonly HashSet<int> rowsWithTopBorder = new HashSet<int>();

		internal Worksheet(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public void Activate()
		{
		}

		/// <summary>All cells of the sheet; index it with [row, column] (1-based).</summary>
		public Range Cells
		{
			get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue); }
		}

		public Range Rows
		{
			get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue, true); }
		}

		public Range Range
		{
			get { return Cells; }
		}

		/// <summary>
		/// Both arguments must be Range objects here; Excel also takes address strings such as
		/// "A1", which throw InvalidCastException in this stub.
		/// </summary>
		public Range get_Range(object cell1, object cell2)
		{
			return Range.Span((Range)cell1, (Range)cell2);
		}

		internal CellData GetCell(int row, int column, bool create)
		{
			CellData data;
			var key = Tuple.Create(row, column);
			if (!cells.TryGetValue(key, out data) && create)
			{
				data = new CellData();
				cells[key] = data;
			}
			return data;
		}

		internal XElement ToXml(XNamespace ss)
		{
			var table = new XElement(ss + "Table");
			foreach (var width in columnWidths.OrderBy(w => w.Key))
			{
				table.Add(new XElement(ss + "Column", new XAttribute(ss + "Index", width.Key),
					new XAttribute(ss + "Width", (width.Value * 7).ToString(CultureInfo.InvariantCulture))));
			}
			foreach (var row in cells.Where(c => c.Value.Value != null || c.Value.Comment != null).GroupBy(c => c.Key.Item1).OrderBy(g => g.Key))
			{
				var rowElement = new XElement(ss + "Row", new XAttribute(ss + "Index", row.Key));
				foreach (var cell in row.OrderBy(c => c.Key.Item2))
				{
					var value = cell.Value.Value;
					bool isNumber = value is int || value is double || value is float || value is long;
					var cellElement = new XElement(ss + "Cell", new XAttribute(ss + "Index", cell.Key.Item2));
					if (value != null)
					{
						cellElement.Add(new XElement(ss + "Data", new XAttribute(ss + "Type", isNumber ? "Number" : "String"),
							Convert.ToString(value, CultureInfo.InvariantCulture)));
					}
					if (cell.Value.Comment != null)
					{
						cellElement.Add(new XElement(ss + "Comment", new XElement(ss + "Data", cell.Value.Comment)));
					}
					rowElement.Add(cellElement);
				}
				table.Add(rowElement);
			}
			return new XElement(ss + "Worksheet", new XAttribute(ss + "Name", Name), table);
		}

		/// <summary>
		/// Only cell values are read back; the comments and column widths that ToXml writes are
		/// dropped, whereas Excel restores them.
		/// </summary>
		internal static Worksheet FromXml(XNamespace ss, XElement element)
		{
			var sheet = new Worksheet((string)element.Attribute(ss + "Name"));
			int rowIndex = 0;
			foreach (var row in element.Elements(ss + "Table").Elements(ss + "Row"))
			{
				rowIndex = (int?)row.Attribute(ss + "Index") ?? rowIndex + 1;
				int columnIndex = 0;
				foreach (var cell in row.Elements(ss + "Cell"))
				{
					columnIndex = (int?)cell.Attribute(ss + "Index") ?? columnIndex + 1;
					var data = cell.Element(ss + "Data");
					if (data != null)
					{
						object value = data.Value;
						if ((string)data.Attribute(ss + "Type") == "Number")
						{
							value = double.Parse(data.Value, CultureInfo.InvariantCulture);
						}
						sheet.GetCell(rowIndex, columnIndex, true).Value = value;
					}
				}
			}
			return sheet;
		}
	}

	public class Interior
	{
		readonly Range range;

		internal Interior(Range range)
		{
			this.range = range;
		}

		public object ColorIndex
		{
			// An unset cell gives null here, where Excel gives xlColorIndexNone (-4142); colours
			// set on whole rows are not read back.
			get
			{
				var cell = range.Worksheet.GetCell(range.Row, range.Column, false);
				return cell != null ? cell.ColorIndex : null;
			}
			set
			{
				if (range.IsRows)
				{
					range.Worksheet.rowColorIndexes[range.Row] = Convert.ToInt32(value);
					return;
				}
				range.ForEachCell((r, c) => range.Worksheet.GetCell(r, c, true).ColorIndex = Convert.ToInt32(value));
			}
		}
	}

	public class Border
	{
		public object Weight { get; set; }
		public object LineStyle { get; set; }
		public object ColorIndex { get; set; }
	}

	public class Borders
	{
		readonly Range range;

		internal Borders(Range range)
		{
			this.range = range;
		}

		/// <summary>
		/// The returned Border keeps nothing set on it; only a request for the top edge is
		/// recorded, by row. Excel keeps each edge's settings.
		/// </summary>
		public Border this[XlBordersIndex index]
		{
			get
			{
				if (index == XlBordersIndex.xlEdgeTop)
				{
					range.Worksheet.rowsWithTopBorder.Add(range.Row);
				}
				return new Border();
			}
		}
	}

	public class Comment
	{
		public bool Visible { get; set; }
	}

	/// <summary>
	/// A block of cells (rows and columns 1-based). Indexing [row, column] picks a cell relative to
	/// the block's first cell; indexing [cell, cell] spans two cells.
	/// </summary>
	public class Range
	{
		internal Range(Worksheet worksheet, int row, int column, int lastRow, int lastColumn, bool isRows = false)
		{
			Worksheet = worksheet;
			Row = row;
			Column = column;
			LastRow = lastRow;
			LastColumn = lastColumn;
			IsRows = isRows;
		}

		public Worksheet Worksheet { get; private set; }
		public int Row { get; private set; }
		public int Column { get; private set; }
		internal int LastRow { get; private set; }
		internal int LastColumn { get; private set; }
		internal bool IsRows { get; private set; }

		internal static Range Span(Range first, Range last)
		{
			return new Range(first.Worksheet, Math.Min(first.Row, last.Row), Math.Min(first.Column, last.Column),
				Math.Max(first.Row, last.Row), Math.Max(first.Column, last.Column));
		}

		public dynamic this[object rowOrCell1, object columnOrCell2]
		{
			get
			{
				if (rowOrCell1 is Range && columnOrCell2 is Range)
				{
					return Span((Range)rowOrCell1, (Range)columnOrCell2);
				}
				int row = Row + Convert.ToInt32(rowOrCell1) - 1;
				if (IsRows)
				{
					return new Range(Worksheet, row, 1, row, int.MaxValue, true);
				}
				int column = Column + Convert.ToInt32(columnOrCell2) - 1;
				return new Range(Worksheet, row, column, row, column);
			}
			set
			{
				Range cell = this[rowOrCell1, columnOrCell2];
				Worksheet.GetCell(cell.Row, cell.Column, true).Value = value;
			}
		}

		internal void ForEachCell(Action<int, int> action)
		{
			for (int r = Row; r <= LastRow; r++)
			{
				for (int c = Column; c <= LastColumn; c++)
				{
					action(r, c);
				}
			}
		}

		/// <summary>
		/// A single cell gives its value; a block gives a 1-based object[,] of its values.
		/// </summary>
		public object Value
		{
			get
			{
				if (Row == LastRow && Column == LastColumn)
				{
					var cell = Worksheet.GetCell(Row, Column, false);
					return cell != null ? cell.Value : null;
				}
				var values = (object[,])Array.CreateInstance(typeof(object), new[] { LastRow - Row + 1, LastColumn - Column + 1 }, new[] { 1, 1 });
				ForEachCell((r, c) =>
				{
					var cell = Worksheet.GetCell(r, c, false);
					values[r - Row + 1, c - Column + 1] = cell != null ? cell.Value : null;
				});
				return values;
			}
			set { set_Value(Type.Missing, value); }
		}

		/// <summary>
		/// An array smaller than the range leaves the extra cells unchanged; Excel fills them with
		/// #N/A.
		/// </summary>
		public void set_Value(object rangeValueDataType, object value)
		{
			var values = value as object[,];
			if (values == null)
			{
				ForEachCell((r, c) => Worksheet.GetCell(r, c, true).Value = value);
				return;
			}
			int rowBase = values.GetLowerBound(0), columnBase = values.GetLowerBound(1);
			ForEachCell((r, c) =>
			{
				int i = r - Row + rowBase, j = c - Column + columnBase;
				if (i <= values.GetUpperBound(0) && j <= values.GetUpperBound(1))
				{
					Worksheet.GetCell(r, c, true).Value = values[i, j];
				}
			});
		}

		/// <summary>Only the last used cell is supported.</summary>
		public Range SpecialCells(XlCellType type, object value)
		{
			var used = Worksheet.cells.Where(c => c.Value.Value != null).Select(c => c.Key).ToList();
			int lastRow = used.Any() ? used.Max(k => k.Item1) : 1;
			int lastColumn = used.Any() ? used.Max(k => k.Item2) : 1;
			return new Range(Worksheet, lastRow, lastColumn, lastRow, lastColumn);
		}

		public Interior Interior
		{
			get { return new Interior(this); }
		}

		public Borders Borders
		{
			get { return new Borders(this); }
		}

		public Range EntireColumn
		{
			get { return new Range(Worksheet, 1, Column, int.MaxValue, LastColumn); }
		}

		/// <summary>Sets each column's width from its longest text.</summary>
		public void AutoFit()
		{
			// Width is a character count, the longest value's text plus one (8 plus one, so 9, for
			// a column with no values), and only up to the highest column holding any cell; Excel
			// measures the rendered text.
			for (int c = Column; c <= Math.Min(LastColumn, Worksheet.cells.Keys.Select(k => k.Item2).DefaultIfEmpty(1).Max()); c++)
			{
				int column = c;
				int longest = Worksheet.cells.Where(k => k.Key.Item2 == column && k.Value.Value != null)
					.Select(k => Convert.ToString(k.Value.Value, CultureInfo.InvariantCulture).Length).DefaultIfEmpty(8).Max();
				Worksheet.columnWidths[column] = longest + 1;
			}
		}

		/// <summary>
		/// Filters nothing and always returns true, unlike Excel.
		/// </summary>
		public object AutoFilter(object field, object criteria1, XlAutoFilterOperator op, object criteria2, object visibleDropDown)
		{
			return true;
		}

		/// <summary>
		/// Reads and sets only the range's first column; Excel sets every column in the range.
		/// </summary>
		public object ColumnWidth
		{
			get
			{
				double width;
				return Worksheet.columnWidths.TryGetValue(Column, out width) ? width : 8.43;
			}
			set { Worksheet.columnWidths[Column] = Convert.ToDouble(value); }
		}

		public object WrapText
		{
			// Always false here; Excel gives the cells' setting, or null when they differ.
			get { return false; }
			set { ForEachCell((r, c) => Worksheet.GetCell(r, c, true).WrapText = Convert.ToBoolean(value)); }
		}

		public Comment AddComment(object text)
		{
			Worksheet.GetCell(Row, Column, true).Comment = Convert.ToString(text);
			return Comment;
		}

		public Comment Comment
		{
			// A fresh Comment each time, so Visible is not kept, unlike Excel.
			get { return new Comment(); }
		}
	}
}
