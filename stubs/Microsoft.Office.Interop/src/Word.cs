// Stand-in for Microsoft.Office.Interop.Word: a document typed into through the selection (text,
// paragraphs, page breaks, font and paragraph settings), saved as RTF.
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

		internal Selection(StringBuilder rtf)
		{
			this.rtf = rtf;
			Font = new Font();
			ParagraphFormat = new ParagraphFormat();
		}

		public Font Font { get; private set; }
		public ParagraphFormat ParagraphFormat { get; private set; }

		public void TypeText(string text)
		{
			string alignment = ParagraphFormat.Alignment == WdParagraphAlignment.wdAlignParagraphCenter ? "\\qc"
				: ParagraphFormat.Alignment == WdParagraphAlignment.wdAlignParagraphRight ? "\\qr" : "\\ql";
			rtf.AppendFormat(CultureInfo.InvariantCulture, "{{\\pard{0}\\li{1}\\fs{2}{3}{4} ", alignment, (int)(ParagraphFormat.LeftIndent * 20),
				(int)(Font.Size * 2), Font.Bold != 0 ? "\\b" : string.Empty, Font.Italic != 0 ? "\\i" : string.Empty);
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

		public void TypeParagraph()
		{
			rtf.Append("\\par\n");
		}

		public void InsertBreak(ref object type)
		{
			rtf.Append("\\page\n");
		}
	}

	public class Document
	{
		readonly StringBuilder rtf = new StringBuilder();

		internal Document()
		{
			Selection = new Selection(rtf);
		}

		internal Selection Selection { get; private set; }

		public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
			ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended, ref object embedTrueTypeFonts,
			ref object saveNativePictureFormat, ref object saveFormsData, ref object saveAsAoceLetter, ref object encoding,
			ref object insertLineBreaks, ref object allowSubstitutions, ref object lineEnding, ref object addBiDiMarks)
		{
			File.WriteAllText((string)fileName, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fmodern Courier New;}}\n" + rtf + "}\n", Encoding.ASCII);
		}

		public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
		{
		}
	}
}
