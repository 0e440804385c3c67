// Shared by the HTTP stand-ins (LoganServer, OnlineServer, BugTracker), each of which compiles this
// file in: `<program> [<prefix>] [<data folder>]` listens on the prefix (loopback) until Enter is
// pressed (or standard input ends) and answers each request with the body its handler gives, from
// the request, the unescaped path below the prefix split at '/', and the data folder.
using System;
using System.IO;
using System.Net;

namespace LoopbackHttp
{
	public static class LoopbackHttpServer
	{
		public static int Run(string[] args, string name, string defaultPrefix, string defaultDataFolderName,
			Func<HttpListenerContext, string[], string, byte[]> respond)
		{
			string prefix = args.Length > 0 ? args[0] : defaultPrefix;
			if (!prefix.EndsWith("/"))
			{
				prefix += "/";
			}
			string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, defaultDataFolderName);
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("{0} listening on {1}, data in {2}; press Enter to stop.", name, prefix, dataFolder);
			int prefixPathLength = new Uri(prefix).AbsolutePath.Length;
			AsyncCallback onRequest = null;
			onRequest = result =>
			{
				HttpListenerContext context;
				try
				{
					context = listener.EndGetContext(result);
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
				{
					return;
				}
				listener.BeginGetContext(onRequest, null);

				string path = context.Request.Url.AbsolutePath;
				string[] parts = Uri.UnescapeDataString(path.Substring(Math.Min(path.Length, prefixPathLength))).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				byte[] body = respond(context, parts, dataFolder);
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			};
			listener.BeginGetContext(onRequest, null);
			Console.ReadLine();
			listener.Close();
			return 0;
		}
	}
}
