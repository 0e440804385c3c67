// Stand-in for Microsoft.Office.Interop.Word: a document typed into through the selection (text,
// paragraphs, page breaks, font, colour, shading and paragraph settings), saved as RTF.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
	public enum WdSeekView { wdSeekMainDocument = 0 }
	public enum WdLineSpacing { wdLineSpaceSingle = 0 }
	public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2 }
	public enum WdBreakType { wdPageBreak = 7 }
	/// <summary>Colours as Word numbers them (0xBBGGRR); automatic is the document's default colour.</summary>
	public enum WdColor { wdColorAutomatic = -16777216, wdColorGray50 = 8421504, wdColorBrightGreen = 65280 }

	public interface Application
	{
		Options Options { get; }
		Documents Documents { get; }
		Window ActiveWindow { get; }
		Selection Selection { get; }
		void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument);
	}

	public class ApplicationClass : Application
	{
		public ApplicationClass()
		{
			Options = new Options();
			Documents = new Documents(this);
			ActiveWindow = new Window();
		}

		public Options Options { get; private set; }
		public Documents Documents { get; private set; }
		public Window ActiveWindow { get; private set; }
		public Selection Selection { get; internal set; }

		public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
		{
		}
	}

	public class Options
	{
		public bool CheckGrammarAsYouType { get; set; }
		public bool CheckSpellingAsYouType { get; set; }
	}

	public class Window
	{
		public Window()
		{
			ActivePane = new Pane();
		}

		public Pane ActivePane { get; private set; }
	}

	public class Pane
	{
		public Pane()
		{
			View = new View();
		}

		public View View { get; private set; }
	}

	public class View
	{
		public WdSeekView SeekView { get; set; }
	}

	public class Documents
	{
		readonly ApplicationClass application;

		internal Documents(ApplicationClass application)
		{
			this.application = application;
		}

		/// <summary>The template is not read; the document starts empty.</summary>
		public Document Add(ref object template, ref object newTemplate, ref object documentType, ref object visible)
		{
			var document = new Document();
			application.Selection = document.Selection;
			return document;
		}
	}

	public class Font
	{
		public string Name { get; set; } = "Times New Roman";
		public float Size { get; set; } = 12F;
		public int Bold { get; set; }
		public int Italic { get; set; }
		public WdColor Color { get; set; } = WdColor.wdColorAutomatic;
		public Shading Shading { get; } = new Shading();
	}

	public class Shading
	{
		public WdColor BackgroundPatternColor { get; set; } = WdColor.wdColorAutomatic;
	}

	public class ParagraphFormat
	{
		public WdLineSpacing LineSpacingRule { get; set; }
		public float SpaceBefore { get; set; }
		public float SpaceAfter { get; set; }
		public WdParagraphAlignment Alignment { get; set; }
		public float LeftIndent { get; set; }
	}

	/// <summary>The insertion point: text typed goes to the end of the document with the current formatting.</summary>
	public class Selection
	{
		readonly StringBuilder rtf;
		readonly List<WdColor> colors;

		internal Selection(StringBuilder rtf, List<WdColor> colors)
		{
			this.rtf = rtf;
			this.colors = colors;
			Font = new Font();
			ParagraphFormat = new ParagraphFormat();
		}

		public Font Font { get; private set; }
		public ParagraphFormat ParagraphFormat { get; private set; }

		public void TypeText(string text)
		{
			string alignment = ParagraphFormat.Alignment == WdParagraphAlignment.wdAlignParagraphCenter ? "\\qc"
				: ParagraphFormat.Alignment == WdParagraphAlignment.wdAlignParagraphRight ? "\\qr" : "\\ql";
			// Font.Name is never written, since the font table in SaveAs has only Courier New,
			// whereas Word keeps the chosen font; LineSpacingRule, SpaceBefore and SpaceAfter are
			// not written either.
			rtf.AppendFormat(CultureInfo.InvariantCulture, "{{\\pard{0}\\li{1}\\fs{2}{3}{4}\\cf{5}\\chcbpat{6} ", alignment, (int)(ParagraphFormat.LeftIndent * 20),
				(int)(Font.Size * 2), Font.Bold != 0 ? "\\b" : string.Empty, Font.Italic != 0 ? "\\i" : string.Empty,
				ColorIndex(Font.Color), ColorIndex(Font.Shading.BackgroundPatternColor));
			foreach (char c in text)
			{
				if (c == '\\' || c == '{' || c == '}')
				{
					rtf.Append('\\').Append(c);
				}
				else if (c == '\n')
				{
					rtf.Append("\\line ");
				}
				else if (c > 127)
				{
					rtf.AppendFormat(CultureInfo.InvariantCulture, "\\u{0}?", (short)c);
				}
				else if (c != '\r')
				{
					rtf.Append(c);
				}
			}
			rtf.Append('}');
		}

		/// <summary>Index in the document's colour table; 0 is the automatic colour.</summary>
		int ColorIndex(WdColor color)
		{
			if (color == WdColor.wdColorAutomatic)
			{
				return 0;
			}
			if (!colors.Contains(color))
			{
				colors.Add(color);
			}
			return colors.IndexOf(color) + 1;
		}

		public void TypeParagraph()
		{
			rtf.Append("\\par\n");
		}

		/// <summary>
		/// Always a page break, whatever type is passed, unlike Word.
		/// </summary>
		public void InsertBreak(ref object type)
		{
			rtf.Append("\\page\n");
		}
	}

	public class Document
	{
		readonly StringBuilder rtf = new StringBuilder();
		readonly List<WdColor> colors = new List<WdColor>();

		internal Document()
		{
			Selection = new Selection(rtf, colors);
		}

		internal Selection Selection { get; private set; }

		/// <summary>
		/// Every argument but fileName is ignored, so the file is RTF whatever fileFormat asks for.
		/// </summary>
		public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
			ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts,
			ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAoceLetter, ref object encoding,
			ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks)
		{
			var colorTable = new StringBuilder("{\\colortbl ;");
			foreach (int color in colors)
			{
				colorTable.AppendFormat(CultureInfo.InvariantCulture, "\\red{0}\\green{1}\\blue{2};", color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
			}
			File.WriteAllText((string)fileName, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fmodern Courier New;}}" + colorTable + "}\n" + rtf + "}\n", Encoding.ASCII);
		}

		/// <summary>
		/// Does nothing, so saveChanges has no effect, unlike Word.
		/// </summary>
		public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
		{
		}
	}
}
