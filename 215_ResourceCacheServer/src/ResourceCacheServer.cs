/*
 * Keeps a cache of built resources on disk and answers remote calls about it. The constructor
 * creates both folders, reads the stored entries, registers four remote functions on the thread
 * pool and only then starts listening. A client first calls Connect to get a Guid; Query and
 * ResourceUploaded do nothing useful for any Guid that is not in clients. One lock guards the
 * client table and the entry table, so calls from pool threads are serialized. An upload is
 * checked against its MD5, copied into DataFolder with a sidecar .entry file that LoadEntries
 * reads on the next start, and always removed from UploadFolder.
 */
namespace ResourceCacheServer
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading;
	using RENNOTIX.Tools.Connection;
	using RENNOTIX.Tools.G2Utility;

	/// <summary>
	/// Serves IResourceCacheServer remote calls on ResourceCacheServerSettings.RemoteCallPort. A
	/// client uploads a packed resource (ResourceCacheServerData) as UploadFolder\&lt;guid&gt; and
	/// reports it with ResourceUploaded; the server keeps it in DataFolder together with the MD5s
	/// and the dependency versions it was built from, and a later Query for the same resource with
	/// the same dependency versions finds it there.
	/// </summary>
	public class ResourceCacheServer : IResourceCacheServer
	{
		/// <summary>
		/// One cached resource: its content hash, its build-info hash, the dependency versions it
		/// was built from and the name of its data file in DataFolder; the sidecar file is that
		/// name plus EntryExtension.
		/// </summary>
		private sealed class Entry
		{
			public ResourceID ID;
			public MD5 MD5;
			public MD5 BuildInfoMD5;
			public List< ResourceVersionID > Dependencies;
			public string FileName;
		}


		public ResourceCacheServer()
		{
			Directory.CreateDirectory( ResourceCacheServerSettings.UploadFolder );
			Directory.CreateDirectory( ResourceCacheServerSettings.DataFolder );
			// Entries are loaded before the listener starts, so the first Query already sees what
			// earlier runs stored.
			LoadEntries();

			// No thread of this console server waits on events, so site events run on the pool.
			RemoteCallManager.SetMainDispatcher( new ThreadPoolDispatcher() );
			var remoteCallManager = Singleton< RemoteCallManager >.Instance;
			remoteCallManager.RegisterFunction( "Connect", new GenericDelegates.Func< ConnectInfo, ClientInfo >( Connect ), "", RemoteCallManager.CallThreadPolicy.ThreadPool );
			remoteCallManager.RegisterFunction( "Disconnect", new GenericDelegates.VoidFunc< Guid >( Disconnect ), "", RemoteCallManager.CallThreadPolicy.ThreadPool );
			remoteCallManager.RegisterFunction( "Query", new GenericDelegates.Func< QueryResult, Guid, QueryInfo >( Query ), "", RemoteCallManager.CallThreadPolicy.ThreadPool );
			remoteCallManager.RegisterFunction( "ResourceUploaded", new Action< Guid, Guid, ResourceID, MD5, MD5, List< ResourceVersionID > >( ResourceUploaded ), "", RemoteCallManager.CallThreadPolicy.ThreadPool );

			string errorMessage;
			// Starting the listener last means no call can arrive before its function is
			// registered; failing to bind throws out of the constructor.
			if ( !listener.Start( ResourceCacheServerSettings.RemoteCallPort, out errorMessage ) )
			{
				throw new InvalidOperationException( "ResourceCacheServer cannot listen on port " + ResourceCacheServerSettings.RemoteCallPort + ": " + errorMessage );
			}
		}


		public WaitHandle Terminated
		{
			get { return terminated; }
		}


		public ConnectInfo Connect( ClientInfo clientInfo )
		{
			// The server's version is set before any check, so even a rejected client learns which
			// version to speak. A client that sends no version key is accepted.
			var result = new ConnectInfo { AdditionalInfo = new Dictionary< string, string > { { ResourceCacheProtocolVersion.VersionKey, ResourceCacheProtocolVersion.Version } } };

			string clientVersion;
			if ( clientInfo.AdditionalInfo != null && clientInfo.AdditionalInfo.TryGetValue( ResourceCacheProtocolVersion.VersionKey, out clientVersion ) && clientVersion != ResourceCacheProtocolVersion.Version )
			{
				result.ErrorMessage = "Protocol version " + clientVersion + " is not supported, the server speaks version " + ResourceCacheProtocolVersion.Version;
				return result;
			}

			// Only an accepted client gets a Guid and a place in clients; a rejected result keeps
			// the default Guid.
			result.ClientGuid = Guid.NewGuid();
			lock ( lockObj )
			{
				clients.Add( result.ClientGuid, clientInfo );
			}
			Console.WriteLine( "Connected: " + clientInfo );
			return result;
		}


		public void Disconnect( Guid clientID )
		{
			lock ( lockObj )
			{
				ClientInfo clientInfo;
				// Disconnecting an unknown or already removed Guid does nothing.
				if ( clients.TryGetValue( clientID, out clientInfo ) )
				{
					clients.Remove( clientID );
					Console.WriteLine( "Disconnected: " + clientInfo );
				}
			}
		}


		public QueryResult Query( Guid clientID, QueryInfo query )
		{
			lock ( lockObj )
			{
				if ( !clients.ContainsKey( clientID ) )
				{
					return new QueryResult { outcome = QueryResult.Outcome.Denied };
				}
				if ( query == null || ResourceID.IsNullOrEmpty( query.ID ) )
				{
					return new QueryResult { outcome = QueryResult.Outcome.MalformedRequest };
				}

				Entry entry;
				if ( !entries.TryGetValue( query.ID, out entry ) )
				{
					return Unavailable( QueryUnavailableInfo.Reason.NotInCache );
				}

				// The versions the client knows of; the cached build is valid only when each of its
				// dependencies is at the version it was built from.
				var known = new Dictionary< ResourceID, MD5 >();
				// When the same dependency ID is listed twice, the later MD5 wins.
				foreach ( var dependency in query.PotentialDependencies ?? new List< ResourceVersionID >() )
				{
					known[ dependency.ID ] = dependency.MD5;
				}

				// Example: the entry was built from A at x and B at y; a query listing only A gets
				// MoreDependenciesNeeded with [B] and must ask again with B's version. Listing A
				// at x and B at z instead gives NotInCache.
				var missing = entry.Dependencies.Where( dependency => !known.ContainsKey( dependency.ID ) ).Select( dependency => dependency.ID ).ToList();
				if ( missing.Count > 0 )
				{
					return new QueryResult { outcome = QueryResult.Outcome.MoreDependenciesNeeded, PotentialDependencies = missing };
				}
				// The indexer cannot miss here, because an empty missing list means every
				// dependency ID is in known.
				if ( entry.Dependencies.Any( dependency => known[ dependency.ID ] != dependency.MD5 ) )
				{
					return Unavailable( QueryUnavailableInfo.Reason.NotInCache );
				}

				return new QueryResult
				{
					outcome = QueryResult.Outcome.Available,
					QueryAvailableInfo = new QueryAvailableInfo
					{
						FilePath = Path.Combine( ResourceCacheServerSettings.DataFolder, entry.FileName ),
						MD5 = entry.MD5,
						BuildInfoMD5 = entry.BuildInfoMD5
					}
				};
			}
		}


		public void ResourceUploaded( Guid clientID, Guid uploadedFilename, ResourceID resourceID, MD5 md5, MD5 buildInfoMD5, List< ResourceVersionID > dependencies )
		{
			string uploadPath = Path.Combine( ResourceCacheServerSettings.UploadFolder, uploadedFilename.ToString() );
			try
			{
				lock ( lockObj )
				{
					if ( !clients.ContainsKey( clientID ) || ResourceID.IsNullOrEmpty( resourceID ) || !File.Exists( uploadPath ) )
					{
						return;
					}

					// Only an upload whose resource matches the reported MD5 is kept.
					byte[] resource;
					// The hash is taken over the Resource part of the package only, not over the
					// whole uploaded file.
					if ( !ResourceCacheServerData.Deserialize( File.ReadAllBytes( uploadPath ) ).TryGetValue( ResourceCacheServerData.ContentType.Resource, out resource ) || new MD5( resource ) != md5 )
					{
						Console.WriteLine( "Rejected upload of " + resourceID + ": content does not match its MD5" );
						return;
					}

					var entry = new Entry
					{
						ID = resourceID,
						MD5 = md5,
						BuildInfoMD5 = buildInfoMD5,
						Dependencies = dependencies ?? new List< ResourceVersionID >(),
						FileName = new MD5( Encoding.UTF8.GetBytes( resourceID.ToString().ToLowerInvariant() ) ).CompactStringRepresentation()
					};
					string dataPath = Path.Combine( ResourceCacheServerSettings.DataFolder, entry.FileName );
					// The whole packed upload is kept, not just the resource bytes.
					File.Copy( uploadPath, dataPath, true );
					// The line order here must match the indexes LoadEntries reads: ID, MD5,
					// build-info MD5, then dependencies.
					File.WriteAllLines( dataPath + EntryExtension, new[] { entry.ID.ToString(), entry.MD5.CompactStringRepresentation(), entry.BuildInfoMD5.CompactStringRepresentation() }
						.Concat( entry.Dependencies.Select( dependency => dependency.ToString() ) ) );
					entries[ resourceID ] = entry;
					Console.WriteLine( "Stored " + resourceID );
				}
			}
			finally
			{
				// Runs after the early returns and after an exception from reading or
				// deserializing, which still reaches the caller.
				File.Delete( uploadPath );
			}
		}


		private static QueryResult Unavailable( QueryUnavailableInfo.Reason reason )
		{
			return new QueryResult { outcome = QueryResult.Outcome.Unavailable, QueryUnavailableInfo = new QueryUnavailableInfo { reason = reason } };
		}


		/// <summary>
		/// Each stored resource has a file &lt;name&gt;.entry: its ID, MD5 and build-info MD5, then one
		/// dependency version per line.
		/// </summary>
		private void LoadEntries()
		{
			// A file with fewer than three lines makes the indexing throw, which ends the
			// constructor.
			foreach ( string entryPath in Directory.GetFiles( ResourceCacheServerSettings.DataFolder, "*" + EntryExtension ) )
			{
				string[] lines = File.ReadAllLines( entryPath );
				var entry = new Entry
				{
					ID = new ResourceID( lines[ 0 ] ),
					MD5 = MD5.FromCompactStringRepresentation( lines[ 1 ] ),
					BuildInfoMD5 = MD5.FromCompactStringRepresentation( lines[ 2 ] ),
					Dependencies = lines.Skip( 3 ).Select( ResourceVersionID.FromString ).ToList(),
					FileName = Path.GetFileNameWithoutExtension( entryPath )
				};
				entries[ entry.ID ] = entry;
			}
		}


		private const string EntryExtension = ".entry";

		private readonly ManualResetEvent terminated = new ManualResetEvent( false );
		private readonly ConnectionListener listener = new ConnectionListener();
		/// <summary>
		/// Guards both clients and entries; every remote function takes it before reading or
		/// changing either.
		/// </summary>
		private readonly object lockObj = new object();
		private readonly Dictionary< Guid, ClientInfo > clients = new Dictionary< Guid, ClientInfo >();
		private readonly Dictionary< ResourceID, Entry > entries = new Dictionary< ResourceID, Entry >();
	}
}
