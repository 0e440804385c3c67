using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.ServiceModel;
using System.IO.Pipes;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.ResourceServerServices;
using RENNOTIX.Tools.G2Utility;

namespace resourceserver
{
	/// <summary>
	/// One instance serves every WCF caller, and calls may run at the same time, so all access to
	/// the map goes through the registry lock or the lazy thread.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Multiple)]
	sealed class RuntimeResourceIDsResolver : IRuntimeResourceIDsResolver
	{
		static readonly string messageTag = typeof( RuntimeResourceIDsResolver ).Name;
		
		/// <summary>
		/// Sorted by runtime id, so a save writes the entries in key order.
		/// </summary>
		SortedDictionary< RuntimeResourceID, ResourceID > runtimeResourceIDsToResourceIDs = new SortedDictionary<RuntimeResourceID, ResourceID>();
		/// <summary>
		/// Readers take the read lock, and changes take the write lock. With NoRecursion, no method
		/// may take the lock again while it already holds it.
		/// </summary>
		ReaderWriterLockSlim runtimeResourceIDsRegistryLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		
		/// <summary>
		/// A single worker, so queued adds, the load and the saves run one at a time and in the
		/// order they were queued.
		/// </summary>
		WorkerThreads lazyThread = new WorkerThreads( messageTag , 1);
		/// <summary>
		/// Lets only one flush at a time raise and then lower the worker's priority, so one flush
		/// cannot lower it while another is still waiting.
		/// </summary>
		object lazyThreadPriorityControl = new object();
		
		
		Timer autoSaveTimer;
		bool changedSinceLastSave = false;
		string lastFilenameUsed = null;
		
		NamedPipeServerStream pipeVS;
		bool isResolverShuttingDown = false;
		
		ServiceHost host;
		
		public void Init( string runtimeresourceidDatabaseFilename )
		{
			lazyThread.SetPriority(ThreadPriority.BelowNormal);
			
			// The load runs on the lazy thread, so any add queued after Init runs only once the
			// file has been read. The timer is created only after the load, so a save cannot
			// overwrite the file with a partial map.
			lazyThread.Queue( () =>
				{
					DateTime start = DateTime.Now;
					LoadFrom(runtimeresourceidDatabaseFilename);
					
					TraceSink.TracePrint( messageTag, "Loaded {0} RuntimeResourceID mappings from '{1}' in {2}", runtimeResourceIDsToResourceIDs.Count, runtimeresourceidDatabaseFilename, DateTime.Now - start);
					
					// every 2 minutes -> save timer
					int autoSaveIntervalMillis = 2 * 60 * 1000;
					autoSaveTimer = new Timer( dummy => { lazyThread.Queue( SaveIfNeeded ); }, null, autoSaveIntervalMillis, autoSaveIntervalMillis );
				}
			);
			
			// The pipes start right away. A lookup made before the load finishes waits on the
			// flush fence behind it.
			TryStartVSAddinSupport();
			TryStartWCFSupport();
		}
		
		public void Shutdown()
		{
			// Set before the pipe is disposed, so the pipe callback can tell that an error came
			// from shutdown and stay silent.
			isResolverShuttingDown = true;
			if( pipeVS != null )
			{
				pipeVS.Dispose();
				pipeVS = null;
			}
			
			if( host != null )
			{
				try{ host.Close(); }
				catch( CommunicationException) { host.Abort(); }
				catch( TimeoutException) { host.Abort(); }
				finally{ host = null; }
			}

			// The timer is disposed on the lazy thread, so this runs after the load task that
			// creates it.
			lazyThread.Queue( () => { if( autoSaveTimer != null ) autoSaveTimer.Dispose(); } );
			
			
			// The final save is queued after all pending adds, so it includes them.
			lazyThread.Queue( () => { SaveIfNeeded(); } );
			
			lazyThread.SetPriority(ThreadPriority.AboveNormal); // just a subjective choice, doesn't make a big difference
			lazyThread.Join( WorkerThreads.JoinPolicy.WaitForAllCurrentlyOccupyingTasksToFinish );
		}
		
		
		public void LazyAddEntry( ResourceID idResource )
		{
			lazyThread.Queue( () => { AddEntry( idResource ); } );
		}
		
