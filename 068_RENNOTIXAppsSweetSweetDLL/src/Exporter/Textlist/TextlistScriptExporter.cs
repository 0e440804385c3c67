/*
 * Builds one list of lines per supported language of the script from the given conversations, then
 * writes each list to its own file under OutputFolder. DoExport checks every dialog item once: an
 * item without an id is reported and skipped for all languages, while a missing text adds a
 * warning for that language only. Messages and both counters live in fields, so they build up over
 * repeated DoExport calls on the same exporter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter.Textlist
{
	/// <summary>
	/// Writes one text list a language ("textlist/&lt;language code&gt;.txt" beside the project):
	/// a line "id&lt;TAB&gt;text" for each dialog item with a human-readable id. Items without an id are
	/// errors; items without text in a language are warnings.
	/// </summary>
	public class TextlistScriptExporter
	{
		readonly ScriptModel script;
		readonly StringBuilder errorMessages = new StringBuilder();

		public TextlistScriptExporter(ScriptModel script)
		{
			this.script = script;
		}

		public string OutputFolder
		{
			get { return Path.Combine(script.RootPath, "textlist"); }
		}

		public string ErrorMessageFull
		{
			get { return errorMessages.ToString(); }
		}

		public int ConversationsWithErrorsCount { get; private set; }

		public int ConversationsWithWarningsCount { get; private set; }

		public void DoExport(IEnumerable<ConversationModel> conversations)
		{
			var conversationList = conversations.ToList();
			// Keys are the script's language codes; every code gets a file, even when no line made
			// it into its list.
			var writtenLines = script.SupportedLanguageCodes.ToDictionary(code => code, code => new List<string>());
			foreach (var conversation in conversationList)
			{
				bool hasErrors = false, hasWarnings = false;
				foreach (var item in conversation.DialogItems)
				{
					string id = item.UniqueHumanReadableId;
					if (string.IsNullOrEmpty(id))
					{
						// The reported line number is one-based.
						errorMessages.AppendLine(string.Format("Error: {0}: line {1} has no id.", conversation.Name, conversation.GetIndexOfDialogItem(item) + 1));
						hasErrors = true;
						continue;
					}
					foreach (var code in writtenLines.Keys)
					{
						string text = item.ObtainTranslation(code);
						if (string.IsNullOrEmpty(text))
						{
							errorMessages.AppendLine(string.Format("Warning: {0}: {1} has no {2} text.", conversation.Name, id, code));
							hasWarnings = true;
							continue;
						}
						// Carriage returns are dropped and newlines become a literal backslash-n,
						// so "Hi\r\nthere" is written as the id, a tab, then Hi\nthere on one
						// line.
						writtenLines[code].Add(id + "\t" + text.Replace("\r", string.Empty).Replace("\n", "\\n"));
					}
				}
				// A conversation counts once, however many of its items had problems.
				if (hasErrors)
				{
					ConversationsWithErrorsCount++;
				}
				if (hasWarnings)
				{
					ConversationsWithWarningsCount++;
				}
			}
			Directory.CreateDirectory(OutputFolder);
			foreach (var language in writtenLines)
			{
				File.WriteAllLines(Path.Combine(OutputFolder, language.Key + ".txt"), language.Value, Encoding.UTF8);
			}
		}
	}
}
