// Stand-in for the game's online server (not in the code base). It answers the requests of the
// editor's online service (124's OnlineService) from files below its data folder:
//   GET  <prefix>versions.json                               -> versions.json (the environments)
//   GET  <prefix><environment>/contracts                     -> <environment>/contracts.json
//   POST <prefix><environment>/userchannel/<service>/<function> -> <environment>/userchannel/<service>/<function>.json
// A request with no file is answered 404. The body of a user-channel request (its arguments) is
// printed. `OnlineServer [<prefix>] [<data folder>]`, by default http://127.0.0.1:15810/online/
// and OnlineServerData beside the program; runs until Enter is pressed (or its standard input ends).
using System;
using System.IO;
using System.Net;
using System.Text;

namespace OnlineServer
{
	public static class Program
	{
		public const string DefaultPrefix = "http://127.0.0.1:15810/online/";

		public static int Main(string[] args)
		{
			return LoopbackHttp.LoopbackHttpServer.Run(args, "Online server", DefaultPrefix, "OnlineServerData", Respond);
		}

		static byte[] Respond(HttpListenerContext context, string[] parts, string dataFolder)
		{
			var request = context.Request;
			var response = context.Response;
			string file = null;
			if (request.HttpMethod == "GET" && parts.Length == 1 && parts[0] == "versions.json")
			{
				file = "versions.json";
			}
			else if (request.HttpMethod == "GET" && parts.Length == 2 && parts[1] == "contracts")
			{
				file = Path.Combine(Path.GetFileName(parts[0]), "contracts.json");
			}
			else if (request.HttpMethod == "POST" && parts.Length == 4 && parts[1] == "userchannel")
			{
				file = Path.Combine(Path.GetFileName(parts[0]), "userchannel", Path.GetFileName(parts[2]), Path.GetFileName(parts[3]) + ".json");
			}
			string arguments = "";
			if (request.HasEntityBody)
			{
				using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
				{
					arguments = " " + reader.ReadToEnd();
				}
			}
			Console.WriteLine("{0} {1}{2}", request.HttpMethod, request.Url.PathAndQuery, arguments);
			byte[] body;
			if (file != null && File.Exists(Path.Combine(dataFolder, file)))
			{
				body = File.ReadAllBytes(Path.Combine(dataFolder, file));
				response.ContentType = "application/json; charset=utf-8";
			}
			else
			{
				response.StatusCode = 404;
				body = Encoding.UTF8.GetBytes("Nothing at " + request.Url.PathAndQuery);
			}
			return body;
		}
	}
}
