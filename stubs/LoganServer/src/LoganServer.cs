// Stand-in for the Logan localisation server and its database (not in the code base). It answers
// the batch query that Sweet's Logan import sends,
//   GET <prefix><database>/batch?description=<batch>&language=<Logan language>&user=<name>,
// with the file <data folder>/<database>/<Logan language>.xml, a <Batch><Line path="id">text</Line></Batch>
// document; a database or language with no file is answered 404.
// `LoganServer [<prefix>] [<data folder>]`, by default http://127.0.0.1:15700/logan/ and LoganData
// beside the program; runs until Enter is pressed (or its standard input ends).
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LoganServer
{
	public static class Program
	{
		public const string DefaultPrefix = "http://127.0.0.1:15700/logan/";

		public static int Main(string[] args)
		{
			return LoopbackHttp.LoopbackHttpServer.Run(args, "Logan server", DefaultPrefix, "LoganData", Respond);
		}

		static byte[] Respond(HttpListenerContext context, string[] parts, string dataFolder)
		{
			var request = context.Request;
			var response = context.Response;
			// The path below the prefix is "<database>/batch".
			string language = request.QueryString["language"];
			string file = parts.Length == 2 && parts[1] == "batch" && !string.IsNullOrEmpty(language)
				? Path.Combine(dataFolder, Path.GetFileName(parts[0]), Path.GetFileName(language) + ".xml")
				: null;
			Console.WriteLine("{0} {1} (batch '{2}', user {3})", request.HttpMethod, request.Url.PathAndQuery, request.QueryString["description"], request.QueryString["user"]);
			byte[] body;
			if (file != null && File.Exists(file))
			{
				body = File.ReadAllBytes(file);
				response.ContentType = "text/xml; charset=utf-8";
			}
			else
			{
				response.StatusCode = 404;
				body = Encoding.UTF8.GetBytes("No batch for " + request.Url.PathAndQuery);
			}
			return body;
		}
	}
}
