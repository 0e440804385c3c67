using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RENNOTIX.Tools.G2Utility.WikiHelp
{
	/// <summary>
	/// Reads help topics written into a text as "Help: Topic ; Other Topic#Section" (to the end of the
	/// line), as messages, exception help links and control tags carry them.
	/// </summary>
	public static class HelpTopicParser
	{
		private static readonly Regex helpTopicsPattern = new Regex(@"[ \t]*Help:(?<topics>[^\r\n]*)");

		public static IEnumerable<HelpTopic> GetHelpTopics(string text)
		{
			return helpTopicsPattern.Matches(text).Cast<Match>()
				.SelectMany(match => match.Groups["topics"].Value.Split(';'))
				.Select(word => word.Trim())
				.Where(word => word.Length != 0)
				.Select(word => new HelpTopic(word))
				.ToList();
		}

		/// <summary>
		/// The text without its help topic lists.
		/// </summary>
		public static string RemoveHelpTopics(string text)
		{
			return helpTopicsPattern.Replace(text, string.Empty).TrimEnd();
		}
	}
}
