/*
 * Acts as this process's client of a resource server. It loads, creates, deletes and inspects
 * resources. Outside a packer, plain (non-derived) resources resolve straight to files on disk.
 * Derived resources, and loads made in a packer, go to the server by remote call. The private
 * constructor connects on a pool thread, starting the server if allowed; until that work ends,
 * BeginCall and CallNoReturn queue their requests, Call and CallAsync block on
 * connectionCompleteEvent, and the queues are flushed once under connectionCompleteLockObj.
 * Monitor IDs from one shared counter key the reload and change handler tables, which the server's
 * OnResourceChange and OnResourceNeedsReload callbacks fan out to, and a disconnect unregisters
 * both callbacks and raises ResourceDatabaseDisconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
	/// <summary>
	/// Reached through Instance; the private constructor records the creating thread as mainThread,
	/// which Call and CallAsync compare against.
	/// </summary>
	public sealed class ResourceDatabase : Singleton<ResourceDatabase>
	{
		/// <summary>
		/// For a plain resource outside a packer it is invoked synchronously with monitor -1 and
		/// empty messages; otherwise it runs from the remote-call completion, with a null path when
		/// the call failed or the server returned "[invalid-path]".
		/// </summary>
		public delegate void ResourceLoadedCallback( ResourceLoadedCallbackInfo info );
		/// <summary>
		/// Called by OnResourceNeedsReloaded with the resource and the monitor ID it was stored
		/// under in BeginMonitoring.
		/// </summary>
		public delegate void ResourceReloadHandler( ResourceID id, int monitorID );

		/// <summary>
		/// Read only by the constructor's pool-thread work through DefaultConnectBehavior, so
		/// changing that field later does not alter an existing connection.
		/// </summary>
		public enum ConnectBehavior
		{
			/// <summary>
			/// Tries the server once; if that fails the database reports itself disconnected
			/// instead of starting a server.
			/// </summary>
			ConnectToExisting,
			/// <summary>
			/// Starts resourceserver.exe when the first connect fails and retries until
			/// CreationTimeoutMS has passed.
			/// </summary>
			SpawnIfNeeded,
			/// <summary>
			/// For programs that hold their own connection to the resource server, registered as
			/// the site "ResourceServer": the database opens none and calls over that site.
			/// </summary>
			OnlyAcceptIncomingConnections,
			/// <summary>
			/// An alias has the same value as the member it names, so a comparison against
			/// OnlyAcceptIncomingConnections or ConnectToExisting also matches Immediate or Create.
			/// </summary>
			Immediate = OnlyAcceptIncomingConnections,
			Create = ConnectToExisting
		}

		public static ConnectBehavior DefaultConnectBehavior = ConnectBehavior.SpawnIfNeeded;

		/// <summary>
		/// Sets the calling thread's ancestor for the span of a using block and restores the
		/// previous one on Dispose, so scopes nest; because the field is per thread, Dispose must
		/// run on the thread that created the registrar.
		/// </summary>
		public class PerThreadAncestorRegistrar : IDisposable
		{
			private readonly ResourceID prevAncestor;

			public PerThreadAncestorRegistrar( ResourceID threadArg )
			{
				G2Debug.Assert( G2Application.Instance.IsPacker );
				prevAncestor = GetPerThreadAncestor();
				SetPerThreadAncestor( threadArg );
			}

			public void Dispose()
			{
				SetPerThreadAncestor( prevAncestor );
			}
		}

		/// <summary>
		/// SiteName is both the name the outgoing connection is registered under and the default
		/// site every call is sent to.
		/// </summary>
		private static class Settings
		{
			public const string Hostname = "localhost";
			public const int DefaultPort = 15123;
			public const int CreationTimeoutMS = 15000;
			public const string SiteName = "ZResourceDatabase";
		}

		/// <summary>
		/// IsValidResourceName accepts a name only if each of its chars appears in this set.
		/// </summary>
		private const string ValidChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ_ 0123456789";
		/// <summary>
		/// Synchronous loads default to HighestPriority, while the BeginLoad overloads without a
		/// priority use DefaultPriority.
		/// </summary>
		public const int HighestPriority = 100;
		public const int DefaultPriority = 0;
		public const int LowestPriority = -100;
		/// <summary>
		/// Sent with AddChangeMonitor and RemoveChangeMonitor, so the server sees a single change
		/// registration for this process however many local handlers exist.
		/// </summary>
		private const int MonitorID = 47;
		/// <summary>
		/// Set to true by OnDisconnected under disconnectEventLockObj; a handler added after that
		/// is invoked at once by the event's add accessor.
		/// </summary>
		private bool isDisconnected;
		private readonly object disconnectEventLockObj = new object();
		private ResourceDatabaseDisconnectedHandler resourceDatabaseDisconnected;
		/// <summary>
		/// Holds calls made before the connect work finished; they are flushed in order and the
		/// field is then set to null, once connectionComplete is already true, so nothing is queued
		/// again.
		/// </summary>
		private List<KeyValuePair<string, KeyValuePair<RemoteCallManager.RemoteCallCompleteHandler, object[]>>> queuedBeginCalls = new List<KeyValuePair<string, KeyValuePair<RemoteCallManager.RemoteCallCompleteHandler, object[]>>>();
		private List<KeyValuePair<string, object[]>> queuedCallNoReturns = new List<KeyValuePair<string, object[]>>();
		/// <summary>
		/// Keyed by IDs from GetNewMonitorID and also used as its own lock object.
		/// </summary>
		private readonly Dictionary<int, ResourceChangedHandler> changeMonitors = new Dictionary<int, ResourceChangedHandler>();
		private readonly Dictionary<int, ResourceReloadHandler> reloadMonitors = new Dictionary<int, ResourceReloadHandler>();
		private readonly object reloadMonitorsLockObj = new object();
		/// <summary>
		/// Held while a reload handler runs, so ReleaseMonitoredResource can wait for a handler
		/// that is mid-call.
		/// </summary>
		private readonly Mutex reloadCallMutex = new Mutex();
		/// <summary>
		/// A thread that never set it sees null, and the load calls then send an empty ResourceID
		/// instead.
		/// </summary>
		[ThreadStatic]
		private static ResourceID ancestor;
		/// <summary>
		/// Per thread, so LoadResource reports only to the observer registered on the calling
		/// thread.
		/// </summary>
		[ThreadStatic]
		private static Action<ResourceID, bool> resourceLoadObserverCallback;
		/// <summary>
		/// Incremented before use, so IDs start at 1 and stay clear of -1, the unmonitored marker,
		/// until the counter wraps.
		/// </summary>
		private int nextFreeMonitorID;
		/// <summary>
		/// Set when the connect work ends, whether or not it connected.
		/// </summary>
		private ManualResetEvent connectionCompleteEvent = new ManualResetEvent( false );
		/// <summary>
		/// Set after the queues are flushed, or when the connect attempt gives up.
		/// </summary>
		private ManualResetEvent queuedCallsSentEvent = new ManualResetEvent( false );
		private bool connectionComplete;
		private Connection.Connection connection;
		private object connectionCompleteLockObj = new object();
		private readonly Thread mainThread;
		/// <summary>
		/// Switched to "ResourceServer" under OnlyAcceptIncomingConnections; every call goes to the
		/// site named here.
		/// </summary>
		private string remoteSiteName = Settings.SiteName;

		/// <summary>
		/// Disposes both objects and nulls the fields; the connect work checks the event for null
		/// before setting it.
		/// </summary>
		public static void Shutdown()
		{
			DisposableUtil.DisposeAndNull( ref Instance.connection );
			DisposableUtil.DisposeAndNull( ref Instance.connectionCompleteEvent );
		}

		/// <summary>
		/// Returns once queued calls have been sent or the connect attempt has given up.
		/// </summary>
		public void WaitForQueuedCallsSent()
		{
			this.queuedCallsSentEvent.WaitOne();
		}

		/// <summary>
		/// Returns at once. The port is read from resource-config.ini in the project folder, after
		/// trying to include resourceserver.ini, and falls back to DefaultPort when localPort is
		/// absent.
		/// </summary>
		private ResourceDatabase()
		{
			this.mainThread = Thread.CurrentThread;
			ThreadPoolHelper.QueueUserWorkItem( _ =>
				{
					var iniFile = new IniFile( Path.Combine( ProjectPath.Path, "resource-config.ini" ) );
					iniFile.TryInclude( "resourceserver.ini" );
					int port = iniFile.GetValueInt( "resource-server", "localPort" ) ?? Settings.DefaultPort;

					// No outgoing connection is made here; calls use the site that another part of
					// the program registered.
					if( DefaultConnectBehavior == ConnectBehavior.OnlyAcceptIncomingConnections )
						this.remoteSiteName = "ResourceServer";
					else
						connection = ConnectionManager.Instance.CreateConnection( Settings.Hostname, port, Settings.CreationTimeoutMS );

					if( connection == null && DefaultConnectBehavior != ConnectBehavior.OnlyAcceptIncomingConnections )
					{
						// Releases both events before returning so that threads waiting on them do
						// not block forever.
						if( DefaultConnectBehavior == ConnectBehavior.ConnectToExisting )
						{
							OnDisconnected();
							connectionCompleteEvent.Set();
							queuedCallsSentEvent.Set();
							return;
						}

						// The server was not reachable, so start it and poll until it accepts
						// connections. With a 15000 ms timeout the loop gives up once TickCount
						// passes start + 15000, checking about every 100 ms between attempts.
						// The server serves this program's project.
						Process.Start( ProjectPath.GetExecutableFilePath( "resourceserver.exe" ), "-ao ProjectPath \"" + ProjectPath.Path + "\"" );
						int deadline = Environment.TickCount + Settings.CreationTimeoutMS;
						do
						{
							connection = ConnectionManager.Instance.CreateConnection( Settings.Hostname, port, Settings.CreationTimeoutMS );
							// The deadline is checked only after a failed attempt, so a connection
							// made just past it is still used.
							if( connection == null && Environment.TickCount > deadline )
							{
								OnDisconnected();
								connectionCompleteEvent.Set();
								queuedCallsSentEvent.Set();
								return;
							}

							if( connection == null )
							{
								Thread.Sleep( 100 );
							}
						} while( connection == null );
					}

					// There is nothing to hook in the incoming-only mode, because no connection
					// was created.
					if( connection != null )
						connection.Disconnected += OnDisconnected;

					// Change monitors (the editor's browsers) are called on the main thread of a program that has one.
					RemoteCallManager.Instance.RegisterFunction( "OnResourceChange", new G2Utility.GenericDelegates.VoidFunc<int, int, ResourceID>( OnResourceChanged ), "", RemoteCallManager.GetMainDispatcher() != null ? RemoteCallManager.CallThreadPolicy.MainThread : RemoteCallManager.CallThreadPolicy.AnyThread );
					// Reload handlers may therefore run on any thread, which is why
					// OnResourceNeedsReloaded locks and takes reloadCallMutex.
					RemoteCallManager.Instance.RegisterFunction( "OnResourceNeedsReload", new G2Utility.GenericDelegates.VoidFunc<int, ResourceID>( OnResourceNeedsReloaded ), "", RemoteCallManager.CallThreadPolicy.AnyThread );

					// A failed registration marks the database disconnected, but the queue flush
					// below still runs.
					try
					{
						if( connection != null )
							RemoteCallManager.Instance.RegisterOutgoingRemoteSite( connection, Settings.SiteName );
					}
					catch( RemoteCallException )
					{
						OnDisconnected();
					}

					// Set before the queues are flushed so that synchronous Call callers can
					// proceed. Asynchronous calls still go through the lock below. Shutdown may
					// already have disposed the event when the program ended during the connect.
					connectionCompleteEvent?.Set();

					// BeginCall and CallNoReturn check connectionComplete under this same lock, so
					// queued calls go out before any later call. The flush calls them again; the
					// lock is re-entrant and connectionComplete is already true, so they send
					// instead of re-queueing.
					lock( connectionCompleteLockObj )
					{
						connectionComplete = true;

						foreach( var p in this.queuedBeginCalls )
							BeginCall( p.Key, p.Value.Key, p.Value.Value );

						queuedBeginCalls = null;

						foreach( var p in this.queuedCallNoReturns )
							CallNoReturn( p.Key, p.Value );

						queuedCallNoReturns = null;
					}
					queuedCallsSentEvent.Set();
				} );
		}

		/// <summary>
		/// Rejects empty names and trailing white space, then checks each char against ValidChars.
		/// For example, "Tree_01" passes, "tree " fails at the trim and "a-b" fails on the hyphen.
		/// Leading spaces are allowed, and a null name throws on Length.
		/// </summary>
		public static bool IsValidResourceName( string resourceName )
		{
			if( resourceName.Length == 0 )
				return false;

			string trimmed = resourceName.TrimEnd();

			if( trimmed != resourceName )
				return false;

			return resourceName.All( c => ValidChars.IndexOf( c ) != -1 );
		}

		/// <summary>
		/// A handler added after the disconnect runs immediately, outside the lock, so late
		/// subscribers still learn of it.
		/// </summary>
		public event ResourceDatabaseDisconnectedHandler ResourceDatabaseDisconnected
		{
			add
			{
				bool isDisconnectedCached;
				lock( disconnectEventLockObj )
				{
					isDisconnectedCached = isDisconnected;
					resourceDatabaseDisconnected += value;
				}

				if( isDisconnectedCached )
					value();
			}
			remove
			{
				lock( disconnectEventLockObj )
					resourceDatabaseDisconnected -= value;
			}
		}

		/// <summary>
		/// A monitorID of -1 means unmonitored. Outside a packer, a plain resource resolves locally
		/// to a result with only filePath set and no server call; other loads ask the server,
		/// passing the thread's ancestor.
		/// </summary>
		private void LoadResourceInternal( ResourceID id, int priority, int monitorID, out LoadResourceResult result )
		{
			if( monitorID == -1 )
			{
				if( !id.IsDerived && !G2Application.Instance.IsPacker )
				{
					result = new LoadResourceResult
					{
						filePath = ConvertResourceIDToFilePath( id )
					};
					return;
				}
				result = (LoadResourceResult)Call( "LoadResource", id, priority,
						ancestor ?? new ResourceID() );
			}
			else
			{
				G2Debug.Assert( !G2Application.Instance.IsPacker );
				result = (LoadResourceResult)Call( "LoadMonitoredResource", id, priority,
						ancestor ?? new ResourceID(),
						monitorID );
			}
		}

		/// <summary>
		/// A null result or a missing file yields a null stream rather than an exception; either
		/// way the thread's observer learns whether a file was opened.
		/// </summary>
		private void LoadResourceInternal( ResourceID id, int priority, int monitorID, out Stream stream )
		{
			LoadResourceResult result;
			LoadResourceInternal( id, priority, monitorID, out result );

			if( result != null && File.Exists( result.filePath ) )
			{
				stream = new FileStream( result.filePath, FileMode.Open, FileAccess.Read, FileShare.Read );
				if( resourceLoadObserverCallback != null )
					resourceLoadObserverCallback( id, true );
			}
			else
			{
				stream = null;
				if( resourceLoadObserverCallback != null )
					resourceLoadObserverCallback( id, false );
			}
		}

		/// <summary>
		/// Uses the same local shortcut as the synchronous path. On the remote path the observer
		/// gets false on failure without reading lrr, because &amp;&amp; stops at !failed.
		/// </summary>
		private void BeginLoadResourceInternal( ResourceID id, ResourceLoadedCallback callback, int priority, int monitorID )
		{
			if( monitorID == -1 && !id.IsDerived && !G2Application.Instance.IsPacker )
			{
				if( callback != null )
					callback( new ResourceLoadedCallbackInfo( id, ConvertResourceIDToFilePath( id ), -1, string.Empty, string.Empty ) );
				return;
			}

			// Copied now because the field is per thread and the completion may run on another
			// thread.
			var observerCallbackCopy = resourceLoadObserverCallback;
			var callDelegate = new RemoteCallManager.RemoteCallCompleteHandler( delegate( object returnValue, bool failed )
				{
					var lrr = (LoadResourceResult)returnValue;

					if( observerCallbackCopy != null )
						observerCallbackCopy( id, !failed && lrr.Succeded );

					if( callback == null )
						return;

					if( failed )
						callback( new ResourceLoadedCallbackInfo( id, null, monitorID, "RPC failed", "RPC failed" ) );
					else
					{
						string filePath = lrr.filePath;
						// The server's marker for having no usable path; callers receive null
						// instead.
						if( filePath == "[invalid-path]" )
							filePath = null;

						callback( new ResourceLoadedCallbackInfo( id, filePath, monitorID, lrr.outputMessage, lrr.errorMessage ) );
					}
				}
				);

			if( monitorID == -1 )
			{
				BeginCall( "LoadResource", callDelegate, id, priority, ancestor ?? new ResourceID() );
			}
			else
			{
				G2Debug.Assert( !G2Application.Instance.IsPacker );
				BeginCall( "LoadMonitoredResource", callDelegate, id, priority, ancestor ?? new ResourceID(), monitorID );
			}
		}

		public Stream LoadResource( ResourceID id, int priority = HighestPriority )
		{
			Stream stream;
			LoadResourceInternal( id, priority, -1, out stream );
			return stream;
		}

		/// <summary>
		/// For a plain resource it opens the file directly, so a missing file throws rather than
		/// returning null. The remote call sends an empty ancestor rather than the thread's, and
		/// the load observer is not notified.
		/// </summary>
		public async Task<Stream> LoadResourceAsync( ResourceID id, int priority = HighestPriority )
		{
			LoadResourceResult result;
			if( !id.IsDerived && !G2Application.Instance.IsPacker )
			{
				return new FileStream( ConvertResourceIDToFilePath( id ), FileMode.Open, FileAccess.Read, FileShare.Read );
			}
			else
			{
				result = (LoadResourceResult)await CallAsync( "LoadResource", id, priority, new ResourceID() ).ConfigureAwait( false );
			}

			if( result != null && File.Exists( result.filePath ) )
			{
				return new FileStream( result.filePath, FileMode.Open, FileAccess.Read, FileShare.Read );
			}

			return null;
		}

		public void LoadResource( ResourceID id, out LoadResourceResult result )
		{
			LoadResource( id, HighestPriority, out result );
		}

		public void LoadResource( ResourceID id, int priority, out LoadResourceResult result )
		{
			LoadResourceInternal( id, priority, -1, out result );
		}

		public void BeginLoadResource( ResourceID id, ResourceLoadedCallback callback )
		{
			BeginLoadResourceInternal( id, callback, DefaultPriority, -1 );
		}

		public void BeginLoadResource( ResourceID id, ResourceLoadedCallback callback, int priority )
		{
			BeginLoadResourceInternal( id, callback, priority, -1 );
		}

		/// <summary>
		/// The load goes to the server's LoadMonitoredResource even for plain resources; the
		/// returned ID is what BeginMonitoring and ReleaseMonitoredResource take.
		/// </summary>
		public int LoadMonitoredResource( ResourceID id, out Stream stream )
		{
			int monitorID = GetNewMonitorID();
			LoadResourceInternal( id, HighestPriority, monitorID, out stream );
			return monitorID;
		}

		public int LoadMonitoredResource( ResourceID id, out Stream stream, int priority )
		{
			int monitorID = GetNewMonitorID();
			LoadResourceInternal( id, priority, monitorID, out stream );
			return monitorID;
		}

		public int BeginLoadMonitoredResource( ResourceID id, ResourceLoadedCallback callback )
		{
			int monitorID = GetNewMonitorID();
			BeginLoadResourceInternal( id, callback, DefaultPriority, monitorID );
			return monitorID;
		}

		public int BeginLoadMonitoredResource( ResourceID id, ResourceLoadedCallback callback, int priority )
		{
			int monitorID = GetNewMonitorID();
			BeginLoadResourceInternal( id, callback, priority, monitorID );
			return monitorID;
		}

		/// <summary>
		/// The handler is stored before the server is asked, so a reload notice that arrives right
		/// after the request finds it.
		/// </summary>
		public void BeginMonitoring( int monitorID, ResourceReloadHandler reloadCallback )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			lock( reloadMonitorsLockObj )
			{
				this.reloadMonitors[monitorID] = reloadCallback;
			}
			BeginCall( "BeginMonitoring", null, monitorID );
		}

		/// <summary>
		/// After the handler is removed, acquiring and releasing reloadCallMutex waits for any
		/// reload handler that is mid-call, so this returns only once such a call has finished.
		/// </summary>
		public void ReleaseMonitoredResource( int monitorID )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			BeginCall( "ReleaseMonitoredResource", null, monitorID );
			lock( reloadMonitorsLockObj )
			{
				if( this.reloadMonitors.ContainsKey( monitorID ) )
					this.reloadMonitors.Remove( monitorID );
				this.reloadCallMutex.WaitOne();
				this.reloadCallMutex.ReleaseMutex();
			}
			using( new G2Utility.MutexLocker( this.reloadCallMutex ) )
			{
				//spin to make sure we release the reload monitor before we return from the function.
			}
		}

		/// <summary>
		/// The list is attributed to whatever ancestor the calling thread has set; ToList
		/// materialises the sequence before it is sent.
		/// </summary>
		public void RegisterDynamicDependencies( IEnumerable<ResourceID> resources )
		{
			Call( "RegisterDynamicDependencies", ancestor, resources.ToList() );
		}

		public void RegisterDynamicDependencyFiles( IEnumerable<string> files )
		{
			Call( "RegisterDynamicDependencyFiles", ancestor, files.ToList() );
		}

		/// <summary>
		/// The lookup and the mutex are taken under the lock and the handler runs outside it; IDs
		/// with no stored handler, such as released ones, are ignored.
		/// </summary>
		private void OnResourceNeedsReloaded( int monitorID, ResourceID resource )
		{
			ResourceReloadHandler invocation;
			lock( reloadMonitorsLockObj )
			{
				if( !this.reloadMonitors.TryGetValue( monitorID, out invocation ) )
					return;
				this.reloadCallMutex.WaitOne();
			}
			try
			{
				invocation( resource, monitorID );
			}
			finally
			{
				this.reloadCallMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Outside a packer plain resources are checked on disk directly; other cases go through
		/// GetResourceInfo, which also reads the disk.
		/// </summary>
		public bool IsExistingFile( ResourceID id )
		{
			if( !id.IsDerived && !G2Application.Instance.IsPacker )
			{
				var fi = new FileInfo( ConvertResourceIDToFilePath( id ) );
				return fi.Exists;
			}

			ResourceInfo info = GetResourceInfo( id );
			return info.Exists;
		}

		public bool IsReadOnly( ResourceID id )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			ResourceInfo info = GetResourceInfo( id );
			return info.IsReadOnly;
		}

		public void FlushRuntimeResourceIDsResolver()
		{
			Call( "FlushRuntimeResourceIDsResolver" );
		}

		public List<MD5> GetResourceMD5s( List<ResourceID> resources )
		{
			return (List<MD5>)Call( "GetResourceMD5s", resources );
		}

		private static ResourceID GetPerThreadAncestor()
		{
			return ancestor;
		}

		private static void SetPerThreadAncestor( ResourceID newAncestor )
		{
			ancestor = newAncestor;
		}

		public static Action<ResourceID, bool> GetResourceLoadObserverCallback()
		{
			return resourceLoadObserverCallback;
		}

		public static void SetResourceLoadObserverCallback( Action<ResourceID, bool> callback )
		{
			resourceLoadObserverCallback = callback;
		}

		/// <summary>
		/// A per-thread ancestor other than ResourceID.Empty marks a packer thread, whose derived
		/// output goes to the server's path plus ".packer_output". Plain resources are created only
		/// from such a thread, directly at their file. Inside a FileTransaction the stream comes
		/// from it with ReadWrite; otherwise the file is opened write-only, truncating any existing
		/// file.
		/// </summary>
		public Stream CreateResource( ResourceID id )
		{
			bool calledFromPackerThread = GetPerThreadAncestor() != ResourceID.Empty;

			string filePath;
			if( id.IsDerived )
			{
				if( calledFromPackerThread )
					filePath = ( (string)Call( "CreateResource", id ) ) + ".packer_output";
				else
					filePath = (string)Call( "CreateResource", id );
			}
			else
			{
				G2Debug.Assert( calledFromPackerThread );
				filePath = ConvertResourceIDToFilePath( id );
			}

			var directoryPath = Path.GetDirectoryName( filePath );
			// No folder can be derived from the path, so nothing is created.
			if( directoryPath == null )
			{
				return null;
			}

			if( FileTransaction.Current != null )
			{
				FileTransaction.Current.CreateDirectory( directoryPath );
				return FileTransaction.Current.CreateFileStream( filePath, FileMode.Create, FileAccess.ReadWrite );
			}
			else
			{
				Directory.CreateDirectory( directoryPath );
				return new FileStream( filePath, FileMode.Create, FileAccess.Write );
			}
		}

		/// <summary>
		/// A folder at the path is deleted with its contents. The method returns false when nothing
		/// exists at the path or an IOException occurs; other exceptions, such as access denied,
		/// propagate.
		/// </summary>
		public bool DeleteResource( ResourceID resourceID )
		{
			var filePath = ConvertResourceIDToFilePath( resourceID );

			try
			{

				if( Directory.Exists( filePath ) )
				{
					Directory.Delete( filePath, true );
					return true;
				}

				if( File.Exists( filePath ) )
				{
					File.Delete( filePath );
					return true;
				}
			}
			catch( IOException )
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// Reads disk state with no server call; for a missing file only Exists is set.
		/// </summary>
		public ResourceInfo GetResourceInfo( ResourceID id )
		{
			G2Debug.Assert( !id.IsDerived );
			var fi = new FileInfo( ConvertResourceIDToFilePath( id ) );
			if( fi.Exists )
			{
				return new ResourceInfo { Exists = true, IsReadOnly = fi.IsReadOnly, LastModificationTime = fi.LastWriteTime };
			}
			return new ResourceInfo { Exists = false };
		}

		/// <summary>
		/// Properties come from the root's pc_scan derived resource, loaded through the server;
		/// derived IDs get an empty map.
		/// </summary>
		public Dictionary<string, string> GetResourceProperties( ResourceID id )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			if( id.IsDerived )
			{
				return new Dictionary<string, string>();
			}

			using( Stream stream = LoadScanResource( id ) )
			{
				return stream == null ? new Dictionary<string, string>() : GetResourceProperties( stream, id );
			}
		}

		public Dictionary<string, string> GetResourceProperties( Stream sourceStream, ResourceID id )
		{
			ResourceScanData scanData = GetResourceScanData( sourceStream );
			if( scanData != null )
			{
				return GetResourceProperties( scanData, id );
			}

			return new Dictionary<string, string>();
		}

		public ResourceScanData GetResourceScanData( ResourceID id )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			using( Stream stream = LoadScanResource( id ) )
			{
				return GetResourceScanData( stream );
			}
		}

		private static ResourceScanData GetResourceScanData( Stream sourceStream )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			if( sourceStream != null )
			{
				return ResourceScanData.Deserialize( sourceStream );
			}
			return null;
		}

		/// <summary>
		/// The root ID yields the file-level properties; a sub-resource yields the first entry
		/// whose id matches, or an empty map when none does.
		/// </summary>
		private static Dictionary<string, string> GetResourceProperties( ResourceScanData scanData, ResourceID id )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			if( id.Root == id )
			{
				return scanData.fileProperties;
			}

			foreach( SubResourceScanData subResource in scanData.subResources.Where( subResource => subResource.id == id ) )
			{
				return subResource.properties;
			}

			return new Dictionary<string, string>();
		}

		/// <summary>
		/// Only the first local handler registers with the server. For example, adding A then B
		/// sends one AddChangeMonitor; removing A then B sends one RemoveChangeMonitor, at the
		/// second removal.
		/// </summary>
		public int AddChangeMonitor( ResourceChangedHandler callback )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			int monitorID = GetNewMonitorID();
			bool registerForMonitoring;

			lock( changeMonitors )
			{
				registerForMonitoring = changeMonitors.Count == 0;
				changeMonitors[monitorID] = callback;
			}

			if( registerForMonitoring )
			{
				CallNoReturn( "AddChangeMonitor", MonitorID );
			}

			return monitorID;
		}

		/// <summary>
		/// Unknown IDs are ignored and never trigger unregistration.
		/// </summary>
		public void RemoveChangeMonitor( int monitorID )
		{
			G2Debug.Assert( !G2Application.Instance.IsPacker );
			bool unregisterForMonitoring = false;

			lock( changeMonitors )
			{
				if( changeMonitors.ContainsKey( monitorID ) )
				{
					changeMonitors.Remove( monitorID );
					unregisterForMonitoring = changeMonitors.Count == 0;
				}
			}

			if( unregisterForMonitoring )
			{
				CallNoReturn( "RemoveChangeMonitor", MonitorID );
			}
		}

		private int GetNewMonitorID()
		{
			return Interlocked.Increment( ref this.nextFreeMonitorID );
		}

		public string GetResourceIniFileValue( string catalog, string name )
		{
			return (string)Call( "GetResourceIniFileValue", catalog, name );
		}

		/// <summary>
		/// The local locator is tried first, and the server is asked only when it yields null; this
		/// overload passes an empty protocol.
		/// </summary>
		public ResourceID ConvertFilePathToResourceID( string filePath )
		{
			ResourceID resourceID = ResourceLocator.ConvertFilePathToResourceID( filePath );
			if( resourceID != (ResourceID)null )
				return resourceID;
			return (ResourceID)Call( "ConvertFilePathToResourceID", filePath, "" );
		}

		public ResourceID ConvertFilePathToResourceID( string filePath, string desiredProtocol )
		{
			ResourceID resourceID = ResourceLocator.ConvertFilePathToResourceID( filePath, desiredProtocol );
			if( resourceID != (ResourceID)null )
				return resourceID;
			return (ResourceID)Call( "ConvertFilePathToResourceID", filePath, desiredProtocol );
		}

		/// <summary>
		/// If the folder exists and holds a match, that file's full name is returned with its
		/// on-disk spelling; otherwise the folder part is replaced by DirectoryInfo.FullName, which
		/// makes it absolute but does not look up its case.
		/// </summary>
		public static string GetFilePathWithCorrectCase( string filePath )
		{
			string directory = Path.GetDirectoryName( filePath );
			if( directory == null )
			{
				return null;
			}

			var directoryInfo = new DirectoryInfo( directory );

			if( Directory.Exists( directory ) )
			{
				string fileName = Path.GetFileName( filePath );
				if( fileName == null )
				{
					return null;
				}
				// The file name is used as a search pattern, and the first match is taken as the
				// file.
				FileInfo[] files = fileName.Length == 0 ? new FileInfo[0] : directoryInfo.GetFiles( fileName );
				if( files.Length > 0 )
				{
					return files[0].FullName;
				}
			}

			return filePath.Replace( directory, directoryInfo.FullName );
		}

		/// <summary>
		/// Empty IDs map to "". Plain IDs resolve locally and derived ones through the server, and
		/// both get platform separators and the on-disk case.
		/// </summary>
		public string ConvertResourceIDToFilePath( ResourceID resourceID )
		{
			G2Debug.Assert( resourceID != (ResourceID)null );
			if( resourceID.IsEmpty )
				return "";
			if( !resourceID.IsDerived )
			{
				string path = ResourceLocator.ConvertResourceIDToFilePath( resourceID );
				path = path.Replace( '/', Path.DirectorySeparatorChar );
				return GetFilePathWithCorrectCase( path );
			}
			// Using string as return type since the relevant data can live outside the caches lifetime.
			string filePath = (string)Call( "ConvertResourceIDToFilePath", resourceID );
			filePath = filePath.Replace( '/', Path.DirectorySeparatorChar );
			return GetFilePathWithCorrectCase( filePath );
		}

		/// <summary>
		/// Brackets the inner ID's string form and appends the extension, so an inner ID whose text
		/// is X with "pc_scan" gives "[X].pc_scan".
		/// </summary>
		public ResourceID CreateDerivedResourceID( ResourceID innerResourceID, string derivedExtension )
		{
			return new ResourceID( string.Format( "[{0}].{1}", innerResourceID, derivedExtension ) );
		}

		public List<string> GetPackedResourceDependencies( ResourceID id )
		{
			return (List<string>)Call( "GetPackedResourceDependencies", id );
		}

		public ResourceID ResourceIDFromRuntimeResourceID( RuntimeResourceID id )
		{
			return (ResourceID)Call( "ResourceIDFromRuntimeResourceID", id );
		}

		public void ClearStats()
		{
			CallNoReturn( "ClearStats" );
		}

		public void WriteStats( string filePath )
		{
			CallNoReturn( "WriteStats", filePath );
		}

		/// <summary>
		/// Handlers are copied under the lock and run outside it, so a handler may add or remove
		/// monitors during the loop. The server's monitorID does not select handlers; every handler
		/// gets every change.
		/// </summary>
		private void OnResourceChanged( int monitorID, int change, ResourceID resource )
		{
			var copiedChangeMonitors = new List<ResourceChangedHandler>();

			lock( changeMonitors )
			{
				copiedChangeMonitors.Capacity = changeMonitors.Count;
				copiedChangeMonitors.AddRange( changeMonitors.Select( monitor => monitor.Value ) );
			}

			foreach( ResourceChangedHandler changeMonitor in copiedChangeMonitors )
			{
				changeMonitor( (ResourceChange)change, resource );
			}
		}

		/// <summary>
		/// Unregisters both server callbacks, records the disconnect and raises the event outside
		/// the lock.
		/// </summary>
		private void OnDisconnected()
		{
			RemoteCallManager.Instance.UnregisterFunction( "OnResourceNeedsReload", "" );
			RemoteCallManager.Instance.UnregisterFunction( "OnResourceChange", "" );

			ResourceDatabaseDisconnectedHandler copiedEvent;
			lock( disconnectEventLockObj )
			{
				this.isDisconnected = true;
				copiedEvent = resourceDatabaseDisconnected;
			}

			if( copiedEvent != null )
				copiedEvent();
		}

		/// <summary>
		/// Before the connect work finishes the call is only queued, and its handler runs after the
		/// later flush.
		/// </summary>
		private void BeginCall( string functionName, RemoteCallManager.RemoteCallCompleteHandler returnHandler, params object[] args )
		{
			lock( connectionCompleteLockObj )
			{
				if( !connectionComplete )
				{
					queuedBeginCalls.Add( new KeyValuePair<string, KeyValuePair<RemoteCallManager.RemoteCallCompleteHandler, object[]>>( functionName, new KeyValuePair<RemoteCallManager.RemoteCallCompleteHandler, object[]>( returnHandler, args ) ) );
					return;
				}
			}
			RemoteCallManager.Instance.BeginCall( this.remoteSiteName, functionName, returnHandler, args );
		}

		/// <summary>
		/// Blocks until the connect work has ended. On the main thread, the wait for the reply is
		/// wrapped in an Operation that reports it as communicating with the resource server.
		/// </summary>
		private object Call( string functionName, params object[] args )
		{
			this.connectionCompleteEvent.WaitOne();
			if( Thread.CurrentThread == this.mainThread )
			{
				using( Operation.Start( Origin.ResourceServer, "Communicating with resource server", 0 ) )
				{
					return RemoteCallManager.Instance.Call( this.remoteSiteName, functionName, args );
				}
			}
			else
			{
				return RemoteCallManager.Instance.Call( this.remoteSiteName, functionName, args );
			}
		}

		/// <summary>
		/// The Operation covers only starting the call, because the task is returned before it
		/// completes.
		/// </summary>
		private Task<object> CallAsync( string functionName, params object[] args )
		{
			this.connectionCompleteEvent.WaitOne();
			if( Thread.CurrentThread == this.mainThread )
			{
				using( Operation.Start( Origin.ResourceServer, "Communicating with resource server", 0 ) )
				{
					return RemoteCallManager.Instance.CallAsync( this.remoteSiteName, functionName, args );
				}
			}
			else
			{
				return RemoteCallManager.Instance.CallAsync( this.remoteSiteName, functionName, args );
			}
		}


		/// <summary>
		/// Queued like BeginCall before the connection completes, since there is no reply to wait
		/// for.
		/// </summary>
		private void CallNoReturn( string functionName, params object[] args )
		{
			lock( connectionCompleteLockObj )
			{
				if( !connectionComplete )
				{
					queuedCallNoReturns.Add( new KeyValuePair<string, object[]>( functionName, args ) );
					return;
				}
			}
			RemoteCallManager.Instance.CallNoReturn( this.remoteSiteName, functionName, args );
		}

		/// <summary>
		/// Returns null when the scan output is missing, which the property and scan-data callers
		/// turn into empty or null results.
		/// </summary>
		private Stream LoadScanResource( ResourceID id )
		{
			return LoadResource( id.Root.CreateDerivedResourceID( "pc_scan" ), HighestPriority );
		}
	}
}
