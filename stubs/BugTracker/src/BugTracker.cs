// Stand-in for the studio's bug tracker (not in the code base). It serves the create page that
// 174's ConnectionJiraHtml opens in the browser and files what is submitted from it:
//   GET  <prefix><create path>?pid=..&components=..&issuetype=..&description=..
//        -> a form holding those values, with a summary field and a Create button
//   POST <prefix><create path> (the form) -> the bug is written to <data folder>/BUG-<n>.txt,
//        answered "Created BUG-<n>"
// `BugTracker [<prefix>] [<data folder>]`, by default http://127.0.0.1:15811/jira/ (editorsettings'
// /Settings/Help/BugDatabase/JiraHtml/Base/@URL) and BugTrackerData beside the program; runs until
// Enter is pressed (or its standard input ends).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace BugTracker
{
	public static class Program
	{
		public const string DefaultPrefix = "http://127.0.0.1:15811/jira/";

		static readonly object fileLock = new object();

		public static int Main(string[] args)
		{
			return LoopbackHttp.LoopbackHttpServer.Run(args, "Bug tracker", DefaultPrefix, "BugTrackerData", Respond);
		}

		static byte[] Respond(HttpListenerContext context, string[] parts, string dataFolder)
		{
			var request = context.Request;
			var response = context.Response;
			Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
			string page;
			if (request.HttpMethod == "POST")
			{
				NameValueCollection form;
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					form = HttpUtility.ParseQueryString(reader.ReadToEnd());
				}
				page = "Created " + FileBug(dataFolder, form);
				Console.WriteLine(page);
			}
			else
			{
				var query = HttpUtility.ParseQueryString(request.Url.Query);
				var fields = new StringBuilder();
				foreach (string key in new[] { "pid", "components", "issuetype" })
				{
					foreach (string value in query.GetValues(key) ?? new string[0])
					{
						fields.AppendFormat("<input type=\"hidden\" name=\"{0}\" value=\"{1}\">", key, HttpUtility.HtmlAttributeEncode(value));
					}
				}
				page = string.Format("<html><body><h1>Create issue</h1><form method=\"post\">{0}" +
					"<p>Project {1}, components {2}</p><p>Summary <input name=\"summary\"></p>" +
					"<p><textarea name=\"description\" rows=\"20\" cols=\"80\">{3}</textarea></p>" +
					"<input type=\"submit\" value=\"Create\"></form></body></html>",
					fields, HttpUtility.HtmlEncode(query["pid"]), HttpUtility.HtmlEncode(query["components"]), HttpUtility.HtmlEncode(query["description"]));
				response.ContentType = "text/html; charset=utf-8";
			}
			return Encoding.UTF8.GetBytes(page);
		}

		/// <summary>
		/// Writes the submitted fields to the next free BUG-&lt;n&gt;.txt and returns its key.
		/// </summary>
		static string FileBug(string dataFolder, NameValueCollection form)
		{
			lock (fileLock)
			{
				Directory.CreateDirectory(dataFolder);
				int number = Directory.GetFiles(dataFolder, "BUG-*.txt").Length + 1;
				string key = "BUG-" + number;
				var text = new StringBuilder();
				foreach (string name in form.AllKeys)
				{
					text.AppendFormat("{0}: {1}\n", name, string.Join(",", form.GetValues(name)));
				}
				File.WriteAllText(Path.Combine(dataFolder, key + ".txt"), text.ToString());
				return key;
			}
		}
	}
}
