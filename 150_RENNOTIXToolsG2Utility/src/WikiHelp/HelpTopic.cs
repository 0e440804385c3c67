using System;

namespace RENNOTIX.Tools.G2Utility.WikiHelp
{
	/// <summary>
	/// A page of the help wiki, e.g. "Scene Searching#Entity Search Toolbar", with the caption shown for it.
	/// Two topics are equal when they name the same wiki word.
	/// </summary>
	public sealed class HelpTopic : IEquatable<HelpTopic>
	{
		private readonly string wikiWord;
		private readonly string caption;

		public HelpTopic(string wikiWord)
			: this(wikiWord, null)
		{
		}

		public HelpTopic(string wikiWord, string caption)
		{
			this.wikiWord = wikiWord;
			this.caption = caption;
		}

		public string WikiWord
		{
			get { return wikiWord; }
		}

		/// <summary>
		/// The caption given to the constructor, else the wiki word.
		/// </summary>
		public string Caption
		{
			get { return caption ?? wikiWord; }
		}

		public bool Equals(HelpTopic other)
		{
			return other != null && string.Equals(wikiWord, other.wikiWord, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as HelpTopic);
		}

		public override int GetHashCode()
		{
			return wikiWord != null ? wikiWord.GetHashCode() : 0;
		}

		public override string ToString()
		{
			return Caption;
		}
	}
}
