using System;
using System.Collections.Generic;

using RENNOTIX.Tools.Trace;

namespace resourceserver
{
	class Settings
	{
		// sent to clients
		public bool enableCacheUpload = false;
		public bool breakOnErrors = false;
		public string cacheHostname = null;
		/// <summary>
		/// Where the cache host's shares (its upload and data folders) are reached: \\&lt;cacheHostname&gt;
		/// unless resource-config.ini's [resource-cache] shares names a folder.
		/// </summary>
		public string cacheShares = null;
		/// <summary>
		/// Defaults to one per logical processor on the machine running the server.
		/// </summary>
		public int maxSimultaneousRequestsBeingPacked = Environment.ProcessorCount;
		
		public int numberOfWorkerThreads = Environment.ProcessorCount;
		public int cacheUploadMaxDependencies = 2000;
		/// <summary>
		/// The limit is given in bytes: 50 * 1024 * 1024 = 52,428,800.
		/// </summary>
		public int cacheUploadMaxSize = 50 * 1024 * 1024; // 50Mb
		
		public bool enableCacheDownload = true;
		
		// internals
		public string logFileName = "resourceserver.log";
		public TraceMessage.TraceLevel logFileLevel = TraceMessage.TraceLevel.Print;
		public TraceMessage.TraceLevel traceSinkLevel = TraceMessage.TraceLevel.Warning;
		
		public HashSet<string> forbiddenCacheDownloadExtensions = new HashSet<string>();
		public HashSet<string> forbiddenCacheUploadExtensions = new HashSet<string>();
		public List<string> cacheDownloadExclusions = new List<string>();
		
		public int localPort = 15123;
		/// <summary>
		/// This port must differ from localPort, because both are listening ports of the same
		/// server.
		/// </summary>
		public int fileServingPort = 15124;
	}
}