		void AddEntry( ResourceID idResource )
		{
			RuntimeResourceID ridResource = RuntimeResourceID.FromResourceID( idResource );
			
			// sometimes the resource id simply can't deliver a valid rid - we silently fail here
			if( ! ridResource.IsEmpty )
			{
				AtomicAddEntry( ridResource, idResource );
			}
		}
		
		public RuntimeResourceID RuntimeResourceIDFromResourceID( ResourceID idResource )
		{
			// The hash is returned at once, and the mapping is recorded later on the lazy thread.
			RuntimeResourceID ridResource = RuntimeResourceID.FromResourceID( idResource );
			
			if( ! ridResource.IsEmpty )
			{
				lazyThread.Queue( () => { AtomicAddEntry( ridResource, idResource ); } );
			}
			
			return ridResource;
		}
		
		public bool ResourceIDFromRuntimeResourceID( RuntimeResourceID ridResource, out ResourceID resolvedID )
		{
			if( TryGetResourceIDFromRuntimeResourceID( ridResource, out resolvedID ) )
				return true;
			
			// the mapping may still be queued on the lazy thread, so wait for it and try again
			Flush( FlushBehavior.MemoryOnly );
			
			if( TryGetResourceIDFromRuntimeResourceID( ridResource, out resolvedID ) )
				return true;
			
			return false;
		}
		
		/// Make sure that all the changes are saved to disk before returning
		public void Flush()
		{
			Flush( FlushBehavior.SaveToDisk );
		}
		
		public string ResolveRuntimeResourceID( ulong hex64 )
		{
			RuntimeResourceID ridResource = RuntimeResourceID.FromULong( hex64 );
			Flush( FlushBehavior.MemoryOnly );
			ResourceID idResource;
			if( !TryGetResourceIDFromRuntimeResourceID( ridResource, out idResource ) )
				return "";
			return idResource.AsString();
		}
		
		
		bool TryGetResourceIDFromRuntimeResourceID( RuntimeResourceID ridResource, out ResourceID resolvedID )
		{
			if( ridResource.IsEmpty )
			{
				resolvedID = null;
				return false;
			}
			
			bool found;
			using( runtimeResourceIDsRegistryLock.ReadLock() )
			{
				found = runtimeResourceIDsToResourceIDs.TryGetValue( ridResource, out resolvedID );
			}
			return found;
		}
		
		void LoadFrom( string filename )
		{
			lastFilenameUsed = filename;
			if( !File.Exists( filename ) )
				return;
			try
			{
				using( FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.Read ) )
				using( GZipStream gz = new GZipStream( fs, CompressionMode.Decompress ) )
				using( StreamReader sr = new StreamReader( gz ) )
				{
					string line;
					// each line is checked on its own; a corrupted line is reported and skipped
					using( runtimeResourceIDsRegistryLock.WriteLock() )
					{
						while( (line = sr.ReadLine()) != null )
						{
							// A line holds the key text, then a space, then the URI from offset
							// 19. Anything shorter than 20 characters has no room for a URI.
							if( line.Length < 20 )
							{
								TraceSink.TraceWarning( messageTag, "{0} is corrupted! line is too short: {1}", filename, line );
								continue;
							}
							
							ulong hex64;
							// Reads the 16 hex digits that start at offset 1, so the first
							// character of the key text is skipped.
							if( !ulong.TryParse( line.Substring(1, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex64 ) )
							{
								TraceSink.TraceWarning( messageTag, "{0} is corrupted! can't parse line: {1}", filename, line );
								continue;
							}
							
							string uriString = line.Substring( 19 );
							ResourceID idResource = ResourceID.CreateUniqueFromURI( uriString );
							if( !idResource.IsValid )
							{
								TraceSink.TraceWarning( messageTag, "{0} is corrupted! invalid id in: {1}", filename, line );
								continue;
							}
							
							RuntimeResourceID ridResource = RuntimeResourceID.FromULong(hex64);
							// Entries loaded from disk do not mark the map as changed unless they
							// collide, so a plain load never causes a save.
							AddEntry( ridResource, idResource, true ); // note we parse from final representation never saving back! readback == our memrep != final representation (auto reparse encoding when saving out)
						}
					}
				}
			}
			catch( Exception e )
			{
				TraceSink.TraceWarning(messageTag, "Failed to load RuntimeResourceID mappings from '{0}' - error: {1} ", filename, e);
			}
		}
		
