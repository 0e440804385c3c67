using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	/// <summary>
	/// How wide a column starts and whether the user may change it: either a width in pixels
	/// or the width of a sample text in the list's font.
	/// </summary>
	public sealed class ColumnWidthConstraint
	{
		public ColumnWidthConstraint(string sampleText)
			: this(sampleText, ColumnWidthMutability.Resizable)
		{
		}

		public ColumnWidthConstraint(string sampleText, ColumnWidthMutability mutability)
		{
			SampleText = sampleText;
			Mutability = mutability;
		}

		/// <summary>
		/// width in pixels; isMinimum makes it the smallest width the column is given when it
		/// is sized to the space left.
		/// </summary>
		public ColumnWidthConstraint(int width, bool isMinimum, ColumnWidthMutability mutability = ColumnWidthMutability.Resizable)
		{
			Width = width;
			IsMinimum = isMinimum;
			Mutability = mutability;
		}

		public string SampleText { get; private set; }
		public int Width { get; private set; }
		public bool IsMinimum { get; private set; }
		public ColumnWidthMutability Mutability { get; private set; }

		/// <summary>
		/// The start width in pixels for a list using font: the sample text's width plus the
		/// cell padding, or Width.
		/// </summary>
		public int GetWidth(Font font)
		{
			if (SampleText != null)
				return TextRenderer.MeasureText(SampleText, font).Width + 12;
			return Width;
		}
	}
}
