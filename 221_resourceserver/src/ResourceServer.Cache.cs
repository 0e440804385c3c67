/*
 * Manages this server's one connection to a resource cache server and the per-request cache steps
 * that depend on it. ConnectToCache and DisconnectFromCache set and clear resourceCacheServerProxy
 * and cacheClientGuid. The other methods test that proxy field to decide whether the cache can be
 * used. CouldQueryCacheForAvailability gates a request, then AsyncQueryCacheForAvailability runs
 * on a query thread and marks the request either downloadable or ready for local packing before
 * requeueing it. AsyncDownloadFromCache reads the packed data from the cache shares, and
 * CanUploadToCache gates uploads by connection, extension and file size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using ResourceCacheServer;

namespace resourceserver
{
	/// <summary>
	/// The client side of the resource cache server named by [resource-cache] server.
	/// </summary>
	internal sealed partial class ResourceServer
	{
		/// <summary>
		/// Volatile because CacheConnectionState is read from other threads while ConnectToCache
		/// runs; while set, it reports InTransition regardless of the proxy field.
		/// </summary>
		private volatile bool cacheInTransition;

		/// <summary>
		/// In-transition wins over the proxy test, so callers never see Connected or Disconnected
		/// halfway through ConnectToCache.
		/// </summary>
		public ECacheConnectionState CacheConnectionState
		{
			get
			{
				if (cacheInTransition)
					return ECacheConnectionState.InTransition;
				return resourceCacheServerProxy != null ? ECacheConnectionState.Connected : ECacheConnectionState.Disconnected;
			}
		}

		/// <summary>
		/// Connects to the configured cache server. Without one configured there is nothing to
		/// connect to and no warning.
		/// </summary>
		private bool ConnectToCache(out string warning)
		{
			// Success and "no cache configured" both return true with a null warning, so the
			// constructor shows no dialog when the [resource-cache] server value is absent or
			// empty.
			warning = null;
			if (string.IsNullOrEmpty(settings.cacheHostname))
				return true;
			cacheInTransition = true;
			try
			{
				var proxy = new ResourceCacheServerProxy(settings.cacheHostname, ResourceCacheServerSettings.RemoteCallPort);
				var clientInfo = new ClientInfo
				{
					UserName = Environment.UserName,
					HostName = Environment.MachineName,
					ResourceSystemVersionMD5 = MD5.EmptyMD5,
					AdditionalInfo = new Dictionary<string, string>()
				};
				// A reply that carries an ErrorMessage is a failure: it returns false before the
				// guid or proxy field is stored, so the state stays Disconnected.
				ConnectInfo connectInfo = proxy.Connect(clientInfo);
				if (connectInfo.ErrorMessage != null)
				{
					warning = "Unable to connect to the resource cache server " + settings.cacheHostname + ": " + connectInfo.ErrorMessage;
					return false;
				}
				// The guid is stored before the proxy is published, so a query thread that sees a
				// non-null proxy also has the guid to pass with it.
				cacheClientGuid = connectInfo.ClientGuid;
				// When the cache server drops the link, this clears the field, so
				// CacheConnectionState turns Disconnected and later queries take the CacheError
				// path.
				proxy.ResourceDatabaseDisconnected += () => resourceCacheServerProxy = null;
				resourceCacheServerProxy = proxy;
				return true;
			}
			catch (Exception e)
			{
				warning = "Unable to connect to the resource cache server " + settings.cacheHostname + ": " + e.Message;
				return false;
			}
			finally
			{
				cacheInTransition = false;
			}
		}

		private void DisconnectFromCache()
		{
			// The field is cleared before Disconnect runs, so new queries and upload checks stop
			// using the proxy at once, even if Disconnect blocks or throws.
			var proxy = resourceCacheServerProxy;
			resourceCacheServerProxy = null;
			if (proxy == null)
				return;
			try
			{
				proxy.Disconnect(cacheClientGuid);
			}
			catch (Exception e)
			{
				TraceSink.TraceWarning(RESOURCE_SERVER_CHANNEL, "Disconnecting from the resource cache server failed: {0}", e.Message);
			}
			// The guid is reset even when Disconnect threw, since the proxy field is already gone.
			cacheClientGuid = Guid.Empty;
		}

		public void ToggleCacheConnection()
		{
			if (resourceCacheServerProxy != null)
			{
				DisconnectFromCache();
				return;
			}
			string warning;
			// Only a failed connect is traced; with no cache configured, ConnectToCache returns
			// true and the toggle does nothing.
			if (!ConnectToCache(out warning))
				TraceSink.TraceWarning(RESOURCE_SERVER_CHANNEL, warning);
		}

		private bool CouldQueryCacheForAvailability(BuildableResourceRequest request)
		{
			return resourceCacheServerProxy != null
				&& !settings.forbiddenCacheDownloadExtensions.Contains(request.resourceId.Extension);
		}

		/// <summary>
		/// Asks the cache on a query thread; an available result goes on to the download, anything
		/// else to local packing.
		/// </summary>
		private void AsyncQueryCacheForAvailability(BuildableResourceRequest request, List<ResourceVersionID> dependencies)
		{
			queryThreads.Queue(() =>
			{
				long start = Stopwatch.GetTimestamp();
				try
				{
					// A local copy, so a concurrent disconnect cannot null the field between the
					// test and Query; a null proxy throws into the catch and takes the CacheError
					// route.
					var proxy = resourceCacheServerProxy;
					if (proxy == null)
						throw new InvalidOperationException("not connected to the resource cache server");
					QueryResult result = proxy.Query(cacheClientGuid, new QueryInfo { ID = request.resourceId, PotentialDependencies = dependencies });
					// Elapsed time is in Stopwatch ticks, not milliseconds.
					cacheStats.OnSuccessfulQuery(Stopwatch.GetTimestamp() - start, result.outcome);
					if (result.outcome == QueryResult.Outcome.Available)
					{
						request.cacheServerInfo = result.QueryAvailableInfo;
						request.BuildState = BuildableResourceRequest.State.CouldBeDownladed;
					}
					else
					{
						// Any outcome other than Available is treated as a cache miss and sent to
						// local packing.
						request.cacheState = CacheState.NotInCache;
						request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
					}
				}
				catch (Exception e)
				{
					cacheStats.OnException(e);
					logger.Log(TraceMessage.TraceLevel.Warning, "[CACHE] Query for {0} failed: {1}", request.resourceId, e.Message);
					request.cacheState = CacheState.CacheError;
					request.BuildState = BuildableResourceRequest.State.ReadyForPacking;
				}
				// Both the success and the failure paths requeue the request, so it always moves
				// on with its new BuildState.
				EnqueueForProcessing(request);
			}, request.QueuesPriority);
		}

		/// <summary>
		/// Reads the cached data the query pointed at and writes the resource and its build info.
		/// </summary>
		private void AsyncDownloadFromCache(BuildableResourceRequest request, string localFileName, string localBuildInfoFileName, Action<bool, string, long, long> onCompletion)
		{
			long start = Stopwatch.GetTimestamp();
			try
			{
				// The cache server names the file relative to its shares, as the upload reaches them.
				byte[] bytes = File.ReadAllBytes(Path.Combine(settings.cacheShares, request.cacheServerInfo.FilePath));
				// A missing Resource or BuildInfo entry throws a KeyNotFoundException, which the
				// catch reports as a failed download.
				Dictionary<ResourceCacheServerData.ContentType, byte[]> data = ResourceCacheServerData.Deserialize(bytes);
				File.WriteAllBytes(localFileName, data[ResourceCacheServerData.ContentType.Resource]);
				File.WriteAllBytes(localBuildInfoFileName, data[ResourceCacheServerData.ContentType.BuildInfo]);
				// The last argument is the size of the serialized file read from the share, not
				// the size of the resource written.
				onCompletion(true, null, Stopwatch.GetTimestamp() - start, bytes.LongLength);
			}
			catch (Exception e)
			{
				onCompletion(false, "ResourceCacheServer error: " + e.Message, Stopwatch.GetTimestamp() - start, 0);
			}
		}

		private bool CanUploadToCache(BuildableResourceRequest request)
		{
			// No connection or a forbidden extension rules out an upload before the file is
			// touched.
			if (resourceCacheServerProxy == null || settings.forbiddenCacheUploadExtensions.Contains(request.resourceId.Extension))
				return false;
			var file = new FileInfo(request.FileName);
			// A missing file cannot be uploaded, and the size limit is inclusive: a file of
			// exactly cacheUploadMaxSize bytes passes.
			return file.Exists && file.Length <= settings.cacheUploadMaxSize;
		}

		/// <summary>
		/// Called when the packer has started on the request.
		/// </summary>
		private void PackResultHook(BuildableResourceRequest request, int packerProcessID)
		{
			logger.Log(TraceMessage.TraceLevel.Debug, "[STEP] Packer {0} started;{1}", packerProcessID, request);
		}
	}
}
