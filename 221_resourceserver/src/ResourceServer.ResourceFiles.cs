/*
 * Handles the file side of the resource server: it starts and stops the server, launches the
 * ResourceScanner2 child process, and maps resource IDs to file paths. The scanner connects back
 * over a loopback socket and is registered as the remote site "ResourceScanner". The
 * source-control, children, reference and property queries turn an ID into a path or pass it on,
 * then call that site by name. A per-resource MD5 cache of lazily computed entries is cleared by
 * protocol change callbacks and rechecked against file last-write times. A background worker loads
 * that cache from gzip files, validates it and rewrites it at most once a minute.
 */
using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.Base.Win32;
using RENNOTIX.Tools.Build;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ResourceServerServices;
using RENNOTIX.Tools.Trace;
using resourceserver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using ResourceScanner2;

namespace resourceserver
{
    internal sealed partial class ResourceServer : IResourceServer
    {
        /// <summary>
        /// Matches by suffix on the whole ID string, ignoring case, so an exclusion of ".tmp"
        /// matches an ID ending in ".TMP"; with no exclusions configured nothing is excluded.
        /// </summary>
        private bool IsDownloadExcluded(ResourceID id)
        {
            return settings.cacheDownloadExclusions.Any((string exclusion) => id.ToString().EndsWith(exclusion, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Resolved once and then cached in buildRulesFile, so later option changes are not seen.
        /// An empty "BuildruleFile" option falls back to "buildrules.xml", and the result is always
        /// joined to PROJECT_PATH with "/". For example, PROJECT_PATH "P" gives "P/buildrules.xml".
        /// </summary>
        public string BuildRulesFile
        {
            get
            {
                if (buildRulesFile != null) return buildRulesFile;
                buildRulesFile = G2Application.Instance.GetOption("application", "BuildruleFile");
                if (buildRulesFile == "")
                {
                    buildRulesFile = "buildrules.xml";
                }
                buildRulesFile = G2Application.Instance.GetOption("application", "PROJECT_PATH") + "/" + buildRulesFile;
                return buildRulesFile;
            }
        }

        /// <summary>
        /// Runs when a remote site goes away. It frees that site's monitored resources, then drops
        /// every global change-monitor ID the site owned, under the same lock used by
        /// AddChangeMonitor and RemoveChangeMonitor.
        /// </summary>
        private void OnRemoteCallSiteUnregistered(string siteName)
        {
            ReleaseMonitoredResources(siteName);
            lock (changeMonitorIDManager)
            {
                var monitorIDs = changeMonitorIDManager.GetGlobalIDs(siteName);
                foreach (int monitorID in monitorIDs)
                    changeMonitorIDManager.RemoveGlobalID(monitorID);
            }
        }

        /// <summary>
        /// Event callback on protocol modifications. Invalidates the cached MD5 and marks a tracked runtime resource out of date.
        /// </summary>
        /// <param name="change">Change that happened for the resource, or children of resource</param>
        /// <param name="id">Resource identifer for the resource changed, or parent of resource changed</param>
        /// <param name="isDirectory">If resource changed is a directory, useful for directory change events.</param>
        private void ProtocolChangeCallback(FileSystemChangeType change, ResourceID id, bool isDirectory)
        {
            // The MD5 is dropped before the request lookup, so any changed resource loses its
            // cached hash even when no runtime request tracks it; the next GetResourceMD5
            // recomputes it.
            InvalidateMD5CacheEntry(id);

            ResourceRequest runtimeRes;
            using (requestsLock.ReadLock())
            {
                // Only tracked, non-buildable requests go on; buildable requests return after the
                // MD5 is cleared.
                if (!requests.TryGetValue(id, out runtimeRes)) return;

                if (runtimeRes is BuildableResourceRequest) return;
            }
            // The ID is queued for the delayed signal processor before the request is marked out
            // of date.
            lock (signalMonitorDelayedResourcesLock)
            {
                signalMonitorDelayedResources.Add(id);
            }
            runtimeRes.MakeOutOfDate(this);
        }

        /// <summary>
        /// Registers the protocol with both the local wrapper and the process-wide ProtocolManager.
        /// Only when monitoring is on does it attach ProtocolChangeCallback, at the protocol root
        /// "name:/", so changes anywhere under that root reach the callback.
        /// </summary>
        private void AddProtocol(String protocolName, String basePath, bool enableMonitoring)
        {
            protocolWrapper.AddProtocol(protocolName, basePath, enableMonitoring);
            ProtocolHandler protocolHandler = DisposableSingleton<ProtocolManager>.Instance.AddProtocol(protocolName, basePath, enableMonitoring);
            if (!enableMonitoring)
                return;

            ResourceID protocolID = new ResourceID(protocolName + ":/");
            protocolHandler.AddProtocolResourceMonitor(protocolID, ProtocolChangeCallback);
        }

        private void StartResourceScanner()
        {
            // Port 0 lets the OS choose a free loopback port, and the backlog of 1 fits the single
            // scanner connection. The socket listens before the scanner is spawned, so the port
            // already accepts connections when the child starts.
            Socket listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listenSocket.Bind(new System.Net.IPEndPoint(IPAddress.Loopback, 0));
            listenSocket.Listen(1);
            int port = ((IPEndPoint)listenSocket.LocalEndPoint).Port;
            // discoveryToScanTime is passed to the scanner only when the ini value is non-empty.
            String discoveryToScanTime = iniFile.GetValue("resource-server", "discoveryToScanTime");

            var sb = new StringBuilder();

            sb.Append("-ao CON_PORT " + port.ToString(CultureInfo.InvariantCulture));
            sb.Append(String.Format(" -ao BUILD_RULES \"{0}\"", BuildRulesFile));
            sb.Append(String.Format(" -ao ProjectPath \"{0}\"", ProjectPath.Path));
            if (!String.IsNullOrEmpty(discoveryToScanTime))
            {
                sb.Append(String.Format(" -ao discoveryToScanTime \"{0}\"", discoveryToScanTime));
            }
            String cmdLine = sb.ToString();
            String scannerExe = Path.Combine(BuildPath.Path, "ResourceScanner2.exe");
            new ProcessSpawner(scannerExe)
                .CommandLine(cmdLine)
                .NoWindow()
                .Spawn();
            ServerConnection serverConnection = new ServerConnection(listenSocket);
            // Blocks until the spawned scanner connects back on the port given in CON_PORT.
            Connection scannerServer = serverConnection.Accept();

            try
            {
                // The name "ResourceScanner" must match the site name used by ResourceScannerCall
                // and ResourceScannerCallNoReturn.
                Singleton<RemoteCallManager>.Instance.RegisterIncomingRemoteSite(scannerServer, "ResourceScanner");
            }
            catch (RemoteCallException e)
            {
                throw new System.ApplicationException(String.Format("Failed to connect to resource-scanner: {0}", e.Message), e);
            }

            // Asks the scanner to start change monitoring with ID 0, which needs the registration
            // above to have succeeded.
            ResourceScannerCallNoReturn("AddChangeMonitor", 0);
        }
        /// <summary>
        /// Order matters: the listener comes first, then the scanner, which the remote calls and
        /// change monitoring need. Packers, the delayed signal processor and the worker threads
        /// start after that. A listen failure is only reported through the debug assert, and
        /// startup goes on.
        /// </summary>
        public void Start()
        {
            string error;
            bool success = this.listener.Start(settings.localPort, out error);
            G2Debug.Assert(success, $"Resource Server, failed to start listening on port {settings.localPort} due to error:\n{error}\nTry running the KillAll script!");
            StartResourceScanner();
            BuildManager.Instance.StartAllPersistantPackers();
            delaySignalMonitorProcessor.Start();
            StartWorkerThreads();
        }

        /// <summary>
        /// Shuts down in roughly reverse dependency order. The protocol manager is disposed and
        /// nulled last, after the resolver and packers that may still use protocols.
        /// </summary>
        public void Stop()
        {
            DisconnectFromCache();
            listener.Stop();
            delaySignalMonitorProcessor.Stop();
            resolver.Shutdown();
            BuildManager.Instance.StopAllPersistantPackers();
            DisposableUtil.DisposeAndNull(ref protocolManager);
        }

        public Boolean IsRunning()
        {
            return listener.IsRunning();
        }

        /// <summary>
        /// Expands "$(KEY)" to the "application" option KEY, turns "$$" or a trailing "$" into "$",
        /// and keeps "$x" as written. For example, "a$(R)/b" with R="c" gives "ac/b". An unclosed
        /// "$(abc" takes the rest of the string as the key.
        /// </summary>
        private static String ReplaceMacros(String sString)
        {
            String sResoved = "";

            for (int i = 0, c = sString.Length; i < c; i++)
            {
                if (sString[i] == '$')
                {
                    i++;
                    if (i >= c || sString[i] == '$')
                    {
                        sResoved += "$";
                    }
                    else if (sString[i] == '(')
                    {
                        i++;
                        String key = "";
                        // Stops on ')' without consuming it; the outer loop's i++ then steps past
                        // the ')'.
                        for (; i < c && sString[i] != ')'; i++)
                        {
                            key += sString[i];
                        }
                        String val = G2Application.Instance.GetOption("application", key);
                        sResoved += val;
                    }
                    else
                    {
                        sResoved += "$";
                        sResoved += sString[i];
                    }
                }
                else
                {
                    sResoved += sString[i];
                }
            }

            return sResoved;
        }

        /// <summary>
        /// The returned stream is open for reading and must be disposed by the caller; a missing
        /// build info file surfaces as the FileStream exception.
        /// </summary>
        public Stream LoadBuildInfo(ResourceID id)
        {
            String infoPath = protocolWrapper.ConvertResourceIDToFilePath(id.CreateBuildInfoResourceID());
            return new FileStream(infoPath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Fixed marker string used for a path that cannot be resolved.
        /// </summary>
        public static String GetInvalidPath()
        {
            return "[invalid-path]";
        }

        /// <summary>
        /// This method is used to invalidate a resourceID when it is changed
        /// </summary>
        public void InvalidateMD5CacheEntry(ResourceID resourceID)
        {
            Lazy<MD5CacheInfo> oldValue;
            // Any old entry is discarded.
            md5Cache.TryRemove(resourceID, out oldValue);
        }

        /// <summary>
        /// A missing entry gets a Lazy that hashes the file. An existing entry is replaced by a
        /// Lazy that wraps the old one and revalidates it, so work is deferred until .Value.
        /// Validated entries come back unchanged at the cost of one new wrapper per call.
        /// </summary>
        public MD5 GetResourceMD5(ResourceID resourceID)
        {
            MD5CacheInfo md5Info = md5Cache.AddOrUpdate(resourceID,
                (ResourceID keyToAdd) => new Lazy<MD5CacheInfo>(() => CalculateMD5CacheInfoAsync(keyToAdd)),
                (ResourceID keyToUpdate, Lazy<MD5CacheInfo> oldValue) => new Lazy<MD5CacheInfo>(() => UpdateMD5CacheInfoAsync(keyToUpdate, oldValue)))
            .Value;
            return md5Info.MD5;
        }

        /// <summary>
        /// Method used to generate a new MD5 from the given ResourceID
        /// </summary>
        private MD5CacheInfo CalculateMD5CacheInfoAsync(ResourceID resourceID)
        {
            // An unmapped ID or a missing file yields MD5CacheInfo.Empty rather than an exception.
            var path = protocolWrapper.ConvertResourceIDToFilePath(resourceID);
            if (string.IsNullOrEmpty(path)) return MD5CacheInfo.Empty;

            WIN32_FIND_DATA findData = new WIN32_FIND_DATA();
            // The find call serves both as an existence check and as the source of the last-write
            // time stored with the hash.
            using (SafeFindHandle findHandle = Win32.FindFirstFileEx(path, FINDEX_INFO_LEVELS.FindExInfoBasic, ref findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, 0)) //NOTE: we don't care if it's a directory, just want to return.
            {
                if (findHandle.IsInvalid) return MD5CacheInfo.Empty;
            }
            try
            {
                using (Stream stream = File.OpenRead(path))
                {
                    var md5 = MD5.FromStream(stream);
                    return new MD5CacheInfo()
                    {
                        MD5 = md5,
                        Timestamp = findData.GetLastWriteTimeAsLong(),
                        Validated = true
                    };
                }
            }
            catch (IOException ex)
            {
                TraceSink.TraceError(RESOURCE_SERVER_CHANNEL, "Exception in CalculateResourceMD5Async for resource {0}: {1}", resourceID, ex);
            }

            return MD5CacheInfo.Empty;
        }

        private MD5CacheInfo UpdateMD5CacheInfoAsync(ResourceID resourceID, Lazy<MD5CacheInfo> currentValue)
        {
            // Forcing the old Lazy may itself hash the file when the wrapped entry was never
            // evaluated.
            var md5Info = currentValue.Value;
            if (md5Info.Validated) return md5Info;

            var path = protocolWrapper.ConvertResourceIDToFilePath(resourceID);
            if (string.IsNullOrEmpty(path)) return MD5CacheInfo.Empty;

            WIN32_FIND_DATA findData = new WIN32_FIND_DATA();
            using (SafeFindHandle findHandle = Win32.FindFirstFileEx(path, FINDEX_INFO_LEVELS.FindExInfoBasic, ref findData, FINDEX_SEARCH_OPS.FindExSearchNameMatch, IntPtr.Zero, 0)) //NOTE: we don't care if it's a directory, just want to return.
            {
                // A changed last-write time or a vanished file means the stored hash can't be
                // trusted, so it is recomputed. An equal time, as for an entry loaded from disk
                // whose file is untouched, reuses the stored MD5 without reading the file.
                if (findHandle.IsInvalid || findData.GetLastWriteTimeAsLong() != md5Info.Timestamp)
                {
                    return CalculateMD5CacheInfoAsync(resourceID);
                }

                G2Debug.Assert(md5Info.MD5 != MD5.EmptyMD5);

                md5Info.Validated = true;
                return md5Info;
            }
        }

        /// <summary>
        /// Expects a gzip text file with the version line first, then one "id;md5;time" entry per
        /// line. Entries are stored unvalidated, so each must pass the timestamp check before use.
        /// A later file overwrites earlier entries for the same ID.
        /// </summary>
        private void ReadMD5CacheFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName)) return;

                using (FileStream s = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (GZipStream zs = new GZipStream(s, CompressionMode.Decompress))
                using (StreamReader sr = new StreamReader(zs))
                {
                    string line = sr.ReadLine();
                    if (line != MD5CacheFileVersionLine)
                    {
                        TraceSink.TraceError(RESOURCE_SERVER_CHANNEL, "Unsupported version '{0}' in MD5 cache file '{1}'", line, fileName);
                        return;
                    }

                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] parts = line.Split(';');
                        // A malformed line ends reading but keeps the entries already loaded.
                        if (parts.Length != 3)
                        {
                            TraceSink.TraceError(RESOURCE_SERVER_CHANNEL, "Invalid entry in md5cache: {0}", line);
                            return;
                        }

                        ResourceID id = new ResourceID(parts[0]);
                        MD5 md5 = MD5.FromCompactStringRepresentation(parts[1]);
                        long time = long.Parse(parts[2]);
                        md5Cache[id] = new Lazy<MD5CacheInfo>(() =>
                        new MD5CacheInfo()
                        {
                            MD5 = md5,
                            Timestamp = time,
                            Validated = false
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as bad gzip data, a parse error or a bad version,
                // deletes the whole file so the next run starts without it.
                TraceSink.TraceWarning(RESOURCE_SERVER_CHANNEL, "MD5 cache in {0} is corrupted:\n{1}\nDeleting cached file...", fileName, ex.Message);
                File.Delete(fileName);
            }
        }
        /// <summary>
        /// Runs without returning. It loads both cache files, validates every loaded entry, and
        /// then writes the cache back at most once per minute for the life of the process.
        /// </summary>
        private void MD5CacheSerializationWorker()
        {
            TimeSpan MinIntervalBetweenWrites = TimeSpan.FromMinutes(1);

            string legacyCacheFileName = Path.Combine(this.DataFolder, "derived_md5cache.gz"); // local cache
            string serverCacheFileName = Path.Combine(resourceServerDataFolder, "md5cache.gz");  // server upstream cache

            DateTime now = DateTime.Now;
            ReadMD5CacheFile(legacyCacheFileName);
            ReadMD5CacheFile(serverCacheFileName);
            logger.Log(TraceMessage.TraceLevel.Information, "Read info on {0} resources from persisted MD5 cache in {1}", md5Cache.Count, DateTime.Now - now);
            now = DateTime.Now;


            // Repeats full passes until one finds no unvalidated entry, because entries can be
            // replaced while the dictionary is being enumerated.
            bool workToDo;
            do
            {
                workToDo = false;
                foreach (var entry in md5Cache)
                {
                    MD5CacheInfo info = entry.Value.Value; // evaluate the lazy value
                    if (!info.Validated)
                    {
                        GetResourceMD5(entry.Key); // to validate the status, we need to read the files derived and source files to resolve any contention due to multiple writers from both source and derived
                        workToDo = true;

                        // While client requests are still pending, validation yields 10 ms per
                        // entry so it does not starve request handling.
                        if (resourceRequestsReceived > resourceRequestsProcessed) Thread.Sleep(10);
                    }
                }
            } while (workToDo);

            G2Debug.Assert(md5Cache.Count(entry => !entry.Value.Value.Validated) == 0);

            logger.Log(TraceMessage.TraceLevel.Information, "Validated all {0} entries in MD5 cache in {1}", md5Cache.Count, DateTime.Now - now);
            lastCacheWriteTime = DateTime.Now;

            while (true)
            {
                TimeSpan elapsedSinceLastWrite = DateTime.Now - lastCacheWriteTime;
                // Throttles writes: if the last write finished 20 seconds ago, it sleeps the
                // remaining 40 seconds.
                if (elapsedSinceLastWrite < MinIntervalBetweenWrites)
                {
                    Thread.Sleep(MinIntervalBetweenWrites - elapsedSinceLastWrite);
                }

                now = DateTime.Now;

                StringBuilder derivedCacheData = new StringBuilder();
                StringBuilder serverCacheData = new StringBuilder();

                derivedCacheData.AppendLine(MD5CacheFileVersionLine);
                serverCacheData.AppendLine(MD5CacheFileVersionLine);

                foreach (var entry in md5Cache)
                {
                    var id = entry.Key;
                    var md5 = entry.Value.Value; // Evaluate the lazy value
                    G2Debug.Assert(md5.Validated);

                    // Empty MD5s, from missing or unreadable files, are never persisted.
                    if (md5.MD5 == MD5.EmptyMD5) continue;

                    // Derived IDs and IDs of any protocol other than "assembly" go into
                    // serverCacheData; only non-derived "assembly" IDs go into derivedCacheData.
                    StringBuilder targetData = id.IsDerived || id.ProtocolName != "assembly" ? serverCacheData : derivedCacheData;

                    targetData.AppendLine($"{id};{md5.MD5.CompactStringRepresentation()};{md5.Timestamp}");
                }

                // Ideally we would have machine and process guard against multiple users writing to the file same into the network path, for ease of maintenance, we'll just do a the try/catch below.

                try
                {
                    // Both files are written through one FileTransaction.
                    using (FileTransaction transaction = new FileTransaction("MD5CacheSerializationWorker"))
                    {
                        using (FileStream s = transaction.CreateFileStream(legacyCacheFileName, FileMode.Create, FileAccess.Write))
                        using (GZipStream zs = new GZipStream(s, CompressionMode.Compress))
                        using (var sw = new StreamWriter(zs))
                        {
                            sw.Write(serverCacheData.ToString());
                        }

                        using (FileStream s = transaction.CreateFileStream(serverCacheFileName, FileMode.Create, FileAccess.Write))
                        using (GZipStream zs = new GZipStream(s, CompressionMode.Compress))
                        using (var sw = new StreamWriter(zs))
                        {
                            sw.Write(derivedCacheData.ToString());
                        }
                    }
                    logger.Log(TraceMessage.TraceLevel.Information, "Saved MD5 of {0} resources to persisted cache files in {1}", md5Cache.Count, DateTime.Now - now);
                }
                catch (Exception ex)
                {
                    logger.Log(TraceMessage.TraceLevel.Warning, "Exception thrown by MD5 cache serialization: {0}", ex.Message);
                }
                finally
                {
                    // Set even after a failed write, so a failure is retried a minute later
                    // instead of in a tight loop.
                    lastCacheWriteTime = DateTime.Now;
                }
            }
        }

        private String CreateResource(ResourceID id)
        {
            return this.protocolWrapper.CreateResource(id);
        }
        private Boolean DeleteResource(ResourceID id)
        {
            return this.protocolWrapper.DeleteResource(id);
        }
        private Boolean CreateDirectory(ResourceID id)
        {
            return this.protocolWrapper.CreateDirectory(id);
        }

        public bool DoesResourceExist(ResourceID id)
        {
            var path = protocolWrapper.ConvertResourceIDToFilePath(id);
            // File.Exists is false for directories, so a directory ID reports as not existing.
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        private ResourceInfo GetResourceInfo(ResourceID id)
        {
            return this.protocolWrapper.GetResourceInfo(id);
        }

        private List<ResourceInfo> GetResourceInfos(List<ResourceID> ids)
        {
            return ids.Select(id => this.protocolWrapper.GetResourceInfo(id)).ToList();
        }
        
        public String ConvertResourceIDToFilePath(ResourceID id)
        {
            return this.protocolWrapper.ConvertResourceIDToFilePath(id);
        }

        /// <summary>
        /// An empty path or an unconvertible path both give a default ResourceID instead of null,
        /// and only the empty case is traced.
        /// </summary>
        private static ResourceID ConvertFilePathToResourceID(String filePath, String desiredProtocol)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                TraceSink.TraceError(RESOURCE_SERVER_CHANNEL, "empty arguments in call to ConvertFilePathToResourceID");
                return new ResourceID();
            }

            ResourceID retVal = DisposableSingleton<ProtocolManager>.Instance.ConvertFilePathToResourceID(filePath, desiredProtocol);
            if (retVal == null)
                return new ResourceID();

            return retVal;
        }

        /// <summary>
        /// These source-control helpers all turn the ID into a local file path and pass it to the
        /// scanner process, then cast the remote result to the expected type.
        /// </summary>
        private ResourceSourceControlStatus GetResourceSourceControlStatus(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (ResourceSourceControlStatus)ResourceScannerCall("GetResourceSourceControlStatus", filePath);
        }

        private Boolean AddResourceToSourceControl(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("AddResourceToSourceControl", filePath);
        }

        private Boolean CheckOut(ResourceID id, Boolean failIfNotLatest)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("CheckOut", filePath, failIfNotLatest);
        }

        private Boolean GetLatest(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("GetLatest", filePath);
        }

        private Boolean Revert(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("Revert", filePath);
        }

        private Boolean RevertIfUnchanged(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("RevertIfUnchanged", filePath);
        }

        private Boolean Delete(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("Delete", filePath);
        }

        private Boolean Lock(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("Lock", filePath);
        }

        private Boolean Unlock(ResourceID id)
        {
            String filePath = this.protocolWrapper.ConvertResourceIDToFilePath(id);
            return (Boolean)ResourceScannerCall("Unlock", filePath);
        }

        private String GetResourceIniFileValue(String category, String name)
        {
            // A missing ini value comes back as an empty string rather than null.
            return this.iniFile.GetValue(category, name) ?? "";
        }

        private Boolean FlushRuntimeResourceIDsResolver()
        {
            // Always reports success; the flush itself returns nothing.
            this.resolver.Flush();
            return true;
        }

        public List<MD5> GetResourceMD5s(List<ResourceID> resources)
        {
            // Results keep the input order, and each entry goes through the same cache path as a
            // single GetResourceMD5 call.
            return resources.Select(this.GetResourceMD5).ToList();
        }

        private String GetTemporaryFileName()
        {
            // A new GUID per call gives a unique name inside temporaryFilesFolder.
            return Path.Combine(this.temporaryFilesFolder, Guid.NewGuid().ToString()) + ".temp";
        }

        private void EnsureDirectoryExists(String directory)
        {
            // Directory.CreateDirectory also creates missing parent directories.
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Synchronous call into the scanner site registered in StartResourceScanner; it fails if
        /// that registration has not happened.
        /// </summary>
        private static object ResourceScannerCall(String functionName, params object[] args)
        {
            return Singleton<RemoteCallManager>.Instance.Call("ResourceScanner", functionName, args);
        }

        private static void ResourceScannerCallNoReturn(String functionName, params object[] args)
        {
            Singleton<RemoteCallManager>.Instance.CallNoReturn("ResourceScanner", functionName, args);
        }

        private List<ResourceID> GetResourceChildren(ResourceID id)
        {
            return (List<ResourceID>)ResourceScannerCall("GetResourceChildren", id);
        }

        private List<ResourceID> GetReferencedResources(ResourceID id)
        {
            return (List<ResourceID>)ResourceScannerCall("GetReferencedResources", id);
        }

        private List<ResourceID> GetReferencingResources(ResourceID id)
        {
            return (List<ResourceID>)ResourceScannerCall("GetReferencingResources", id);
        }

        private Dictionary<String, String> GetResourceProperties(ResourceID id)
        {
            return (Dictionary<String, String>)ResourceScannerCall("GetResourceProperties", id);
        }

        /// <summary>
        /// The site list is copied under the lock and the remote calls run outside it, so a slow
        /// site does not block monitor changes. Every site gets the change with 0 as the monitor
        /// ID.
        /// </summary>
        private void OnResourceScannerResourceChanged(int monitorID, int change, ResourceID resource)
        {
            List<String> siteList;
            lock (changeMonitorIDManager)
            {
                siteList = this.changeMonitorIDManager.GetAllSites();
            }
            foreach (String site in siteList)
            {
                Singleton<RemoteCallManager>.Instance.CallNoReturn(site, "OnResourceChange", 0, change, resource);
            }
        }

        /// <summary>
        /// Maps the calling site's own monitorID to a global ID kept in changeMonitorIDManager.
        /// </summary>
        private void AddChangeMonitor(int monitorID)
        {
            lock (changeMonitorIDManager)
            {
                String site = RemoteCallManager.GetCallingSiteName();
                this.changeMonitorIDManager.CreateGlobalID(site, monitorID);
            }
        }

        private void RemoveChangeMonitor(int monitorID)
        {
            String site = RemoteCallManager.GetCallingSiteName();
            int globalMonitorID;
            lock (changeMonitorIDManager)
            {
                // GetGlobalID returns -1 for an unknown pair, and the local ID is removed whether
                // or not it existed.
                globalMonitorID = changeMonitorIDManager.GetGlobalID(site, monitorID);
                changeMonitorIDManager.RemoveLocalID(site, monitorID);
            }
            if (globalMonitorID == -1)
            {
                TraceSink.TraceError(RESOURCE_SERVER_CHANNEL, $"RemoveChangeMonitor: Change monitor '{monitorID}' does not exist for site '{site}'");
            }
        }

        /// <summary>
        /// Returns one string per build-info dependency as "s id md5" or "d id md5", with static
        /// dependencies first and then ordered by ID. For example, static B, dynamic A and static A
        /// give "s A", "s B", "d A". Without a build rule or build info the list is empty.
        /// </summary>
        private List<String> GetPackedResourceDependencies(ResourceID id)
        {
            List<String> retVal = new List<String>();
            BuildRuleBase rule = BuildManager.Instance.GetBuildRuleFromTarget(id);
            if (rule == null)
                return retVal;
            List<ResourceID> staticDeps = rule.GetStaticDependencies(id);
            List<PackedDependencyInfo> deps = new List<PackedDependencyInfo>();

            // Reads the build info synchronously by blocking on .Result.
            var buildInfo = BuildInfo.FromFileAsync(protocolWrapper.ConvertResourceIDToFilePath(id.CreateBuildInfoResourceID())).Result;
            if (buildInfo == null)
                return retVal;
            foreach (ResourceVersionID dep in buildInfo.Dependencies)
            {
                deps.Add(new PackedDependencyInfo()
                {
                    isStatic = staticDeps.Contains(dep.ID),
                    id = dep.ID,
                    md5 = dep.MD5.CompactStringRepresentation()
                });

            }
            deps.Sort(delegate (PackedDependencyInfo a, PackedDependencyInfo b)
            {
                if (a.isStatic == b.isStatic)
                    return a.id.CompareTo(b.id);
                if (a.isStatic)
                    return -1;
                return 1;
            });
            foreach (PackedDependencyInfo dep in deps)
            {
                retVal.Add($"{(dep.isStatic ? "s" : "d")} {dep.id} {dep.md5}");
            }
            return retVal;
        }
    }
}
