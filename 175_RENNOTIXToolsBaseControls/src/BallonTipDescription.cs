/*
 * Immutable value holding a balloon tip's title, text and icon. Equals compares all three fields
 * (strings by value, false for null or another type), and GetHashCode feeds the same three into
 * Hasher, so equal descriptions hash alike and can key dictionaries or sets.
 */
using System.Windows.Forms;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	internal sealed class BallonTipDescription
	{
		public BallonTipDescription(string title, string text, ToolTipIcon icon)
		{
			this.title = title;
			this.icon  = icon;
			this.text  = text;
		}
		
		public string         Title { get { return title; } }
		public string          Text { get { return  text; } }
		public ToolTipIcon     Icon { get { return  icon; } }
		
		public override bool Equals(object obj)
		{
			var that = obj as BallonTipDescription;
			return that != null && title == that.title && text == that.text && icon == that.icon;
		}

		public override int GetHashCode()
		{
			var hasher = new Hasher();
			hasher.Append(title);
			hasher.Append(text);
			hasher.Append(icon);
			return hasher.Value;
		}

		private readonly string title;
		private readonly string text;
		private readonly ToolTipIcon icon;
	}
}
