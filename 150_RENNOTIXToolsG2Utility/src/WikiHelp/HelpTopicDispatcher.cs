using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace RENNOTIX.Tools.G2Utility.WikiHelp
{
	/// <summary>
	/// Opens help topics on the help wiki; its address is the application option WikiURL. Tells
	/// whether a topic's wiki page exists: unknown at first, the answer arrives later through
	/// HelpTopicExistenceUpdated (on the thread that created the dispatcher).
	/// </summary>
	public class HelpTopicDispatcher : DisposableSingleton<HelpTopicDispatcher>
	{
		private const string DEFAULT_WIKI_URL = "http://localhost/wiki/";

		private readonly Dictionary<string, bool> existence = new Dictionary<string, bool>();
		private readonly HashSet<string> pending = new HashSet<string>();
		private readonly SynchronizationContext creatorContext = SynchronizationContext.Current;

		public event HelpTopicExistenceUpdatedHandler HelpTopicExistenceUpdated;

		/// <summary>
		/// The address of the topic's wiki page: the wiki address followed by the wiki word, spaces
		/// written as underscores, e.g. ".../wiki/Scene_Searching#Entity_Search_Toolbar".
		/// </summary>
		public static string GetWikiURL(HelpTopic topic)
		{
			string wikiUrl = G2Application.Instance.GetApplicationOption("WikiURL") ?? DEFAULT_WIKI_URL;
			return wikiUrl + System.Uri.EscapeUriString(topic.WikiWord.Replace(' ', '_'));
		}

		/// <summary>
		/// Opens the topic's wiki page in the default browser; a failure is shown to the user.
		/// </summary>
		public void Open(System.Windows.Forms.IWin32Window owner, HelpTopic topic)
		{
			string url = GetWikiURL(topic);
			try
			{
				System.Diagnostics.Process.Start(url);
			}
			catch (System.Exception ex)
			{
				RENNOTIX.Tools.UserDialog.Dialog.ShowError(owner, string.Format("The help page {0} could not be opened: {1}", url, ex.Message));
			}
		}

		/// <summary>
		/// Whether the topic's page exists, or null while that is not known yet; the first ask
		/// starts a check of the page in the background.
		/// </summary>
		public bool? Exist(HelpTopic topic)
		{
			lock (existence)
			{
				bool exists;
				if (existence.TryGetValue(topic.WikiWord, out exists))
					return exists;
				if (!pending.Add(topic.WikiWord))
					return null;
			}
			ThreadPool.QueueUserWorkItem(_ => CheckExistence(topic));
			return null;
		}

		private void CheckExistence(HelpTopic topic)
		{
			bool exists;
			try
			{
				var request = WebRequest.Create(GetWikiURL(topic));
				request.Method = "HEAD";
				request.Timeout = 5000;
				using (var response = (HttpWebResponse)request.GetResponse())
					exists = response.StatusCode == HttpStatusCode.OK;
			}
			catch (WebException)
			{
				exists = false;
			}
			lock (existence)
			{
				existence[topic.WikiWord] = exists;
				pending.Remove(topic.WikiWord);
			}
			var update = new[] { new KeyValuePair<string, bool>(topic.WikiWord, exists) };
			if (creatorContext != null)
				creatorContext.Post(_ => RaiseExistenceUpdated(update), null);
			else
				RaiseExistenceUpdated(update);
		}

		private void RaiseExistenceUpdated(IEnumerable<KeyValuePair<string, bool>> update)
		{
			var handler = HelpTopicExistenceUpdated;
			if (handler != null)
				handler(update);
		}
	}
}