		void SaveIfNeeded()
		{
			// This flag is read and cleared only on the lazy thread, so it needs no lock.
			if( ! changedSinceLastSave )
				return;
			
			DateTime start = DateTime.Now;
			StringBuilder sb = new StringBuilder();
			// The text is built under the read lock, and the file is written after the lock is
			// released, so lookups are not blocked during disk I/O.
			using( runtimeResourceIDsRegistryLock.ReadLock() )
			{
				foreach( KeyValuePair< RuntimeResourceID, ResourceID > entry in runtimeResourceIDsToResourceIDs )
				{
					sb.AppendLine( string.Format( "{0} {1}", entry.Key, entry.Value ) );
				}
			}
			try
			{
				// The file is written inside a FileTransaction. If the write throws, the flag
				// stays set and the next timer tick tries again.
				using( FileTransaction ft = new FileTransaction("SaveIfNeeded") )
				using( FileStream fs = ft.CreateFileStream(lastFilenameUsed, FileMode.Create, FileAccess.Write) )
				using( GZipStream gz = new GZipStream( fs, CompressionMode.Compress ) )
				using( StreamWriter sw = new StreamWriter( gz ) )
				{
					sw.Write(sb.ToString());
				}
				TraceSink.TracePrint( messageTag, "Saved {0} RuntimeResourceID mappings to '{1}' in {2}", runtimeResourceIDsToResourceIDs.Count, lastFilenameUsed, DateTime.Now - start);
				changedSinceLastSave = false;
			}
			catch( Exception e )
			{
				TraceSink.TraceError( messageTag, "Error while saving RIDs database to '{0}': {1}", lastFilenameUsed, e );
			}
		}
		
