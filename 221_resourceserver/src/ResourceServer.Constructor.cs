/*
 * Builds the ResourceServer. It creates the shared state, reads resource-config.ini and an
 * optional resourceserver.ini into settings, registers the remote calls clients use, sets up
 * resource protocols and build rules, and then connects to the resource cache. The order matters:
 * settings are read before the Logger and FileServer are made from them, and the file,
 * applications and project protocols are added before the configured protocol paths are converted.
 * Two early returns, a failed file server start and unloadable build rules, skip everything after
 * them, so isInitialized stays false and no MD5 cache thread or cache connection is started.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

using ResourceScanner2;

namespace resourceserver
{
	/// <summary>
	/// ResourceServer implements a central resource server that serves resources to remote clients. 
	/// It exposes functions that can be called by remote clients called remote function calls (RPC).
	/// </summary>
	internal sealed partial class ResourceServer : IResourceServer
	{
		/// <summary>
		/// Private, so instances can only be created from inside the class.
		/// </summary>
		private ResourceServer()
		{
			cacheClientGuid = Guid.Empty;
			congestionController = new CongestionController();
			// Six query threads against one download thread and one upload thread; the cache query
			// step gets the most parallelism.
			queryThreads = new PriorityAwareWorkerThreads("QueryThread", 6, true);
			downloadThreads = new PriorityAwareWorkerThreads("DownloadThread", 1, true);
			uploadThreads = new PriorityAwareWorkerThreads("UploadThread", 1, true);
			cacheStats = new CacheStats();
			settings = new Settings();
			changeMonitorIDManager = new IDMappingManager();
			listener = new ConnectionListener();
			delaySignalMonitorProcessor = new JobProcessor<DelayedSignalMonitor>(ExecuteJobHandler, "SignalMonitorJobProcessor");
			protocolWrapper = new ProtocolWrapper();
			resolver = new RuntimeResourceIDsResolver();

			// Empty delegates instead of null, so the notifiers in ResourceServer.Fields.cs can
			// call these without a null check before any handler is set.
			StartedUpdateJobDelegate = delegate
			{
			};
			EndingUpdateJobDelegate = delegate
			{
			};
			UpdateQueuedResourceCountDelegate = delegate
			{
			};
			UpdateStatusPresenter = delegate
			{
			};

			md5Cache = new ConcurrentDictionary<ResourceID, Lazy<MD5CacheInfo>>();
			lastCacheWriteTime = DateTime.MinValue;
			MD5CacheFileVersionLine = "Version;0";
			// Parses console user commands case-insensitively, ignoring pattern whitespace and
			// capturing only named groups. In order, it matches: resolve with a 16-character id
			// given bare or inside bars, or a bare barred id; hash, rebuild, break and clear with
			// an id; flushresolver; loglevel with a level; print with an optional state; cache
			// with a value; cachestats; and depgraph with a root id and a resource id. The build
			// branch comes last, and its bare-id form matches any non-empty input, so text that
			// fits no earlier branch is read as an id to build.
			userCommandsRegex = new Regex("\r\n\t\t\t#start of input string\r\n\t\t\t^\r\n\t\t\t\t(?<resolve>\r\n\t\t\t\t\t(resolve \\s (?<hex64>\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w) )\t\t#resolve 1234567890ABCDEF\r\n\t\t\t\t|\t(resolve \\s \\| (?<hex64>\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w) \\|)\t#resolve |1234567890ABCDEF|\r\n\t\t\t\t|\t(\\| (?<hex64>\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w\\w) \\|)\t\t\t\t#|1234567890ABCDEF|\r\n\t\t\t\t)\r\n\r\n\t\t\t|\t(?<hash>\r\n\t\t\t\t\thash \\s (?<id>.+)\t\t\t\t\t\t\t\t\t\t\t\t#hash [assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib\r\n\t\t\t\t)\r\n\t\t\t\t\r\n\t\t\t|\t(?<rebuild>\r\n\t\t\t\t\trebuild \\s (?<id>.+)\t\t\t\t\t\t\t\t\t\t\t#rebuild [assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib\r\n\t\t\t\t)\r\n\t\t\t\t\r\n\t\t\t|\t(?<break>\r\n\t\t\t\t\tbreak \\s (?<id>.+)\t\t\t\t\t\t\t\t\t\t\t\t#break [assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib\r\n\t\t\t\t)\r\n\t\t\t\t\r\n\t\t\t|\t(?<clear>\r\n\t\t\t\t\tclear \\s (?<id>.+)\t\t\t\t\t\t\t\t\t\t\t\t#clear [assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib\r\n\t\t\t\t)\r\n\t\t\t\t\r\n\t\t\t|\t(?<flush>\r\n\t\t\t\t\tflushresolver\t\t\t\t\t\t\t\t\t\t\t\t\t#flushresolver\r\n\t\t\t\t)\r\n\t\t\t\t\r\n\t\t\t|\t(?<loglevel>\r\n\t\t\t\t\tloglevel \\s (?<level>.+)\t\t\t\t\t\t\t\t\t\t#loglevel Information\r\n\t\t\t\t)\r\n\t\t\t\t\r\n\t\t\t|\t(?<print>\r\n\t\t\t\t\t(print \\s (?<state>.+) )\t\t\t\t\t\t\t\t\t\t#print QueryingCache\r\n\t\t\t\t|\t(print)\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t#print\r\n\t\t\t\t)\r\n\t\t\t\r\n\t\t\t|\t(?<cache>\r\n\t\t\t\t\tcache \\s (?<bool>.+)\t\t\t\t\t\t\t\t\t\t\t#cache false\r\n\t\t\t\t)\r\n\t\t\t\r\n\t\t\t|\t(?<cachestats>\r\n\t\t\t\t\tcachestats\t\t\t\t\t\t\t\t\t\t\t\t\t\t#cachestats\r\n\t\t\t\t)\r\n\r\n            |   (?<depgraph>\r\n                    depgraph \\s (?<rootid>.+) \\s (?<resid>.+)                       #depgraph [assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib assembly:/Materials/BasicMaterials/Basicmaterial.materialclass\r\n                )\r\n\t\t\t\r\n\t\t\t#this has to be the last line because it always matches\r\n\t\t\t|\t(?<build>\r\n\t\t\t\t\t(build \\s (?<id>.+) )\t\t\t\t\t\t\t\t\t\t\t#build [assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib\r\n\t\t\t\t|\t(?<id>.+)\t\t\t\t\t\t\t\t\t\t\t\t\t\t#[assembly:/scenes/l02d/l02d_main.entity].pc_resourcelib\t\t\t(match always)\r\n\t\t\t\t)\r\n\r\n\t\t\t\r\n\t\t\t#end of input string\r\n\t\t\t$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.IgnorePatternWhitespace);
			requests = new Dictionary<ResourceID, ResourceRequest>();
			requestsLock = new ReaderWriterLockSlim();
			workQueue = new ResourcePriorityQueue<long, BuildableResourceRequest>();
			// Starts with a count of zero, so waiters block until work is signalled, and allows up
			// to int.MaxValue pending signals.
			workSemaphore = new Semaphore(0, int.MaxValue);
			throttling = new ThrottleCounters();
			shutdownEvent = new ManualResetEvent(false);
			workerThreads = new List<Thread>();
			reloadMonitorsLock = new ReaderWriterLockSlim();
			reloadMappingManager = new IDMappingManager();
			reloadMonitors = new Dictionary<int, ResourceRequest>();
			monitoredRuntimeResourceIDs = new Dictionary<string, Dictionary<int, RuntimeResourceID>>();

			// The BuildManager singleton is given this server before the build rules are loaded
			// further down.
			BuildManager.Instance.ResourceServer = this;
			protocolManager = new ProtocolManager();
			InitializeThreadPool();

			string dirPrefix = G2Application.Instance.GetOption("application", "DerivedResourceDirectoryPrefix");
			// An unset or blank prefix is written back as "Head", so later readers of the option
			// see the same value that names DataFolder.
			if (StringUtil.IsNullOrWhiteSpace(dirPrefix))
			{
				G2Application.Instance.SetOption("application", "DerivedResourceDirectoryPrefix", "Head");
				dirPrefix = "Head";
			}

			DateTime dt;

			// Read the configuration file here
			{
				// The project path is stored with forward slashes and read back, so every later
				// path in this block is built from the normalized form.
				G2Application.Instance.SetOption("application", "PROJECT_PATH", ProjectPath.Path.Replace("\\", "/"));
				var projectPath = G2Application.Instance.GetOption("application", "PROJECT_PATH");

				try
				{
					var resourceConfigFile = Path.Combine(projectPath, "resource-config.ini");

					iniFile = new IniFile(resourceConfigFile);
					TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, "Loaded config from " + resourceConfigFile);

					// resourceserver.ini is resolved against the process's current directory; if
					// TryInclude returns false, it is skipped silently.
					var resourceServerConfigFile = Path.GetFullPath("resourceserver.ini");
					if (iniFile.TryInclude(resourceServerConfigFile))
					{
						TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, "Included config from " + resourceServerConfigFile);
					}
				}
				catch (IniFileException ex)
				{
					// Only a failure to open resource-config.ini is fatal; the wrapped exception
					// ends construction.
					throw new ApplicationException("Unable to open resource-config.ini. Check if the correct project is selected!", ex);
				}

				string RuntimeDirectory = Path.Combine(projectPath, "Runtime") + Path.DirectorySeparatorChar;
				EnsureDirectoryExists(RuntimeDirectory);

				resourceServerDataFolder = Path.Combine(projectPath, "ResourceServerData") + Path.DirectorySeparatorChar;
				EnsureDirectoryExists(resourceServerDataFolder);

				temporaryFilesFolder = Path.Combine(projectPath, "Temp") + Path.DirectorySeparatorChar;
				EnsureDirectoryExists(temporaryFilesFolder);

				DataFolder = Path.Combine(RuntimeDirectory, dirPrefix);
				TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, "Data Folder: {0}", DataFolder);
				if (!Directory.Exists(DataFolder))
				{
					Directory.CreateDirectory(DataFolder);
				}

				string runtimeResourceIDMapPath = RuntimeDirectory + "runtimeresourceids.gz";
				resolver.Init(runtimeResourceIDMapPath);

				// Each setting keeps its default from Settings when the key is missing, through
				// the null-coalescing fallback.
				settings.localPort = iniFile.GetValueInt("resource-server", "localPort") ?? settings.localPort;

				settings.fileServingPort = iniFile.GetValueInt("resource-server", "fileServingPort") ?? settings.fileServingPort;

				settings.enableCacheUpload = iniFile.GetValueBool("resource-server", "enableCacheUpload") ?? settings.enableCacheUpload;

				settings.cacheUploadMaxDependencies = iniFile.GetValueInt("resource-server", "cacheUploadMaxDependencies") ?? settings.cacheUploadMaxDependencies;

				settings.cacheUploadMaxSize = iniFile.GetValueInt("resource-server", "cacheUploadMaxSize") ?? settings.cacheUploadMaxSize;

				settings.enableCacheDownload = iniFile.GetValueBool("resource-server", "enableCacheDownload") ?? settings.enableCacheDownload;

				settings.numberOfWorkerThreads = iniFile.GetValueInt("resource-server", "numberOfWorkerThreads") ?? settings.numberOfWorkerThreads;
				// Clamped to the range from 1 to the processor count: 32 on an 8-core machine
				// becomes 8, and 0 or a negative value becomes 1.
				settings.numberOfWorkerThreads = Math.Min(Environment.ProcessorCount, settings.numberOfWorkerThreads);
				settings.numberOfWorkerThreads = Math.Max(1, settings.numberOfWorkerThreads);

				settings.breakOnErrors = iniFile.GetValueBool("resource-server", "breakOnErrors") ?? settings.breakOnErrors;

				settings.logFileLevel = iniFile.GetValueEnum<TraceMessage.TraceLevel>("resource-server", "logFileLevel") ?? settings.logFileLevel;

				settings.traceSinkLevel = iniFile.GetValueEnum<TraceMessage.TraceLevel>("resource-server", "traceSinkLevel") ?? settings.traceSinkLevel;

				settings.maxSimultaneousRequestsBeingPacked =
					iniFile.GetValueInt("resource-server", "maxSimultaneousRequestsBeingPacked") ?? settings.maxSimultaneousRequestsBeingPacked;
				// At least one request may be packed at a time, even if the configuration says 0;
				// the clamped value is then passed to the throttle counters.
				settings.maxSimultaneousRequestsBeingPacked = Math.Max(settings.maxSimultaneousRequestsBeingPacked, 1);
				throttling.SetMaxSimultaneousRequestsBeingPacked(settings.maxSimultaneousRequestsBeingPacked);

				// A comma list such as "a, ,b" is split with empty entries dropped,
				// whitespace-only entries filtered out and the rest trimmed, which yields "a" and
				// "b".
				CollectionUtil.AddRange(settings.forbiddenCacheDownloadExtensions, from s in (iniFile.GetValue("resource-server", "forbiddenCacheDownloadExtensions") ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) where !string.IsNullOrWhiteSpace(s) select s.Trim());
				CollectionUtil.AddRange(settings.forbiddenCacheUploadExtensions, from s in (iniFile.GetValue("resource-server", "forbiddenCacheUploadExtensions") ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) where !string.IsNullOrWhiteSpace(s) select s.Trim());

				{
					string cacheDownloadExclusions = iniFile.GetValue("resource-server", "cacheDownloadExclusions");
					if (!String.IsNullOrEmpty(cacheDownloadExclusions))
					{
						// Each comma-separated entry is trimmed before being added, so "x, y"
						// gives "x" and "y".
						foreach (string xclude in cacheDownloadExclusions.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
						{
							settings.cacheDownloadExclusions.Add(xclude.Trim());
						}
					}
				}

				OptionShowErrors = iniFile.GetValueBool("resource-server", "showErrors") ?? false;
				OptionFollowTail = iniFile.GetValueBool("resource-server", "followTail") ?? false;
				OptionSaveBounds = iniFile.GetValueBool("resource-server", "saveBounds") ?? true;

				ProcessPriorityClass processPriority = iniFile.GetValueEnum<ProcessPriorityClass>("resource-server", "processPriority") ?? ProcessPriorityClass.Normal;
				// Sets the priority of the whole process from the configuration, Normal by
				// default.
				System.Diagnostics.Process.GetCurrentProcess().PriorityClass = processPriority;

				// The logger is created only after the log levels above have been read into
				// settings.
				logger = new Logger(this, settings);

				fileServer = new FileServer();
				if (!fileServer.Initialize(settings.fileServingPort))
				{
					// Returning here leaves isInitialized false and skips the remote call
					// registration, protocols, build rules and cache connection below.
					return; // failed to initialize the file server
				}

				Singleton<RemoteCallManager>.Instance.SiteUnregistered += OnRemoteCallSiteUnregistered;
				Singleton<RemoteCallManager>.Instance.RegisterDirectHandler("LoadResource", LoadResourceDirectHandler, RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterDirectHandler("LoadMonitoredResource", LoadMonitoredResourceDirectHandler, RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("BeginMonitoring", new GenericDelegates.VoidFunc<int>(BeginMonitoring), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("ReleaseMonitoredResource", new GenericDelegates.VoidFunc<int>(ReleaseMonitoredResource), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RaiseResourcePriority", new GenericDelegates.VoidFunc<ResourceID, int>(RaiseResourcePriority), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				// LoadResources is the only call registered with the SERIAL policy; the others use
				// PARALLEL or INLINE.
				Singleton<RemoteCallManager>.Instance.RegisterFunction("LoadResources", new GenericDelegates.Func<List<LoadResourceResult>, List<ResourceID>, ResourceID>(LoadResources), "", RemoteCallManager.CallThreadPolicy.SERIAL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RegisterDynamicDependencies", new GenericDelegates.Func<bool, ResourceID, List<ResourceID>>(RegisterDynamicDependencies), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RegisterDynamicDependencyFiles", new GenericDelegates.Func<bool, ResourceID, List<string>>(RegisterDynamicDependencyFiles), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("CreateResource", new GenericDelegates.Func<string, ResourceID>(CreateResource), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("DeleteResource", new GenericDelegates.Func<bool, ResourceID>(DeleteResource), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("CreateDirectory", new GenericDelegates.Func<bool, ResourceID>(CreateDirectory), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceInfo", new GenericDelegates.Func<ResourceInfo, ResourceID>(GetResourceInfo), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceInfos", new GenericDelegates.Func<List<ResourceInfo>, List<ResourceID>>(GetResourceInfos), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("ConvertResourceIDToFilePath", new GenericDelegates.Func<string, ResourceID>(ConvertResourceIDToFilePath), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("ConvertFilePathToResourceID", new GenericDelegates.Func<ResourceID, string, string>(ConvertFilePathToResourceID), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceSourceControlStatus", new GenericDelegates.Func<ResourceSourceControlStatus, ResourceID>(GetResourceSourceControlStatus), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("AddResourceToSourceControl", new GenericDelegates.Func<bool, ResourceID>(AddResourceToSourceControl), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("CheckOut", new GenericDelegates.Func<bool, ResourceID, bool>(CheckOut), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetLatest", new GenericDelegates.Func<bool, ResourceID>(GetLatest), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("Revert", new GenericDelegates.Func<bool, ResourceID>(Revert), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RevertIfUnchanged", new GenericDelegates.Func<bool, ResourceID>(RevertIfUnchanged), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("Delete", new GenericDelegates.Func<bool, ResourceID>(Delete), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("Lock", new GenericDelegates.Func<bool, ResourceID>(Lock), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("Unlock", new GenericDelegates.Func<bool, ResourceID>(Unlock), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceIniFileValue", new GenericDelegates.Func<string, string, string>(GetResourceIniFileValue), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceChildren", new GenericDelegates.Func<List<ResourceID>, ResourceID>(GetResourceChildren), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetReferencedResources", new GenericDelegates.Func<List<ResourceID>, ResourceID>(GetReferencedResources), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetReferencingResources", new GenericDelegates.Func<List<ResourceID>, ResourceID>(GetReferencingResources), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceProperties", new GenericDelegates.Func<Dictionary<string, string>, ResourceID>(GetResourceProperties), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("AddChangeMonitor", new GenericDelegates.VoidFunc<int>(AddChangeMonitor), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RemoveChangeMonitor", new GenericDelegates.VoidFunc<int>(RemoveChangeMonitor), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetPackedResourceDependencies", new GenericDelegates.Func<List<string>, ResourceID>(GetPackedResourceDependencies), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				// The lambda reads the stats field when called, so it uses the Stats object
				// created further down, not the null value the field holds at this point.
				Singleton<RemoteCallManager>.Instance.RegisterFunction("ClearStats", new GenericDelegates.VoidFunc(delegate
				{
					stats.ClearStats();
				}), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("WriteStats", new GenericDelegates.VoidFunc<string>(delegate (string fileName1)
				{
					stats.WriteStats(fileName1);
				}), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("ResourceIDFromRuntimeResourceID", new GenericDelegates.Func<ResourceID, RuntimeResourceID>(ResourceIDFromRuntimeResourceID), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RuntimeResourceIDFromResourceID", new GenericDelegates.Func<RuntimeResourceID, ResourceID>(RuntimeResourceIDFromResourceID), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RecordForResolution", new GenericDelegates.VoidFunc<ResourceID>(RecordForResolution), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RecordManyForResolution", new GenericDelegates.VoidFunc<List<ResourceID>>(RecordManyForResolution), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				
				Singleton<RemoteCallManager>.Instance.RegisterDirectHandler("LoadRuntimeResource", LoadRuntimeResourceDirectHandler, RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterDirectHandler("LoadMonitoredRuntimeResource", LoadMonitoredRuntimeResourceDirectHandler, RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("RaiseRuntimeResourcePriority", new GenericDelegates.VoidFunc<RuntimeResourceID, int>(RaiseRuntimeResourcePriority), "", RemoteCallManager.CallThreadPolicy.PARALLEL);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("FlushRuntimeResourceIDsResolver", new GenericDelegates.Func<bool>(FlushRuntimeResourceIDsResolver), "", RemoteCallManager.CallThreadPolicy.PARALLEL);

				Singleton<RemoteCallManager>.Instance.RegisterFunction("OnResourceChange", new GenericDelegates.VoidFunc<int, int, ResourceID>(OnResourceScannerResourceChanged), "", RemoteCallManager.CallThreadPolicy.INLINE);
				Singleton<RemoteCallManager>.Instance.RegisterFunction("GetResourceMD5s", new GenericDelegates.Func<List<MD5>, List<ResourceID>>(GetResourceMD5s), "", RemoteCallManager.CallThreadPolicy.PARALLEL);

				// The file protocol has an empty root and no monitoring; applications is rooted at
				// the executable's directory with trailing separators removed, and project at the
				// project path, both monitored.
				AddProtocol("file", "", false);

				{
					string ptah = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

					AddProtocol("applications", ptah, true);
				}

				AddProtocol("project", projectPath, true);

				// Each key in [resource-protocols] names a protocol. Its value is a path,
				// optionally followed by comma-separated flags: for "project:/data, Monitor" the
				// path is "project:/data", and monitoring is on because one flag equals "monitor"
				// case-insensitively.
				foreach (string section in iniFile.GetKeys("resource-protocols"))
				{
					var path = iniFile.GetValue("resource-protocols", section);

					var parameters = path.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					path = parameters.First().Trim();

					bool monitor = false;

					for (int i = 1; i < parameters.Length; ++i)
					{
						string parameter = parameters[i].Trim().ToLower();

						if (parameter == "monitor")
						{
							monitor = true;
						}
					}

					// Macros are expanded before the path is turned into a ResourceID and
					// converted to a file path for the new protocol.
					path = ReplaceMacros(path);

					AddProtocol(section, ConvertResourceIDToFilePath(new ResourceID(path)), monitor);
				}

				dt = DateTime.Now;

				ResourceID BuildRulesFolder = new ResourceID("applications:/buildrules/foo.xml");

				// Only the directory part of the converted path is used; the file name serves just
				// to form a ResourceID inside the buildrules folder.
				var BuildRulesFolderPath = Path.GetDirectoryName(ConvertResourceIDToFilePath(BuildRulesFolder));
				var di = new DirectoryInfo(BuildRulesFolderPath);
				if (!di.Exists)
				{
					di.Create();
				}

				// A failure to load build rules ends construction here, before obsolete rule files
				// are deleted and before isInitialized is set.
				if (!BuildManager.Instance.LoadBuildRules(BuildRulesFile))
				{
					TraceSink.TraceError(RESOURCE_SERVER_CHANNEL, "Unable to load build rules from " + BuildRulesFile);

					return;
				}

				HashSet<string> currentBuildRuleFiles = new HashSet<string>();

				// File names of the loaded rules, compared by name only, decide which files in the
				// rules folder are kept.
				EnumerableUtil.ForEach(BuildManager.Instance.BuildRules, br => currentBuildRuleFiles.Add(Path.GetFileName(ConvertResourceIDToFilePath(br.ResourceID))));

				Func<FileInfo, bool> notContains = fi => !currentBuildRuleFiles.Contains(fi.Name);

				var obsoleteBuildRules = from fi in di.EnumerateFiles() where notContains(fi) select fi; 
				// Any file in the rules folder whose name matches no loaded rule is deleted.
				foreach (FileInfo fi in obsoleteBuildRules)
				{
					fi.Delete();
				}
			}

			TraceSink.TraceInfo(RESOURCE_SERVER_CHANNEL, "Loaded {0} build rules from {1} in {2}", BuildManager.Instance.BuildRules.Count(), BuildRulesFile, DateTime.Now - dt);

			// The queue size is two plus the number of non-reentrant packers; with 3 such packers
			// it is 5.
			requestsQueue = new ResourceRequestsQueue(2 + PersistentPackerManager.Instance.NonReentrantPackerCount);
			throttling.SetNRPPCount(PersistentPackerManager.Instance.NonReentrantPackerCount);

			settings.cacheHostname = iniFile.GetValue("resource-cache", "server");
			// With no shares value, the shares root defaults to the UNC root of the cache host,
			// for example \\host for a host named host; if no host is configured either, it
			// becomes just the two backslashes.
			settings.cacheShares = iniFile.GetValue("resource-cache", "shares") ?? "\\\\" + settings.cacheHostname;

			stats = new Stats(settings);
			stats.InitializeStats();

			// A background thread, so it does not keep the process alive at exit.
			Thread md5CacheReaderThread = new Thread(MD5CacheSerializationWorker) { IsBackground = true };
			md5CacheReaderThread.Start();
			string warning;
			// A failed connection only warns, without blocking, and startup continues with local
			// packing.
			if (!ConnectToCache(out warning))
			{
				Dialog.ShowWarningNonModal(warning + "\n\n" + "Your system will work but all resources will be packed locally which can be very slow.");
			}

			isInitialized = true;
		}
	}
}
