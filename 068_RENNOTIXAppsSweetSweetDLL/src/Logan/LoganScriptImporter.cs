using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Importer;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Logan
{
	public class LoganException : Exception
	{
		public LoganException(string message, Exception inner = null) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// Imports the translations of one language from a Logan batch into the conversations. The
	/// batch is read from the Logan server (Settings.LoganServerUrl) as XML:
	/// &lt;Batch&gt;&lt;Line path="id"&gt;text&lt;/Line&gt;...&lt;/Batch&gt;; a line's path is its dialog item's
	/// human-readable id.
	/// </summary>
	public class LoganScriptImporter
	{
		readonly ScriptModel script;
		readonly List<ConversationModel> conversations;
		readonly string loganLanguage;
		Dictionary<string, string> batch;

		public LoganScriptImporter(ScriptModel script, IEnumerable<ConversationModel> conversations, string loganLanguage)
		{
			this.script = script;
			this.conversations = conversations.ToList();
			this.loganLanguage = loganLanguage;
		}

		public string BatchUrl
		{
			get
			{
				return string.Format("{0}/{1}/batch?description={2}&language={3}&user={4}", Settings.LoganServerUrl.TrimEnd('/'),
					Uri.EscapeDataString(Settings.LoganDatabaseName), Uri.EscapeDataString(Settings.LoganBatchDescription ?? string.Empty),
					Uri.EscapeDataString(loganLanguage), Uri.EscapeDataString(Settings.LoganUsername ?? string.Empty));
			}
		}

		Dictionary<string, string> Batch
		{
			get
			{
				if (batch == null)
				{
					try
					{
						using (var client = new WebClient())
						{
							client.Encoding = System.Text.Encoding.UTF8;
							var root = XElement.Parse(client.DownloadString(BatchUrl));
							batch = new Dictionary<string, string>();
							foreach (var line in root.Elements("Line"))
							{
								batch[(string)line.Attribute("path")] = line.Value;
							}
						}
					}
					catch (Exception e) when (e is WebException || e is System.Xml.XmlException)
					{
						throw new LoganException("Unable to read the Logan batch from " + BatchUrl + ": " + e.Message, e);
					}
				}
				return batch;
			}
		}

		IEnumerable<DialogItemModel> ItemsWithPath
		{
			get { return conversations.SelectMany(c => c.DialogItems).Where(i => !string.IsNullOrEmpty(i.UniqueHumanReadableId)); }
		}

		/// <summary>The Logan paths of the conversations that the batch does not hold.</summary>
		public IEnumerable<string> GetPathsNotInBatch()
		{
			return ItemsWithPath.Select(i => i.UniqueHumanReadableId).Where(path => !Batch.ContainsKey(path)).ToList();
		}

		/// <summary>
		/// Sets the language's text of every line found in the batch; lines whose language is not
		/// in the script are errors.
		/// </summary>
		public ImportState ApplyImportToConversations(ref IEnumerable<string> errors)
		{
			var errorList = new List<string>();
			string languageCode = script.LoganLanguageMap.FirstOrDefault(kvp => kvp.Value == loganLanguage).Key;
			if (languageCode == null)
			{
				errorList.Add("Logan language " + loganLanguage + " is not mapped to a language of the script.");
			}
			else
			{
				foreach (var item in ItemsWithPath)
				{
					string text;
					if (Batch.TryGetValue(item.UniqueHumanReadableId, out text) && item.ObtainTranslation(languageCode) != text)
					{
						item.AssignTranslation(languageCode, text, DialogItemModel.TranslationEditMode.FullChange);
					}
				}
				foreach (var conversation in conversations.Where(c => c.Modified))
				{
					if (!conversation.Save(false))
					{
						errorList.Add("Unable to save " + conversation.FullPath);
					}
				}
			}
			errors = errorList;
			return errorList.Any() ? ImportState.Failure : ImportState.Success;
		}
	}
}