		bool TryStartVSAddinSupport()
		{
			try
			{
				// Only one server instance is allowed. Message mode means each reply goes out as a
				// single message.
				pipeVS = new NamedPipeServerStream("ResourceServer.RuntimeResourceIDResolver", PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
			}
			catch( Exception e ) when( e is IOException || e is PlatformNotSupportedException )
			{
				TraceSink.TraceWarning( messageTag, "Couldn't create pipe for VSAddin, are you running multiple ResourceServer instances? The first instance will be resolving RIDs. Exception: {0}", e );
				return false;
			}
			
			// Set to null first so the lambda can refer to itself and re-arm the wait.
			AsyncCallback onPipeClientDelegate = null; // must be declared before the delegate refers to itself
			onPipeClientDelegate = delegate(IAsyncResult result)
			{
				if(isResolverShuttingDown) return; // just in case
				
				try
				{
					pipeVS.EndWaitForConnection( result );
					
					byte[] buf = new byte[8];
					pipeVS.Read(buf, 0, 8);
					ulong hex64 = 0;
					// The 8 bytes are read as a little-endian ulong. For example, bytes 01 00 00
					// 00 00 00 00 00 give 1.
					for( int i = 7; i >= 0; --i )
					{
						hex64 = (hex64 << 8) | buf[i];
					}
					
					RuntimeResourceID ridResource = RuntimeResourceID.FromULong(hex64);
					Flush(FlushBehavior.MemoryOnly); // make sure we know about everything that the resource server knows about
					ResourceID resolvedID;
					if( !TryGetResourceIDFromRuntimeResourceID(ridResource, out resolvedID) )
						resolvedID = new ResourceID();
					buf = Encoding.ASCII.GetBytes( resolvedID.AsString() );
					
					pipeVS.Write(buf, 0, buf.Length );
					pipeVS.WaitForPipeDrain();
				}
				catch( Exception e )
				{
					if( ! isResolverShuttingDown )
					{
						TraceSink.TraceError( messageTag, "VSresolver exception: {0}", e.ToString() );
					}
					else
					{
						return; // just silence in that case
					}
				}
				
				// The pipe allows only one instance, so it must disconnect before it can accept
				// the next client.
				pipeVS.Disconnect();
				pipeVS.BeginWaitForConnection(onPipeClientDelegate, null );
			};
			
			pipeVS.BeginWaitForConnection(onPipeClientDelegate, null );
			
			return true;
		}
		
		bool TryStartWCFSupport()
		{
			Uri address = new Uri( "net.pipe://localhost/RuntimeResourceIDsResolver" );
			NetNamedPipeBinding binding = new NetNamedPipeBinding();
			
			try
			{
				host = new ServiceHost( this );
				host.AddServiceEndpoint( typeof( IRuntimeResourceIDsResolver ), binding, address );
				
				host.Open();
				return true;
			}
			catch( AddressAlreadyInUseException e )
			{
				TraceSink.TraceWarning( messageTag, "Couldn't create WCF listener for RIDs Resolution, are you running multiple ResourceServer instances? The first instance will be resolving RIDs. Exception: {0}", e );
				return false;
			}
		}
		
		void AddEntry(RuntimeResourceID ridResource, ResourceID idResource, bool fromDiskDB = false )
		{
			if( ! idResource.IsValid )
			{
				return;
			}
			
			ResourceID existingID;
			// Called with the write lock already held, or during the load, so it does not lock.
			if(runtimeResourceIDsToResourceIDs.TryGetValue(ridResource, out existingID))
			{
				if(idResource != existingID)
				{
					string error = string.Format( "HASH COLLISION DETECTED! same rid:{0} for {1} and {2}\nPLEASE REPORT THIS TO THE CORE TEAM!", ridResource, idResource, existingID );
					TraceSink.TraceError( messageTag, error );
					G2Debug.Fail( error );
				}
				// else - nothing to do, we have mapping

				// If there was a hash collision during load, then we need to save back the changed DB
				// This will not happen the next time we save but that's fine as the collision was an error anyway
				if(fromDiskDB)
					changedSinceLastSave = true;
			}	else	{
				runtimeResourceIDsToResourceIDs[ridResource] = idResource;

				if(!fromDiskDB)
					changedSinceLastSave = true;
			}
		}
		
		void AtomicAddEntry( RuntimeResourceID ridResource, ResourceID idResource )
		{
			bool containsKey;
			using( runtimeResourceIDsRegistryLock.ReadLock() )
			{
				containsKey = runtimeResourceIDsToResourceIDs.ContainsKey( ridResource );
			}
			
			if( !containsKey )
			{
				// We need to check again in case multiple threads got in here at the same time and the first one to get the lock added the entry.
				using( runtimeResourceIDsRegistryLock.UpgradeableReadLock() )
				{
					// This is checked again under the upgradeable lock, because another thread may
					// have added the key after the first check.
					if( !runtimeResourceIDsToResourceIDs.ContainsKey( ridResource ) )
					{
						// ridResource is a known value type, so we're not worried about it partially being overwritten while being read elsewhere
						
						using( runtimeResourceIDsRegistryLock.WriteLock() )
						{
							try
							{
								AddEntry( ridResource, idResource );
							}
							catch( System.Exception )
							{
								TraceSink.TraceError( messageTag, "error adding: {0} for id: {1}", ridResource, idResource );
								throw;
							}
						}
					}
				}
			}
		}
		
		enum FlushBehavior
		{
			SaveToDisk,
			MemoryOnly
		}
		
		void Flush(FlushBehavior behavior)
		{
			if( behavior == FlushBehavior.SaveToDisk )
			{
				// The save is queued before the fence, so waiting on the fence also waits for the
				// save to finish.
				lazyThread.Queue( SaveIfNeeded );
			}
			
			// wait for everything queued so far
			lock(lazyThreadPriorityControl)
			{
				lazyThread.SetPriority(ThreadPriority.AboveNormal);
				// The fence is signalled once everything queued before it has run.
				lazyThread.AddFence().WaitOne();
				lazyThread.SetPriority(ThreadPriority.BelowNormal);
			}
		}
	}
}
