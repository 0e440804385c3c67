/*
 * Turns a filtered HTML file exported from Word into conversation files. Each paragraph of class
 * Nomenclature starts a conversation, and the paragraphs after it fill that conversation. Main
 * runs ConvertHTML and then waits for a key press. ConvertHTML moves one enumerator over all p
 * elements. An outer loop finds a title, and an inner loop reads the paragraphs that follow by
 * class until an empty paragraph, another title or an error. Description text is held until a
 * Character paragraph creates the next dialog item, which dialog and emotion lines then fill.
 */
using System;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;

namespace RENNOTIX.Apps.Sweet.SugarRefinery
{
	class Program
	{
		/// <summary>
		/// Returns 1 if there is not exactly one argument or if conversion throws, and 0 otherwise.
		/// </summary>
		static int Main(string[] args)
		{
			Settings.IsConsoleApp = true;

			if (args.Length != 1)
			{
				ShowUsage();
				return 1;
			}

			string filePath = args[0];

			// Kick off the HTML manipulator
			try
			{
				ConvertHTML(filePath);
			}
			catch (Exception e)
			{
				Console.WriteLine("Fatal Error:\n" + e.Message + "\n" + e.StackTrace);
				WaitForAnyKey();
				return 1;
			}

			WaitForAnyKey();

			return 0;
		}

		private static void ConvertHTML(string filepath)
		{
			// Load HTML filepath
			string filedir = Path.GetDirectoryName(Path.GetFullPath(filepath));

			var htmlDoc = new HtmlDocument();

			htmlDoc.Load(filepath);

			int conversationCount = 0;

			// The outer and inner loops share this enumerator, so the outer loop never sees
			// paragraphs the inner loop has already read.
			var paragraphsEnumerator = htmlDoc.DocumentNode.Descendants("p").GetEnumerator();
			while (paragraphsEnumerator.MoveNext())
			{
				HtmlNode paraNode = paragraphsEnumerator.Current;
				if (paraNode.GetAttributeValue("class", String.Empty) != "Nomenclature") {
					// Paragraphs before the first title are skipped without output. Later ones are
					// reported with at most 30 characters of their text.
					if (conversationCount > 0) {
						Console.WriteLine("Skipping paragraph because style is '{0}' (expected 'Nomenclature')", paraNode.GetAttributeValue("class", String.Empty));
						string snippet = paraNode.InnerText;
						if (snippet.Length > 0) {
							Console.WriteLine("  Text: '{0}'{1}", snippet.Substring(0, Math.Min(30, snippet.Length)), (snippet.Length > 30 ? "..." : ""));
						}
					}

					continue;
				}

				// Create the conversation
				string title = HtmlEntity.DeEntitize(paraNode.InnerText);

				title = title.Trim();
				// Removes characters that file names cannot hold, because the title names both the
				// folder and the file.
				title = Path.GetInvalidFileNameChars().Aggregate(title, (current, c) => current.Replace(c.ToString(), ""));

				Console.WriteLine("Found conversation named {0}", title);

				// For example, the title "Intro" in an input folder C:\docs gives
				// C:\docs\Intro\Intro.sweetDialog.
				string outFile = Path.Combine(filedir, title, title + ".sweetDialog");

				ConversationModel conversation = new ConversationModel(title, ConversationModel.ConversationTypeEnum.LocExport);
				DialogItemModel dialogItem = null;

				bool error = false;

				// Counted before the body is parsed, so conversations dropped on error still count
				// in the final total.
				conversationCount++;

				string collectedActionText = null;

				// Each Character paragraph creates a new current item. Held Description text moves
				// into that item's Action, and the buffer is cleared so the text goes to one item
				// only.
				Action saveCollectedActionInNewDialogItem = delegate () {
					dialogItem = conversation.AddNewDialogItem(false);

					if (collectedActionText != null) {
						dialogItem.Action = collectedActionText;
						collectedActionText = null;
					}
				};

				while (paragraphsEnumerator.MoveNext())
				{
					paraNode = paragraphsEnumerator.Current;
					string style = paraNode.GetAttributeValue("class", String.Empty);

					// Compares the raw inner text, whose entity is not yet decoded.
					if (style == "MsoNormal" && paraNode.InnerText == "&nbsp;")
					{
						// This is the terminating empty paragraph of a dialog, stop processing
						break;
					}
					else if (style == "Nomenclature")
					{
						Console.WriteLine("** Error: Missing empty paragraph with style='MsoNormal' between {0} and {1}", title, paraNode.InnerText);
						Console.WriteLine();
						break;
					}
					else if (style == "Description") {
						string text = StripNewLines(HtmlEntity.DeEntitize(paraNode.InnerText));
                        if (collectedActionText == null) {
							collectedActionText = text;
						} else {
							collectedActionText += text;
						}
					}
					else if (style == "Character") {
						saveCollectedActionInNewDialogItem();

						dialogItem.CharacterName = HtmlEntity.DeEntitize(paraNode.InnerText);
					}
					else if (style.Contains("Dialog"))
					{
						string text = StripNewLines(HtmlEntity.DeEntitize(paraNode.InnerText));						
						if (dialogItem == null)
						{
							Console.WriteLine("** Error: Stray dialog line\n Text: {0}", text);
							error = true;
							break;
						}

						// Later dialog paragraphs for the same item join onto the earlier ones
						// under the "xx" key, one per line.
						if (!String.IsNullOrEmpty(dialogItem.ObtainTranslation("xx")))
						{
							text = dialogItem.ObtainTranslation("xx") + "\n" + text;
						}

						dialogItem.AssignTranslation("xx", text, DialogItemModel.TranslationEditMode.NeverRecord);

						// Only the exact class DialogRecorded marks the item as recorded. Other
						// classes that contain "Dialog" do not.
						if (style == "DialogRecorded")
						{
							dialogItem.AssignCustomColumnValue("IsRecorded", "true");
						}
					}
					else if (style.Contains("WaveNumber"))
					{
						// We should probably avoid this style entirely
					}
					else if (style.Contains("Emotion"))
					{
						string text = StripNewLines(HtmlEntity.DeEntitize(paraNode.InnerText));
						if (dialogItem == null)
						{
							Console.WriteLine("** Error: Stray parenthetical\n Text: {0}", text);
							error = true;
							break;
						}


						if (!String.IsNullOrEmpty(dialogItem.Parenthetical))
						{
							text = dialogItem.Parenthetical + "\n" + text;
						}
						dialogItem.Parenthetical = text;
					} 
					else
					{
						Console.WriteLine("** Error: Invalid style '{0}' in {1}\n  Text: {2}", style, title, HtmlEntity.DeEntitize(paraNode.InnerText));
						Console.WriteLine();
						error = true;
						break;
					}
				}

				// After any error, the conversation is dropped and no folder or file is written
				// for it.
				if (!error)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(outFile));

					conversation.FullPath = outFile;
					conversation.Save(true);
				}
			}

			Console.WriteLine();
			Console.WriteLine("Created {0} conversations", conversationCount);
		}

		private static void WaitForAnyKey()
		{
			Console.WriteLine("Press any key to continue...");
			Console.ReadKey();
		}

		private static void ShowUsage()
		{
			Console.WriteLine("SugarRefinery: Converts filtered html exported from Word to Sweet conversation format files");
			Console.WriteLine("Usage: SugarRefinery <filename>");
		}

		private static string StripNewLines(string input) {
			// Collapses each run of whitespace into one space, so "a\r\n  b" becomes "a b".
			return Regex.Replace(input, @"\s+", " ");
		}
	}
}
