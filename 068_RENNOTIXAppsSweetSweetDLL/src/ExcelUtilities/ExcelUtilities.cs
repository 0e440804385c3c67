/*
 * Wraps Excel interop calls for opening a workbook, reading a rectangular block of cells as
 * invariant-culture strings, and bulk-writing an object grid with guards for formulas and size. It
 * also colours rows, adds cell comments and handles typed custom document properties.
 * GetNearestExcelColorIndex converts a System.Drawing colour and each of the 56 table entries to
 * CIE Lab, then returns the one-based position of the closest entry, which is the kind of
 * colorIndex that ColorizeRow writes. The read and write helpers activate the sheet first, address
 * cells by one-based row and column, and throw when the worksheet is null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using EXL = Microsoft.Office.Interop.Excel;
using OFC = Microsoft.Office.Core;
using System.Globalization;
using System.Windows;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ExcelUtilities
{
  internal static class ExcelUtilities
  {
    public static EXL.Workbook ReadExcelFile(EXL.Application app, string filename)
    {
      // Opens the trimmed path with links not updated (0), read-write, format argument 5 and a ';'
      // delimiter, empty password arguments, the read-only recommendation ignored, no notify, no
      // recently-used entry, local settings and a normal corrupt-load mode.
      return app.Workbooks.Open(filename.Trim(),
                                0,
                                false,
                                5,
                                "",
                                "",
                                true,
                                EXL.XlPlatform.xlWindows,
                                ";",
                                false,
                                false,
                                System.Type.Missing,
                                false,
                                true,
                                EXL.XlCorruptLoad.xlNormalLoad);
    }

     //reads strings from cells
    public static string[,] ReadValuesFromWorksheet(EXL.Worksheet ws, int startRow, int startColumn, int endRow, int endColumn)
    {
      if (ws == null) { throw new Exception("Read values from worksheet : Worksheet is null."); }
    
      ws.Activate();
      var first   = (EXL.Range)ws.Cells[startRow, startColumn];
      var last    = (EXL.Range)ws.Cells[endRow, endColumn];
      var range   = (EXL.Range)ws.get_Range(first, last);

      // When endRow is below startRow nothing is read, and the method returns a grid with zero
      // rows but the requested column count.
      if (startRow <= endRow)
      {
        object[,] oValue =  new string[1 + endRow - startRow, 1 + endColumn - startColumn];
        // range.Value comes back as a one-based object array, so GetUpperBound gives the row and
        // column counts and the copy below shifts every index by one; a 3x2 block yields
        // oValue[1..3,1..2] and value[0..2,0..1].
        oValue = (object[,])range.Value;

        first = null;
        last = null;
        range = null;

        // A null Value yields null rather than an empty grid, so callers must handle both results.
        if (oValue != null)
        {
          var value = new string[oValue.GetUpperBound(0), oValue.GetUpperBound(1)];

          for (int i = 0; i < oValue.GetUpperBound(0); i++)
          {
            for (int j = 0; j < oValue.GetUpperBound(1); j++)
            {
              // Converting with the invariant culture keeps a number such as 1.5 as "1.5" whatever
              // the machine locale is, and empty cells become empty strings.
              value[i, j] = System.Convert.ToString(oValue[i + 1, j + 1], CultureInfo.InvariantCulture);
            }
          }  // end for all rows

          return value;
        }
        else
          return null;

      }  // end if for

      first = null;
      last = null;
      range = null;

      return new string[0, 1 + endColumn - startColumn];

    }  // end of read values from worksheet

    // write values into a worksheet
    public static void DumpValuesIntoWorksheet(EXL.Worksheet ws, object[,] values, int startRow, int startColumn, int endRow, int endColumn)
    {
      if (ws == null) { throw new Exception("Dump values to worksheet : Worksheet is null."); }

      ws.Activate();
      var first = (EXL.Range)ws.Cells[startRow, startColumn];
      var last = (EXL.Range)ws.Cells[endRow, endColumn];
      var range = (EXL.Range)ws.get_Range(first, last);

      // values is walked from zero up to GetUpperBound inclusive, so every element of a zero-based
      // array is visited, and the caller's array is modified in place.
      int linecount = values.GetUpperBound(0);
      int columncount = values.GetUpperBound(1);

      var story = new System.Collections.ArrayList();
      for (int i = 0; i <= linecount; i++)
      {
        for (int j = 0; j <= columncount; j++)
        {
          var content = System.Convert.ToString(values[i, j],CultureInfo.InvariantCulture);
          // A leading '=' gets an apostrophe prefix so Excel stores the text literally instead of
          // evaluating it as a formula.
          if (!string.IsNullOrEmpty(content) && content[0] == '=')
          {
            values[i, j] =  "'" + content;
          }

          // Cells over 32000 characters are blanked for the bulk write and remembered with their
          // zero-based offsets, so a short error text can be written into them afterwards.
          if (content.Length > 32000)
          {
            story.Add(new BigCell(i, j, "ERROR : CELL CONTENT IS TOO BIG !!!"));
            values[i, j] = null;
          }

        }
      }

      // A single Value assignment writes the whole grid in one interop call; the oversized cells
      // are patched one by one only after it.
      range.set_Value(System.Type.Missing, values);
      
      // Each offset is added to the start cell, so a BigCell at (2,0) with startRow 5 and
      // startColumn 3 lands on row 7, column 3.
      foreach (BigCell cell in story) {
        ((EXL.Range)ws.Cells[startRow + cell.Row, startColumn + cell.Column]).set_Value(System.Type.Missing, cell.Content);
      }

      first = null;
      last = null;
      range = null;

      System.GC.Collect();
    }

    /// <summary>
    /// Returns the cell Excel reports as the last cell, the bottom-right corner of the used area.
    /// </summary>
    public static EXL.Range GetLastCell(this EXL.Worksheet ws) {
      EXL.Range rng = ws.Cells.SpecialCells(EXL.XlCellType.xlCellTypeLastCell, System.Type.Missing);
      return rng;
    }

    /// <summary>
    /// Holds one oversized cell's zero-based offset within the written grid, together with the
    /// content that replaces it.
    /// </summary>
    internal class BigCell {

      private int _row;
      private int _column;
      private object _content;

      public int Column { get { return _column; } }
      public int Row { get {return _row; } }
      public object Content { get { return _content; } }

      public BigCell(int row,int column, object content) {
        _row = row;
        _column = column;
        _content = content;
      }

    }

    private struct RGB
    {
      public int r;
      public int g;
      public int b;

      public RGB(int r, int g, int b)
      {
        this.r = r;
        this.g = g;
        this.b = b;
      }
    }
    private struct Lab
    {
      public double l;
      public double a;
      public double b;
    }

    public static void ColorizeRow(EXL.Worksheet ws, int rowIndex, int colorIndex)
    {
      var row = ws.Rows[rowIndex, Type.Missing];
      row.Interior.ColorIndex = colorIndex;
    }

    /// <summary>
    /// Searched by position only; the matching position plus one is what GetNearestExcelColorIndex
    /// returns.
    /// </summary>
    private static readonly int[] EXCEL_COLORS = new int[56]
          {
        0,
        16777215,
        16711680,
        65280,
        255,
        16776960,
        16711935,
        65535,
        8388608,
        32768,
        128,
        8421376,
        8388736,
        32896,
        12632256,
        8421504,
        10066431,
        10040166,
        16777164,
        13434879,
        6684774,
        16744576,
        26316,
        13421823,
        128,
        16711935,
        16776960,
        65535,
        8388736,
        8388608,
        32896,
        255,
        52479,
        13434879,
        13434828,
        16777113,
        10079487,
        16751052,
        13408767,
        16764057,
        3368703,
        3394764,
        10079232,
        16763904,
        16750848,
        16737792,
        6710937,
        9868950,
        13158,
        3381606,
        13056,
        3355392,
        10040064,
        10040166,
        3355545,
        3355443
          };

    public static int GetNearestExcelColorIndex(this System.Drawing.Color color)
    {
      var rgb = new RGB
      {
        r = color.R,
        g = color.G,
        b = color.B,
      };
      // Each entry is unpacked with FromInt and its CIE76 distance to the input is measured;
      // adding one to the position of the smallest distance makes a match on the first entry
      // return 1.
      var ar = EXCEL_COLORS.Select(col =>GetCIE76Delta(FromInt( col), rgb)).ToArray();
      return EnumerableUtil.IndexOf(ar, ar.Min()) + 1;
    }

    private static double GetCIE76Delta(RGB left, RGB right)
    {
      var leftLab = RGBtoLab(left.r, left.g, left.b);
      var rightLab = RGBtoLab(right.r, right.g, right.b);
      // Plain Euclidean distance in Lab space: the square root of the summed squared differences
      // of L, a and b.
      return Math.Sqrt(GetDistanceSquared(leftLab.l, rightLab.l) + GetDistanceSquared(leftLab.a, rightLab.a) + GetDistanceSquared(leftLab.b, rightLab.b));
    }

    private static RGB FromInt(int color)
    {
      RGB result;
      // Bits 16-23 are read as red, bits 8-15 as green and bits 0-7 as blue, so 0x123456 gives
      // r=18, g=52, b=86.
      result.r = ((color >> 16) & 0xff);
      result.g = ((color >> 8) & 0xff);
      result.b = ((color >> 0) & 0xff);
      return result;
    }

    private static Lab RGBtoLab(int red, int green, int blue)
    {
      var var_R = (red / 255.0);
      var var_G = (green / 255.0);
      var var_B = (blue / 255.0);

      // Channels are scaled to 0..1 and linearized piecewise: values up to 0.04045 are divided by
      // 12.92, and larger ones go through the power curve.
      if (var_R > 0.04045) { var_R = Math.Pow(((var_R + 0.055) / 1.055), 2.2); } else { var_R = var_R / 12.92; }
      if (var_G > 0.04045) { var_G = Math.Pow(((var_G + 0.055) / 1.055), 2.2); } else { var_G = var_G / 12.92; }
      if (var_B > 0.04045) { var_B = Math.Pow(((var_B + 0.055) / 1.055), 2.2); } else { var_B = var_B / 12.92; }

      // The linear channels are mixed into XYZ, and the row sums 0.9505, 1.0 and 1.089 equal the
      // divisors below. As a result white maps to L=100, a=0, b=0 and black to L=0, a=0, b=0.
      var X = var_R * 0.4124 + var_G * 0.3576 + var_B * 0.1805;
      var Y = var_R * 0.2126 + var_G * 0.7152 + var_B * 0.0722;
      var Z = var_R * 0.0193 + var_G * 0.1192 + var_B * 0.9505;

      var l = 116 * Fxyz(Y / 1.000) - 16;
      var a = 500 * (Fxyz(X / 0.9505) - Fxyz(Y / 1.0000));
      var b = 200 * (Fxyz(Y / 1.000) - Fxyz(Z / 1.089));

      Lab result;
      result.l = l;
      result.a = a;
      result.b = b;

      return result;
    }

    private static double Fxyz(double t)
    {
      // Takes the cube root above the 0.008856 threshold and uses a linear segment below it, which
      // makes Fxyz(0) equal 16/116 and gives black an L of 0.
      if (t > 0.008856)
        return Math.Pow(t, 1.0 / 3.0);
      else
        return (7.787 * t) + (16.0 / 116.0);
    }

    private static double GetDistanceSquared(double a, double b)
    {
      return (a - b) * (a - b);
    }

    public static void AddComment(EXL.Worksheet ws, int rowIndex, int columnIndex, string comment)
    {
      var range = (EXL.Range) ws.Cells[rowIndex, columnIndex];
      if (range != null)
      {
        range.AddComment(comment);
        // The comment is attached hidden, so it is not displayed permanently on the sheet.
        range.Comment.Visible = false;
      }

      range = null;
    }


    public static void AddCustomDocumentProperty(this EXL.Workbook workBook, KeyValuePair<string, object> property)
    {
      var name = property.Key;
      var value = property.Value;
      var msoDocPropType = GetOfficePropertyType(value);
      // CustomDocumentProperties is reached through dynamic so Add can be called late-bound; the
      // false argument leaves the property unlinked to any content.
      dynamic workBookProps = workBook.CustomDocumentProperties;

      workBookProps.Add(name, false, msoDocPropType, value);
    }

    private static OFC.MsoDocProperties GetOfficePropertyType(object value)
    {
      // Defaults to string; only bool, DateTime, float and int get their own type, so a double or
      // long value is stored with the string type.
      OFC.MsoDocProperties prop = OFC.MsoDocProperties.msoPropertyTypeString;
      if (value is Boolean)
      {
        prop = OFC.MsoDocProperties.msoPropertyTypeBoolean;
      }
      else if (value is DateTime)
      {
        prop = OFC.MsoDocProperties.msoPropertyTypeDate;
      }
      else if (value is Single)
      {
        prop = OFC.MsoDocProperties.msoPropertyTypeFloat;
      }
      else if (value is int)
      {
        prop = OFC.MsoDocProperties.msoPropertyTypeNumber;
      }
      return prop;
    }

    public static int? GetCustomDocumentPropertyAsNumber(this EXL.Workbook workBook, string name)
    {
      // The as cast yields null when the property is missing or when its value is not a boxed int.
      return GetCustomDocumentPropertyOrDefault(workBook, name) as int?;
    }

    private static object GetCustomDocumentPropertyOrDefault(EXL.Workbook workBook, string name)
    {
      dynamic workBookProps = workBook.CustomDocumentProperties;
      // The property collection is one-based, and the first property whose name matches exactly,
      // with case-sensitive comparison, wins.
      for (int i = 1; workBookProps.Count >= i; i++)
      {
        dynamic prop = workBookProps[i];
        if (name == prop.Name)
          return prop.Value;
      }
      return null;
    }
  }
}
