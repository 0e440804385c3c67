/*
 * Builds a plain-text report of how many dialog lines have text in each supported language, first
 * as a total and then per conversation folder path at hierarchy depths one to four.
 * CreateTranslationOverviewTextFile drives it: CalculateTranslationOverview writes the total, then
 * each WriteStatusToDepth lists the path prefixes from GetConversationsPathsToDepth with
 * per-language percentages from GetTranslationStatus. Counts per path are memoized in
 * translationStatusCache and cleared once the file is written, so the next report recomputes from
 * the script's current contents.
 */
using RENNOTIX.Tools.G2Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
	public class TranslationOverviewCalculator
	{
		private ScriptModel script;

		/// <summary>
		/// Keyed by path, with "" for the whole script; each value maps a language code to the
		/// number of lines with non-blank text in that language, among lines whose default-language
		/// text is non-blank.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, int>> translationStatusCache = new Dictionary<string, Dictionary<string, int>>();

		public TranslationOverviewCalculator(ScriptModel script)
		{
			this.script = script;
		}

		/// <returns>file path to the file that was saved</returns>
		public string CreateTranslationOverviewTextFile()
		{
			var overview = CalculateTranslationOverview();

			// The report sits beside the entry assembly, and StreamWriter replaces any earlier
			// report at that path.
			string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			string path = Path.Combine(folder, "Translation Overview.txt");

			using (StreamWriter outputFile = new StreamWriter(path))
			{
				outputFile.Write(StringUtil.NormalizeLineEndings(overview.ToString()));
			}

			// Without this, a later report on the same instance would reuse counts taken before
			// the script was edited.
			translationStatusCache.Clear();

			return path;
		}

		private StringBuilder CalculateTranslationOverview()
		{
			var pathToDepthTranslationStatus = GetTranslationStatus("");

			var building = new StringBuilder();
			building.AppendLine("-- Total --");
			building.AppendLine();
			building.AppendFormat("Translations:\n");

			foreach (var langCode in pathToDepthTranslationStatus.Keys)
			{
				int translatedCount = pathToDepthTranslationStatus[langCode];
				string langName = this.script.SupportedLanguages[langCode];

				// The default language is counted over the same lines, so its count is the
				// denominator and its own row reads 100.0%; with 200 default lines and 150
				// translated, the row shows 75.0%.
				building.AppendFormat("  {0,-8}: {1,5} lines ({2,5:0.0}%)\n", langName, translatedCount, 100.0 * translatedCount / pathToDepthTranslationStatus[script.DefaultLanguageCode]);
			}

			WriteStatusToDepth(1, building);
			WriteStatusToDepth(2, building);
			WriteStatusToDepth(3, building);
			WriteStatusToDepth(4, building);

			return building;
		}

		private void WriteStatusToDepth(int depth, StringBuilder outputBuilder)
		{
			outputBuilder.AppendLine();
			outputBuilder.AppendLine();
			outputBuilder.AppendLine();
			outputBuilder.AppendLine();
			outputBuilder.AppendLine();
			outputBuilder.AppendFormat("-- Hierarchy depth {0} --\n", depth);
			outputBuilder.AppendLine();

			var conversationPaths = GetConversationsPathsToDepth(depth);

			int maxPathLen = conversationPaths.Max((path) => path.Length);
			// One extra column keeps at least one space between the longest path and the Lines
			// column.
			int pathIndentation = maxPathLen + 1;
			WriteStatusColumns(outputBuilder, pathIndentation);

			int prevDepth = 0;

			foreach (var path in conversationPaths)
			{
				// The parameter is reused for each path's own depth. A blank line separates
				// branches: after "A\B" (depth 2), "C" (depth 1) starts a new group.
				depth = GetPathDepth(path);

				if (depth < prevDepth)
				{
					outputBuilder.AppendLine();
				}
				prevDepth = depth;

				WriteStatusForPath(outputBuilder, path, pathIndentation);
			}
		}

		private void WriteStatusColumns(StringBuilder outputBuilder, int pathIndentation)
		{
			var building = new StringBuilder();

			// Produces a left-aligned pad such as "{0,-12}" when pathIndentation is 12, so header
			// and rows line up.
			string pathFormat = $"{{0,-{pathIndentation}}}";
			building.AppendFormat(pathFormat, "Path");
			building.AppendFormat(" {0,7} ", "Lines");

			foreach (var langCode in script.SupportedLanguages.Keys)
			{
				string langName = script.SupportedLanguages[langCode];
				building.AppendFormat("{0,9}", langName);
			}

			outputBuilder.AppendLine(building.ToString());
			outputBuilder.AppendLine();
		}

		private void WriteStatusForPath(StringBuilder outputBuilder, string path, int pathIndentation)
		{
			var building = new StringBuilder();

			string pathFormat = $"{{0,-{pathIndentation}}}";
			building.AppendFormat(pathFormat, path);

			var langCodeToTranslationCount = GetTranslationStatus(path);

			building.AppendFormat(" {0,7} ", langCodeToTranslationCount[script.DefaultLanguageCode]);
			foreach (var langCode in script.SupportedLanguages.Keys)
			{
				int translatedCount = langCodeToTranslationCount[langCode];
				string percentageString;
				// A path whose lines all have blank default text gets "-" instead of a percentage.
				if (langCodeToTranslationCount[script.DefaultLanguageCode] > 0)
				{
					percentageString = $"{100.0 * translatedCount / langCodeToTranslationCount[script.DefaultLanguageCode]:0.0}%";
				}
				else
				{
					percentageString = "-";
				}
				building.AppendFormat("{0,9}", percentageString);

			}

			outputBuilder.AppendLine(building.ToString());
		}

		private List<string> GetConversationsPathsToDepth(int depth)
		{
			HashSet<string> pathsDepths = new HashSet<string>();
			foreach (var conv in script.Conversations)
			{
				string convPath = GetConversationPathSimple(conv);
				string[] components = convPath.Split('\\');
				// Adds every prefix up to the depth: "A\B\C" at depth 2 adds "A" and "A\B". The
				// HashSet drops repeats from sibling conversations, and sorting puts each prefix
				// before its longer extensions.
				for (int i = 1; i <= Math.Min(components.Length, depth); i++)
				{
					pathsDepths.Add(string.Join("\\", components.Take(i).ToArray()));
				}
			}

			return pathsDepths.OrderBy(x => x).ToList();
		}

		private static int GetPathDepth(string folderPath)
		{
			// Dropping empty entries keeps leading, trailing or doubled separators from raising
			// the depth.
			return folderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length;
		}

		/// <param name="path">Pass in "" for the total for all conversations</param>
		private Dictionary<string, int> GetTranslationStatus(string path)
		{
			if (this.translationStatusCache.ContainsKey(path))
			{
				return this.translationStatusCache[path];
			}

			var langCodeToTranslationCount = new Dictionary<string, int>();

			foreach (var langCode in script.SupportedLanguages.Keys)
			{
				langCodeToTranslationCount[langCode] = 0;
			}

			foreach (var conv in script.Conversations)
			{
				string convPath = GetConversationPathSimple(conv);
				// An empty path matches all conversations. Otherwise the path must equal the
				// conversation path or be followed by a separator, so "A" matches "A\B" but not
				// "AB".
				if (path.Length == 0
					|| convPath.Equals(path, StringComparison.OrdinalIgnoreCase)
					|| convPath.StartsWith(path + "\\", StringComparison.OrdinalIgnoreCase))
				{
					foreach (var dialog in conv.DialogItems)
					{
						string defaultText = dialog.ObtainTranslation(script.DefaultLanguageCode);
						// Lines with blank default text are skipped entirely, which keeps every
						// language's count at or below the default count.
						if (defaultText != null && defaultText.Trim().Length > 0)
						{
							foreach (var langCode in script.SupportedLanguages.Keys)
							{
								string translatedText = dialog.ObtainTranslation(langCode);
								if (translatedText != null && translatedText.Trim().Length > 0)
								{
									langCodeToTranslationCount[langCode]++;
								}
							}
						}
					}
				}
			}

			this.translationStatusCache[path] = langCodeToTranslationCount;

			return langCodeToTranslationCount;
		}

		private string GetConversationPathSimple(ConversationModel conv)
		{
			// Removes each "\conversations\" segment from the logical path before it is split or
			// compared.
			return script.GetLogicalPath(conv).Replace(@"\conversations\", "");
		}
	}
}
