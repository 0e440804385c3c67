/*
 * Keeps a SQL Server Compact database of scanned resources, with their parents, types,
 * cross-references and string properties, and runs all instance database work on one
 * WorkStealingTaskScheduler. Public methods run on caller threads: they validate input, then
 * either block on the scheduler with RunTask or queue work with BeginTask and stream rows back
 * through a BlockingCollection that the caller consumes. The *Internal methods run on the
 * scheduler and share the open connection and the lazily built MD2Accelerators helpers.
 * CreateOrUpgradeDB opens or builds the file and then sets a named event, which constructors given
 * waitForConnection poll for. Static helpers split enumerations into batches and dump or repair a
 * database file.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace MetaDB
{
	public sealed class MetaData2 : DisposableSingleton<MetaData2>
	{
		/// <summary>
		/// Polled by the long table scans below, which stop early when it returns true; while none
		/// is set through SetShutDownPending, the scans run to the end.
		/// </summary>
		public delegate bool IsShutDownPending();

		/// <summary>
		/// Result of GetCreateMethod; the numeric values are fixed explicitly.
		/// </summary>
		public enum CreateMethod : int
		{ 
			Nothing = 0,
			Create  = 1,
			Upgrade = 2,
		}

		/// <summary>
		/// One node of the map built by GetResourceMapInternal: the paths whose parent is this
		/// resource, and its property values keyed by name.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "They are contained within a class, so fine")]
		public class ResourceInformation
		{
			public ResourceInformation()
			{
				Children	= new List<ResourceID>();
				Properties	= new Dictionary<string, string>();
			}

			public List<ResourceID> Children { get; set; }

			public Dictionary<string, string> Properties { get; set; }
		}

		/// <summary>
		/// Read-only snapshot of one resource_files row, with both ids resolved back to paths and
		/// the stored binary time turned back into a DateTime.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "They are contained within a class, which is internal, so fine")]
		public sealed class ResourceFile
		{
			/// <summary>
			/// Internal, so only this assembly builds instances; GetResourcesFileChildrenInternal
			/// fills them from query rows.
			/// </summary>
			[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "It is/will be an instance member")]
			internal ResourceFile(ResourceID id, ResourceID parentId, int scannerVersion, DateTime lastScanned)
			{
				ID				= id;
				ParentId		= parentId;
				ScannerVersion	= scannerVersion;
				LastScanned		= lastScanned;
			}

			public ResourceID ID { get; private set; }

			public ResourceID ParentId { get; private set; }

			public int ScannerVersion { get; private set; }

			public DateTime LastScanned { get; private set; }
		}

		/// <summary>
		/// Loads the SQL CE native runtime first, then opens or creates the manual-reset named
		/// event before any task is queued, so the wait task below always has a handle.
		/// </summary>
		public MetaData2(bool waitForConnection)
		{
			SqlServerCeInit.Initialize();

			this.dbReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, dbReadyEventName);

			// Queued rather than run, so the constructor returns at once; any later task the
			// scheduler runs before this one finishes would see a null connection.
			BeginTask(() =>
				{
					if(!waitForConnection)
						return;

					// Mono shares no named events between processes; there the scanner's ready
					// signal cannot arrive, and an existing database file stands for it.
					while(!this.dbReadyEvent.WaitOne(1000) && !File.Exists(DbPath))
					{
					}
					// Reached only after the event fires or the file exists, polling once per
					// second; without waitForConnection the connection stays null until
					// CreateOrUpgradeDB opens it.
					this.connection = GetConnection(GetConnectionString(DbPath));
				});
		}

		/// <summary>
		/// Recomputed on every read from the current ProjectPath, so it follows any change to the
		/// project path.
		/// </summary>
		public static string DbPath
		{
			get
			{
				return Path.Combine(PathUtil.GetCanonicalPath(ProjectPath.Path), "g2metadata2.sdf");
			}
		}

		/// <summary>
		/// Installs the callback the scans poll; passing null turns polling off again.
		/// </summary>
		public void SetShutDownPending(IsShutDownPending shutDownPending)
		{
			this.pendingShutdown = shutDownPending;
		}

		/// <summary>
		/// The handler sets cancelQuery to true to stop any further batches from being delivered.
		/// </summary>
		public delegate void					QueryBatchHandler<in T>(IEnumerable<T> collection, out bool cancelQuery);
		public delegate void					QueryCompletedHandler();
		
		/// <summary>
		/// A pool work item enumerates the collection into a shared list while this thread wakes
		/// every batchTime, swaps the list for a fresh one under the lock, and hands over what has
		/// gathered. For a 2.5 second enumeration and a one second batchTime, the handler is called
		/// about three times, the last with the tail. A batch may be empty when nothing arrived in
		/// a window, and completeHandler runs once in every case.
		/// </summary>
		public static void TimedBatchQuery<T>(IEnumerable<T> collection, TimeSpan batchTime, QueryBatchHandler<T> batchHandler, 
			QueryCompletedHandler completeHandler)
		{
			var results = new List<T>(128);
			var resultsLock = new object();
			var cancelled = false;
			var queryCompleteEvent = new ManualResetEvent(false);

			// The producer checks the cancelled flag only after adding each element, so it stops
			// at most one element after cancellation is seen.
			ThreadPoolHelper.QueueUserWorkItem(_ =>
				{
					foreach(var e in collection)
					{
						lock(resultsLock)
							results.Add(e);

						if(cancelled)
							break;
					}
					
					queryCompleteEvent.Set();
				}, null);

			bool queryComplete = false;
			try
			{
				do
				{
					// The swap below runs even when the wait reports completion, so the final
					// elements are delivered in that same pass before the loop ends.
					queryComplete = queryCompleteEvent.WaitOne(batchTime);
					
					// On shutdown this breaks before the swap, so elements gathered since the last
					// batch are dropped.
					if(ThreadPoolHelper.IsShutdownPending())
					{
						cancelled = true;
						break;
					}

					List<T> curResults;
					lock(resultsLock)
					{
						// Handing over the whole list and replacing it lets the handler work
						// outside the lock while the producer keeps adding.
						curResults	= results;
						results		= new List<T>(128);
					}

					batchHandler(curResults, out cancelled);
				}
				while(!queryComplete && !cancelled);
			}
			finally
			{
				// double-check we're complete
				if(!queryComplete)
				{
					cancelled = true;
					queryCompleteEvent.WaitOne();
				}
		
				queryCompleteEvent.Close();				

				// Runs after the producer has finished, whether the loop completed, was cancelled
				// or threw.
				completeHandler();
			}
		}

		/// <summary>
		/// The generator is invoked on the pool thread, so building the enumeration does not block
		/// the caller; TimedBatchQuery then queues its own producer work item.
		/// </summary>
		public static void TimedBatchQueryAsync<T>(Func<IEnumerable<T>> collectionGenerator, TimeSpan batchTime,
			QueryBatchHandler<T> batchHandler, QueryCompletedHandler completeHandler)
		{
			ThreadPoolHelper.QueueUserWorkItem(_ =>
				TimedBatchQuery(collectionGenerator(), batchTime, batchHandler, completeHandler), null);
		}

		/// <summary>
		/// Delivers elements in groups of exactly batchSize plus one smaller tail: seven elements
		/// with batchSize 3 give batches of 3, 3 and 1. The same list instance is passed each time
		/// and cleared afterward, so a handler must copy what it keeps. A batchSize of zero never
		/// matches the count after an Add, so everything arrives as the tail. A negative batchSize
		/// throws in the List constructor, and completeHandler still runs.
		/// </summary>
		public static void FixedBatchQuery<T>(IEnumerable<T> collection, int batchSize,
			QueryBatchHandler<T> batchHandler, QueryCompletedHandler completeHandler)
		{
			try
			{
				var batchResults = new List<T>(batchSize);
				
				foreach(var e in collection)
				{
					// Shutdown returns without delivering the partly filled batch.
					if(ThreadPoolHelper.IsShutdownPending())
						return;

					batchResults.Add(e);
					if(batchResults.Count != batchSize)
						continue;

					bool cancelled;					
					batchHandler(batchResults, out cancelled);
					if(cancelled)
						return;

					batchResults.Clear();
				}

				if(batchResults.Count > 0)
				{
					// Cancellation of the tail batch changes nothing, since no elements remain.
					bool cancelled;
					batchHandler(batchResults, out cancelled);
				}
			}
			finally
			{
				completeHandler();
			}
		}

		public static void FixedBatchQueryAsync<T>(Func<IEnumerable<T>> collectionGenerator, int batchSize,
			QueryBatchHandler<T> batchHandler, QueryCompletedHandler completeHandler)
		{
			// The generator runs on the pool thread, as in TimedBatchQueryAsync.
			ThreadPoolHelper.QueueUserWorkItem(_ =>
				FixedBatchQuery(collectionGenerator(), batchSize, batchHandler, completeHandler), null);
		}

		/// <summary>
		/// Returns Nothing whenever the database file exists. Otherwise it returns Create when
		/// IsDatabaseValidAndCurrent reports false and Upgrade when it reports true.
		/// </summary>
		public CreateMethod GetCreateMethod()
		{
			if(File.Exists(DbPath))
				return CreateMethod.Nothing;

			if(!MetaDataDataContext.IsDatabaseValidAndCurrent())
				return CreateMethod.Create;

			return CreateMethod.Upgrade;
		}

		/// <summary>
		/// Must be called off the scheduler thread, since every step blocks on a scheduler task.
		/// With an existing file it only opens the connection. Otherwise it creates the file, the
		/// tables and a version row of 1, then copies data from MetaDataDataContext when
		/// IsDatabaseValidAndCurrent reports true. The named ready event is set on every exit path,
		/// even on failure, so waiting constructors are released.
		/// </summary>
		public void CreateOrUpgradeDB()
		{
			// NOTE: It is normally bad to block until a task is finished, but this is run
			// strictly at startup (actually before startup).
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			try
			{
				// does the meta-data database exist?
				{
					var connectionString = GetConnectionString(DbPath);
					
					if(File.Exists(DbPath))
					{
						// The early return still passes through the finally block, so the ready
						// event is set on this path too.
						RunTask(() =>
							{
								this.connection = new SqlCeConnection(connectionString);
								this.connection.Open();
							});
						return;
					}

					// new table definitions
					var tableDefinitions = new[]
						{
							new SqlCeTableDefinition("version", "version_number INT"),
							new SqlCeTableDefinition("resource_ids", "id INT IDENTITY, resource_id NVARCHAR(512) NOT NULL, CONSTRAINT PK_id PRIMARY KEY(id)", "resource_id"),
							new SqlCeTableDefinition("resource_types", "id INT IDENTITY, resource_type NVARCHAR(64) NOT NULL, CONSTRAINT PK_id PRIMARY KEY(id)", "resource_type"),
							new SqlCeTableDefinition("property_names", "id INT IDENTITY, property_name NVARCHAR(64) NOT NULL, CONSTRAINT PK_id PRIMARY KEY(id)", "property_name"),
							new SqlCeTableDefinition("resources", "id INT, parent_id INT, type INT, file_id INT, CONSTRAINT PK_id PRIMARY KEY(id)", "parent_id", "file_id"),
							new SqlCeTableDefinition("resource_files", "id INT, parent_id INT, scanner_version INT, last_scanned BIGINT, CONSTRAINT PK_id PRIMARY KEY(id)", "parent_id"),
							new SqlCeTableDefinition("resource_references", "source_id INT, source_file_id INT, destination_id INT, PRIMARY KEY(source_id, destination_id)", "source_id", "source_file_id", "destination_id"),
							new SqlCeTableDefinition("properties", "resource_id INT, property_id INT, value ntext, file_id INT, PRIMARY KEY(resource_id, property_id)", "property_id", "resource_id", "file_id"),
							new SqlCeTableDefinition("contributing_files", "resource_id INT, contributes_to INT, CONSTRAINT PK_id PRIMARY KEY(resource_id, contributes_to)", "resource_id", "contributes_to"),
						};

					TraceSink.TraceInfo("MetaData2", string.Format("Creating meta-database: {0}", DbPath));
	
					// create database 
					RunTask(() =>
						{
							using(var engine = new SqlCeEngine(connectionString))
								engine.CreateDatabase();

							this.connection = new SqlCeConnection(connectionString);
							this.connection.Open();
						});

					// create tables & version
					RunTask(() =>
						{
							foreach(var definition in tableDefinitions)
								definition.CreateTable(this.connection);
			
							using(var versionAccessor = new SqlCeTableAccessor("version", this.connection, this.scheduler))
							{
								// Column 0 of the single version row holds the layout number 1.
								versionAccessor.Record.SetValue(0, 1);
								versionAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
							}
						});
				}
				TraceSink.TraceInfo("MetaData2", "Meta-database created");
				
				// do we need to upgrade an *old* meta-database?
				if(!MetaDataDataContext.IsDatabaseValidAndCurrent())
					return;

				// previous version of meta-data database exists, we should convert it
				TraceSink.TraceInfo("MetaData2", "Upgrading previous meta-database to current layout");
				RunTask(() =>
					{
						using(var resourceIDAccessor	= new SqlCeTableAccessor("resource_ids",	this.connection, this.scheduler))
						using(var resourceTypeAccessor	= new SqlCeTableAccessor("resource_types",	this.connection, this.scheduler))
						using(var propertyNameAccessor	= new SqlCeTableAccessor("property_names",	this.connection, this.scheduler))
						{
							// cache tables
							var cachedResourceIDTable	= new Dictionary<ResourceID, int>();
							// Type and property-name lookups ignore case, so names differing only
							// in case share one id.
							var cachedTypeTable			= new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
							var cachedPropertyNamesTable = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

							// setup functors
							Func<string, int> GetResourceID	= id =>
								{
									G2Debug.Assert(!EnumerableUtil.IsNullOrEmpty(id));

									var idAsResID = new ResourceID(id);

									int tempId;
									if(cachedResourceIDTable.TryGetValue(idAsResID, out tempId))
										return tempId;

									resourceIDAccessor.Record.SetValue(1, id);
									resourceIDAccessor.InsertRecord(DbInsertOptions.PositionOnInsertedRow);
									tempId = (int)resourceIDAccessor.ResultSet.GetValue(0);

									cachedResourceIDTable.Add(idAsResID, tempId);
									return tempId;
								};			
							Func<string, int> GetTypeName	= resourceType =>
								{
									G2Debug.Assert(resourceType != null);

									int tempId;
									if(cachedTypeTable.TryGetValue(resourceType, out tempId))
										return tempId;

									resourceTypeAccessor.Record.SetValue(1, resourceType);
									resourceTypeAccessor.InsertRecord(DbInsertOptions.PositionOnInsertedRow);
									tempId = (int)resourceTypeAccessor.ResultSet.GetValue(0);

									cachedTypeTable.Add(resourceType, tempId);
									return tempId;
								};
							Func<string, int> GetPropertyName = propertyName =>
								{
									G2Debug.Assert(!EnumerableUtil.IsNullOrEmpty(propertyName));

									int tempId;
									if(cachedPropertyNamesTable.TryGetValue(propertyName, out tempId))
										return tempId;

									propertyNameAccessor.Record.SetValue(1, propertyName);
									propertyNameAccessor.InsertRecord(DbInsertOptions.PositionOnInsertedRow);
									tempId = (int)propertyNameAccessor.ResultSet.GetValue(0);

									cachedPropertyNamesTable.Add(propertyName, tempId);
									return tempId;
								};

							using(var oldContext = new MetaDataDataContext(false))
							{
								// Resources
								TraceSink.TraceInfo("MetaData2", "Updating resource table");
								using(var resourceAccessor = new SqlCeTableAccessor("resources", this.connection, this.scheduler))
								{
									foreach(var r in oldContext.Resources)
									{
										resourceAccessor.Record.SetValue(0, GetResourceID(r.ID));
										// An empty parent path is stored as -1, an id that no
										// resource_ids row will carry; GetResourceMapInternal
										// caches such a parent as null and lists the resource
										// under no parent.
										var parent = -1;
										if(!EnumerableUtil.IsNullOrEmpty(r.ParentID))
											parent = GetResourceID(r.ParentID);
										resourceAccessor.Record.SetValue(1, parent);
										resourceAccessor.Record.SetValue(2, GetTypeName(r.Type));
										resourceAccessor.Record.SetValue(3, GetResourceID(r.FileID));

										resourceAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
									}
								}
								TraceSink.TraceInfo("MetaData2", "Resource table updated");

								// Resource files
								TraceSink.TraceInfo("MetaData2", "Updating resource-files table");
								using(var resourceFilesAccessor = new SqlCeTableAccessor("resource_files", this.connection, this.scheduler))
								{
									foreach(var rf in oldContext.ResourceFiles)
									{
										resourceFilesAccessor.Record.SetValue(0, GetResourceID(rf.ID));
										resourceFilesAccessor.Record.SetValue(1, GetResourceID(rf.ParentID));
										resourceFilesAccessor.Record.SetValue(2, rf.ScannerVersion);
										// Times are stored as DateTime.ToBinary values in the
										// BIGINT column, and readers restore them with
										// DateTime.FromBinary.
										resourceFilesAccessor.Record.SetValue(3, rf.LastScanned.ToBinary());

										resourceFilesAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
									}
								}
								TraceSink.TraceInfo("MetaData2", "Resource-files table updated");

								// Resource references
								TraceSink.TraceInfo("MetaData2", "Updating resource-references table");
								using(var resourceReferenceAccessor = new SqlCeTableAccessor("resource_references", this.connection, this.scheduler))
								{
									foreach(var rr in oldContext.ResourceReferences)
									{
										resourceReferenceAccessor.Record.SetValue(0, GetResourceID(rr.SourceID));
										resourceReferenceAccessor.Record.SetValue(1, GetResourceID(rr.SourceFileID));
										resourceReferenceAccessor.Record.SetValue(2, GetResourceID(rr.DestinationID));

										resourceReferenceAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
									}
								}
								TraceSink.TraceInfo("MetaData2", "Resource-references table updated");

								// Properties
								TraceSink.TraceInfo("MetaData2", "Updating properties table");
								using(var propertyAccessor = new SqlCeTableAccessor("properties", this.connection, this.scheduler))
								{
									foreach(var p in oldContext.Properties)
									{
										propertyAccessor.Record.SetValue(0, GetResourceID(p.ResourceID));
										propertyAccessor.Record.SetValue(1, GetPropertyName(p.Name));
										propertyAccessor.Record.SetValue(2, p.Value);
										propertyAccessor.Record.SetValue(3, GetResourceID(p.FileID));

										propertyAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
									}
								}
								TraceSink.TraceInfo("MetaData2", "Properties table updated");
							}
						}					
					});
				TraceSink.TraceInfo("MetaData2", "Meta-database upgraded");
			}
			finally
			{
				// Set on success and on failure alike; it is a manual-reset event, so it stays
				// signalled for every later waiter.
				this.dbReadyEvent.Set();
			}
		}

		#region DumpAsText

		/// <summary>
		/// Opens its own connection with the same connection string as GetConnectionString and
		/// writes all nine tables in the order CreateOrUpgradeDB creates them; it needs no
		/// MetaData2 instance or scheduler.
		/// </summary>
		public static void DumpAsText(string dbPath, TextWriter output)
		{
			// setup connection
			var connectionString	= $"Data Source={dbPath};Max Database Size = 4091";
			var connection			= new SqlCeConnection(connectionString);
			connection.Open();
	
			output.WriteLine($"Database contents of : {dbPath}");
			DumpTableAsText(connection, output, "version");
			DumpTableAsText(connection, output, "resource_ids");
			DumpTableAsText(connection, output, "resource_types");
			DumpTableAsText(connection, output, "property_names");
			DumpTableAsText(connection, output, "resources");
			DumpTableAsText(connection, output, "resource_files");
			DumpTableAsText(connection, output, "resource_references");
			DumpTableAsText(connection, output, "properties");
			DumpTableAsText(connection, output, "contributing_files");
		}

		#endregion
		
		#region Fix DB

		/// <summary>
		/// Maintenance entry point on a raw file path: repairs corrupted rows, reports resource ids
		/// that end in a slash, then rebuilds a resources row for every resource_files row that
		/// lacks one, and finally compacts the file.
		/// </summary>
		public static void FixDB(string dbPath, TextWriter output)
		{
			// build the connection to the database
			var connectionString	= $"Data Source={dbPath};Max Database Size = 4091";
			// we must repair before establishing the connection, (apparently)
			var engine = new SqlCeEngine(connectionString);
			// Repair runs on the closed file; the connection is opened only afterward.
			engine.Repair(connectionString, RepairOption.RecoverCorruptedRows);

			// open the connection
			var connection			= new SqlCeConnection(connectionString);
			connection.Open();

			// cache type id's
			var resourceTypeIdToString	= new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			using(var dicCmd = new SqlCeCommand("resource_types", connection))
			{
				dicCmd.CommandType = CommandType.TableDirect;
				using(var dicRS = dicCmd.ExecuteResultSet(ResultSetOptions.None))
				{
					while(dicRS.Read())
					{
						var id	= dicRS.GetInt32(0);
						var res	= dicRS.GetString(1);
						resourceTypeIdToString.Add(res, id);
					}
				}
			}

			// look for dud resource-ids
			output.WriteLine("Detecting invalid resource paths");
			var resourceIDsMap			= new Dictionary<int, string>();
			{
				var resourceIDsToFix		= new Dictionary<int, string>();
				using(var rsIDCmd = new SqlCeCommand("resource_ids", connection))
				{
					rsIDCmd.CommandType = CommandType.TableDirect;
					using(var rsIDRS = rsIDCmd.ExecuteResultSet(ResultSetOptions.None))
					{
						while(rsIDRS.Read())
						{
							var id	= rsIDRS.GetInt32(0);
							var res	= rsIDRS.GetString(1);

							// A path ending in a slash counts as invalid unless it ends in ":/":
							// "res/a/" is flagged while "res:/" is not. Flagged ids are only
							// reported, never changed.
							if(res.EndsWith("/") && !res.EndsWith(":/"))
								resourceIDsToFix.Add(id, res);
							
							// Every id is kept, flagged or not, so orphan repair below can turn
							// file ids back into paths.
							resourceIDsMap.Add(id, res);
						}
					}
				}

				output.WriteLine("{0} invalid resource ids detected", resourceIDsToFix.Count);
				foreach(var kvp in resourceIDsToFix)
					output.WriteLine(kvp.Value);

				// find resource-files that have no corresponding resource
				var orphanMap	= new Dictionary<int, int>();
				using(var resCmd = new SqlCeCommand("resources", connection))
				using(var resFileCmd = new SqlCeCommand("resource_files", connection))
				{
					resCmd.CommandType = CommandType.TableDirect;
					resCmd.IndexName = "PK_id";
					resFileCmd.CommandType = CommandType.TableDirect;
	
					using(var resRS = resCmd.ExecuteResultSet(ResultSetOptions.None))
					using(var resFileRS = resFileCmd.ExecuteResultSet(ResultSetOptions.Scrollable))
					{
						while(resFileRS.Read())
						{
							var id					= resFileRS.GetInt32(0);
							var res					= resFileRS.GetInt32(1);

							// Seeking the resources primary key with the file id works because a
							// file's own resources row, where one exists, shares its id with the
							// file, as CreateDirectoryInternal also shows.
							if(resRS.Seek(DbSeekOptions.FirstEqual, id))
								continue;

							orphanMap.Add(id, res);
						}
					}
				}

				output.WriteLine("{0} resource files with no corresponding resource detected", orphanMap.Count);

				if(orphanMap.Count != 0)
				{
					using(var cmd = connection.CreateCommand())
					{
						cmd.CommandType = CommandType.TableDirect;
						cmd.CommandText = "resources";
						var restoreRS	= cmd.ExecuteResultSet(ResultSetOptions.Updatable);

						foreach(var kvp in orphanMap)
						{
							// The indexer throws when a file id has no resource_ids row.
							output.WriteLine("Fixing: {0}", resourceIDsMap[kvp.Key]);

							// get the resource-type
							var resID = new ResourceID(resourceIDsMap[kvp.Key]);
							int resType;
							// The type is chosen from the path's extension; an extension with no
							// type row yet gets one inserted and cached.
							if(!resourceTypeIdToString.TryGetValue(resID.Extension, out resType))
							{
								using(var typeCmd = connection.CreateCommand())
								{
									typeCmd.CommandType = CommandType.TableDirect;
									typeCmd.CommandText = "resource_types";
									var typeRS = typeCmd.ExecuteResultSet(ResultSetOptions.Updatable);
									var newRecord = typeRS.CreateRecord();
									newRecord.SetValue(1, resID.Extension);
									typeRS.Insert(newRecord, DbInsertOptions.PositionOnInsertedRow);
								
									resType = (int)typeRS.GetValue(0);
									resourceTypeIdToString.Add(resID.Extension, resType);
								}
							}	

							// The rebuilt row uses the file id as the resource id and as its own
							// file_id, the orphan's parent as parent_id, and the type found above.
							var newRec = restoreRS.CreateRecord();
							newRec.SetValue(0, kvp.Key);
							newRec.SetValue(1, kvp.Value);
							newRec.SetValue(2, resType);
							newRec.SetValue(3, kvp.Key);
							restoreRS.Insert(newRec, DbInsertOptions.KeepCurrentPosition);
						}
					}
				}
				
				// close the connection & compact
				connection.Close();
				engine.Compact(connectionString);
			}
		}

		#endregion
		
		/// <summary>
		/// Streams the paths whose parent is id; enumeration blocks until rows arrive and ends once
		/// the query task calls CompleteAdding.
		/// </summary>
		public IEnumerable<ResourceID> GetResourceChildren(ResourceID id)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
            
			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => GetResourceChildrenInternal(id, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// Streams the destinations of references recorded with id as their source.
		/// </summary>
		public IEnumerable<ResourceID> GetReferencedResources(ResourceID id)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
            
			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => GetReferencedResourcesInternal(id, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// Streams the sources of references whose destination is id, the reverse of
		/// GetReferencedResources.
		/// </summary>
		public IEnumerable<ResourceID> GetReferencingResources(ResourceID id)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => GetReferencingResourcesInternal(id, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// Blocks until the scheduler task returns the whole property map.
		/// </summary>
		public Dictionary<string, string> GetResourceProperties(ResourceID id)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			return RunTask(() => GetResourcePropertiesInternal(id));
		}

		/// <summary>
		/// True when the path has a resource_ids row, which can exist for paths interned only as a
		/// parent or a reference target.
		/// </summary>
		public bool DoesResourceExist(ResourceID resID)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			return RunTask(() => DoesResourceExistInternal(resID));
		}

		public bool DoesResourceFileExist(ResourceID resID)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			return RunTask(() => DoesResourceFileExistInternal(resID));
		}
		
		/// <summary>
		/// Validation runs on the caller's thread, so characters invalid in XML throw XmlException
		/// here before anything is queued. The returned id is the file path's resource_ids id,
		/// which AddResource takes as its fileID.
		/// </summary>
		public int AddResourceFile(ResourceID fileResID, ResourceID parentResID, int scannerVersion, DateTime scanTime)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			ValidateString(fileResID.ToString());
			ValidateString(parentResID.ToString());

			return RunTask(() => AddResourceFileInternal(fileResID, parentResID, scannerVersion, scanTime));
		}

		/// <summary>
		/// Validates synchronously, then queues the insert and returns without waiting; an error
		/// during the insert surfaces on the scheduler rather than here.
		/// </summary>
		public void AddResource(ResourceID resID, ResourceID parentResID, int fileID, string resourceType, 
			List<ResourceID> referencedResources, Dictionary<string, string> properties)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			ValidateString(resID.ToString());
			ValidateString(parentResID.ToString());
			ValidateString(resourceType);

			if(referencedResources != null)
			foreach(var referencedResource in referencedResources)
				ValidateString(referencedResource.ToString());

			if(properties != null)
			{
				foreach(var kvp in properties)
				{
					ValidateString(kvp.Key);
					ValidateString(kvp.Value);
				}
			}
			
			BeginTask(() => AddResourceInternal(resID, parentResID, fileID, resourceType, referencedResources, 
				properties));
		}

		/// <summary>
		/// Streams the paths of resources recorded under the file, then deletes its rows. The
		/// deletion is queued whether or not the returned sequence is ever enumerated.
		/// </summary>
		public IEnumerable<ResourceID> DeleteResourceFile(ResourceID fileResID)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			G2Debug.Assert(fileResID != null);

			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => DeleteResourceFileInternal(fileResID, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// Queued, so the directory rows appear only after earlier scheduler work has run.
		/// </summary>
		public void CreateDirectory(ResourceID directoryResID, ResourceID parentResID)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			ValidateString(directoryResID.ToString());
			ValidateString(parentResID.ToString());
			
			BeginTask(() => CreateDirectoryInternal(directoryResID, parentResID));
		}
		
		public void UpdateResourceFileLastScannedTime(ResourceID fileResID, DateTime newLastScanned)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			BeginTask(() => UpdateResourceFileLastScannedTimeInternal(fileResID, newLastScanned));
		}
		
		/// <summary>
		/// Streams every resource_files row whose path starts with rootPath, excluding rootPath
		/// itself.
		/// </summary>
		public IEnumerable<ResourceFile> GetResourcesFileChildren(ResourceID rootPath)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
            
			var collection = new BlockingCollection<ResourceFile>();
			BeginTask(() => GetResourcesFileChildrenInternal(rootPath, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// The pattern uses % as its only wildcard; FindResourcesInternal turns it into a regular
		/// expression.
		/// </summary>
		public IEnumerable<ResourceID> FindResources(string searchPattern, ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => FindResourcesInternal(searchPattern, rootPath, includedTypes, collection));

			return collection.GetConsumingEnumerable();
		}

		public IEnumerable<ResourceID> FindResources(Regex includeRegex, ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => FindResourcesInternal(includeRegex, rootPath, includedTypes, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// Blocks until the whole map is built; nothing is streamed.
		/// </summary>
		public IEnumerable<KeyValuePair<ResourceID, ResourceInformation>> GetResourceMap(ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			
			return RunTask(() => GetResourceMapInternal(rootPath, includedTypes));
		}
		
		/// <summary>
		/// Exposes each child list as a plain sequence; the lists are the ones built by
		/// GetResourceMapInternal.
		/// </summary>
		public IEnumerable<KeyValuePair<ResourceID, IEnumerable<ResourceID>>> GetChildMap(ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			
			return RunTask(() => GetChildMapInternal(rootPath, includedTypes))
				.Select(kvp => new KeyValuePair<ResourceID, IEnumerable<ResourceID>>(kvp.Key, kvp.Value));
		}
		
		/// <summary>
		/// Returns a task on the scheduler instead of blocking, so unlike the other methods it does
		/// not assert that it runs off the scheduler thread.
		/// </summary>
		public Task<Dictionary<ResourceID, List<ResourceID>>> GetChildMapAsync(ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			return Task.Factory.StartNew(TaskWrapper(() => GetChildMapInternal(rootPath, includedTypes)), 
				CancellationToken.None, TaskCreationOptions.None, this.scheduler);
		}

		public IEnumerable<KeyValuePair<ResourceID, string>> GetResourcesWithProperty(string propertyName)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			var collection = new BlockingCollection<KeyValuePair<ResourceID, string>>();
			BeginTask(() => GetResourcesWithPropertyInternal(propertyName, collection));

			return collection.GetConsumingEnumerable();
		}

		/// <summary>
		/// Each path maps to its resource_ids id, or to -1 when the path has no row.
		/// </summary>
		public Dictionary<ResourceID, int> GetResourcesWithID(IEnumerable<ResourceID> resourceIDs)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			return RunTask(() => GetResourcesWithIDInternal(resourceIDs));
		}
		
		public IEnumerable<ResourceID> GetResourcesOfType(string resourceType)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			var collection = new BlockingCollection<ResourceID>();
			BeginTask(() => GetResourcesOfTypeInternal(resourceType, collection));

			return collection.GetConsumingEnumerable();
		}

		public IEnumerable<KeyValuePair<ResourceID, Dictionary<string, string>>> GetResourcesOfTypeWithProperties(string resourceType)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			return RunTask(() => GetResourcesOfTypeWithPropertiesInternal(resourceType));
		}

		/// <summary>
		/// Finds paths containing characters invalid in XML, collects the files whose resources use
		/// those ids, turns each file id back into a path with a blocking task, and queues deletion
		/// of that file's data. The sequence DeleteResourceFile returns is discarded; the deletion
		/// is still queued.
		/// </summary>
		public void RemoveInvalidResourceIDs()
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			// 1.) get a collection of all invalid resource-ids
			// 2.) get a collection of all resource-files tied to invalid resources
			// 3.) delete each resource-file from the DB
			foreach(var id in GetContainingResourceFiles(GetInvalidResourceIDs()).Select(fileId => RunTask(() => ResourceIDFromIDInternal(fileId))))
			{
				G2Debug.Assert(id != null);

				TraceSink.TraceError("MetaData2", "Deleting scan data for resource-file due to corrupt content: {0}", id);
				DeleteResourceFile(id);
			}
		}
		
		/// <summary>
		/// Asserts that there is no invalid resource-id in the database
		/// </summary>
		public void ValidateResourceIDs()
		{
			// Only a debug assertion; release builds check nothing.
			G2Debug.Assert(!this.scheduler.IsCurrentThread);

			G2Debug.Assert(EnumerableUtil.IsEmpty(GetContainingResourceFiles(GetInvalidResourceIDs())));
		}

		/// <summary>
		/// Queued; see FixInvalidRootIDsInternal for which rows change.
		/// </summary>
		public void FixInvalidRootIDs(IEnumerable<ResourceID> rootIds)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			BeginTask(() => FixInvalidRootIDsInternal(rootIds));
		}
		
		/// <summary>
		/// The table helpers and the connection are disposed inside a scheduler task because their
		/// owners assert the scheduler thread. The scheduler is disposed only after that task has
		/// finished, since RunTask needs it running.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			
			G2Debug.Assert(disposing);
			RunTask(() =>
				{
					DisposableUtil.DisposeAndNull(ref this.accelerators);
					DisposableUtil.DisposeAndNull(ref this.connection);
				});

			DisposableUtil.DisposeAndNull(ref this.scheduler);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Being named, the event is shared by every process that opens this name:
		/// CreateOrUpgradeDB sets it, and constructors given waitForConnection wait on it.
		/// </summary>
		const string dbReadyEventName = "ResourceScanner2_dbReady";

		/// <summary>
		/// Created on first use by the Accelerators property and disposed in Dispose, always on the
		/// scheduler thread.
		/// </summary>
		MD2Accelerators accelerators;
		/// <summary>
		/// True only on a thread while it runs a wrapped task; RunTask asserts it is false so a
		/// task never blocks waiting on another scheduler task.
		/// </summary>
		[ThreadStatic]
		static bool executingTask;

		SqlCeConnection connection;
		readonly EventWaitHandle dbReadyEvent;
		/// <summary>
		/// All instance database access goes through this scheduler; the *Internal methods assert
		/// they run on it and the public methods assert they do not.
		/// </summary>
		WorkStealingTaskScheduler scheduler = new WorkStealingTaskScheduler();

		/// <summary>
		/// Polled inside long scans; null means the scans never stop early.
		/// </summary>
		IsShutDownPending pendingShutdown;

		static SqlCeConnection GetConnection(string connectionString)
		{
			var connection = new SqlCeConnection(connectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Also built inline by DumpAsText and FixDB, which use the same connection string.
		/// </summary>
		static string GetConnectionString(string dbPath)
		{
			return $"Data Source={dbPath};Max Database Size = 4091";
		}

		SqlCeCommand CreateCommand(string commandText)
		{
			return new SqlCeCommand(commandText, this.connection);
		}

		/// <summary>
		/// Marks the thread as running a task for the task's duration, reports any exception
		/// through G2Debug.Fail and rethrows it, so RunTask callers see it through Wait or Result.
		/// </summary>
		static Action TaskWrapper(Action action)
		{
			return () =>
			{
				try
				{
					executingTask = true;
					action();
				}
				catch(Exception exception)
				{
					G2Debug.Fail("Unhandled exception: {0}", exception.Message);
					throw;
				}
				finally
				{
					executingTask = false;
				}
			};
		}

		/// <summary>
		/// Same wrapping as the Action overload, returning the function's result.
		/// </summary>
		static Func<T> TaskWrapper<T>(Func<T> func)
		{
			return () =>
			{
				try
				{
					executingTask = true;
					return func();
				}
				catch(Exception exception)
				{
					G2Debug.Fail("Unhandled exception: {0}", exception.Message);
					throw;
				}
				finally
				{
					executingTask = false;
				}
			};
		}

		/// <summary>
		/// Does not wait; an exception inside the task is reported by the wrapper but never reaches
		/// the caller.
		/// </summary>
		void BeginTask(Action action)
		{
			Task.Factory.StartNew(TaskWrapper(action), CancellationToken.None, TaskCreationOptions.None,
				this.scheduler);
		}

		/// <summary>
		/// Blocks the caller until the task finishes; calling it from inside a task trips the
		/// executingTask assertion.
		/// </summary>
		void RunTask(Action action)
		{
			G2Debug.Assert(!executingTask);
			Task.Factory.StartNew(TaskWrapper(action), CancellationToken.None, TaskCreationOptions.None, 
				this.scheduler).Wait();
		}

		T RunTask<T>(Func<T> action)
		{
			G2Debug.Assert(!executingTask);
			return Task<T>.Factory.StartNew(TaskWrapper(action), CancellationToken.None, TaskCreationOptions.None, 
				this.scheduler).Result;
		}
		
		/// <summary>
		/// Writes the quoted column names, then each row as quoted values with a trailing comma and
		/// space, then a separator line.
		/// </summary>
		static void DumpTableAsText(SqlCeConnection connection, TextWriter output, string tableName)
		{
			output.WriteLine("Table: {0}", tableName);

			using(var cmd = new SqlCeCommand(tableName, connection))
			{
				cmd.CommandType = CommandType.TableDirect;

				using(var rs = cmd.ExecuteResultSet(ResultSetOptions.None))
				{
					for(var i = 0; i < rs.FieldCount; ++i)
						output.Write("\"{0}\" ", rs.GetName(i));
					output.WriteLine();

					while(rs.Read())
					{
						for(var i = 0; i < rs.FieldCount; ++i)
						{
							var val	= rs.GetValue(i);
							output.Write("\"{0}\", ", val);
						}
				
						output.WriteLine();
					}

					output.WriteLine("--------------------------");
				}
			}
		}
		
		/// <summary>
		/// The rows match on the parent's path string through a second alias of resource_ids, so
		/// callers pass a path rather than an id.
		/// </summary>
		void GetResourceChildrenInternal(ResourceID id, BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			
			try
			{
				using(var command = CreateCommand(
					@"
						SELECT self_ids.resource_id
						FROM resources 
						INNER JOIN resource_ids AS self_ids ON resources.id = self_ids.id 
						INNER JOIN resource_ids AS parent_ids ON resources.parent_id = parent_ids.id 
						WHERE parent_ids.resource_id = @id
					"))
				{
					command.Parameters.AddWithValue("@id", id.ToString());

					using(var reader = command.ExecuteReader())
					{
						while(reader.Read())
							collection.Add(new ResourceID(reader.GetString(0)));
					}
				}
			}
			finally
			{
				// Done in finally so that a consumer blocked on the sequence is released even when
				// the query throws.
				collection.CompleteAdding();
			}
		}

		void GetReferencedResourcesInternal(ResourceID id, BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			using(var command = CreateCommand(
				@"
					SELECT destination_ids.resource_id 
					FROM resource_references 
					INNER JOIN resource_ids AS source_ids ON resource_references.source_id = source_ids.id 
					INNER JOIN resource_ids AS destination_ids  ON resource_references.destination_id = destination_ids.id 
					WHERE source_ids.resource_id = @id
				"))
			{
				command.Parameters.AddWithValue("@id", id.ToString());

				using(var reader = command.ExecuteReader())
				{
					while(reader.Read())
						collection.Add(reader.GetString(0).AsResourceID());

					collection.CompleteAdding();
				}
			}
		}

		void GetReferencingResourcesInternal(ResourceID id, BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			using(var command = CreateCommand(
				@"
					SELECT source_ids.resource_id 
					FROM resource_references 
					INNER JOIN resource_ids AS source_ids ON resource_references.source_id = source_ids.id 
					INNER JOIN resource_ids AS destination_ids  ON resource_references.destination_id = destination_ids.id 
					WHERE destination_ids.resource_id = @id
				"))
			{
				command.Parameters.AddWithValue("@id", id.ToString());

				using(var reader = command.ExecuteReader())
				{
					while(reader.Read())
						collection.Add(reader.GetString(0).AsResourceID());

					collection.CompleteAdding();
				}
			}
		}

		/// <summary>
		/// The map ignores case in property names; Add throws if one resource has two names equal
		/// under that comparison.
		/// </summary>
		Dictionary<string, string> GetResourcePropertiesInternal(ResourceID id)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			
			var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			using(var parentCmd = CreateCommand(
				@"
					SELECT property_names.property_name, properties.value
					FROM properties 
					INNER JOIN property_names ON properties.property_id = property_names.id 
					INNER JOIN resource_ids ON properties.resource_id = resource_ids.id 
					WHERE resource_ids.resource_id = @id
				"))
			{
				parentCmd.Parameters.AddWithValue("@id", id.ToString());

				using(var parentRS = parentCmd.ExecuteReader())
				{
					while(parentRS.Read())
					{
						var property	= parentRS.GetString(0);
						var value		= parentRS.GetString(1);

						map.Add(property, value);
					}
				}
			}

			return map;
		}

		/// <summary>
		/// Created lazily on the scheduler thread, so its helpers bind to whichever connection is
		/// open at first use.
		/// </summary>
		MD2Accelerators Accelerators
		{
			get
			{
				G2Debug.Assert(this.scheduler.IsCurrentThread);
				return this.accelerators ?? (this.accelerators = new MD2Accelerators(this));
			}
		}
		
		/// <summary>
		/// Holds lazily created name tables and table accessors, one per table, reused by the
		/// *Internal methods so each call does not reopen a result set. Every member asserts it is
		/// reached on the scheduler thread.
		/// </summary>
		sealed class MD2Accelerators : DisposableUtil.ManagedStrictDisposable
		{
			public MD2Accelerators(MetaData2 md2)
			{
				G2Debug.Assert(md2.scheduler.IsCurrentThread);
				this.md2 = md2;
			}	
			
			public SqlCeNameTable ResourceIDNameTable
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.resourceIDNameTable ?? (this.resourceIDNameTable = new SqlCeNameTable("resource_ids", "resource_id", md2.connection, this.md2.scheduler));
				}
			}
	
			public SqlCeNameTable PropertyNameNameTable
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.propertyNameNameTable ?? (this.propertyNameNameTable = new SqlCeNameTable("property_names", "property_name", md2.connection, this.md2.scheduler));
				}
			}

			public SqlCeNameTable TypeNameNameTable
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.typeNameNameTable ?? (this.typeNameNameTable = new SqlCeNameTable("resource_types", "resource_type", md2.connection, this.md2.scheduler));
				}
			}
	
			public SqlCeTableAccessor ResourceFileAccessor
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.resourceFileAccessor ?? (this.resourceFileAccessor = new SqlCeTableAccessor("resource_files", md2.connection, this.md2.scheduler));
				}
			}
	
			public SqlCeTableAccessor ResourceAccessor
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.resourceAccessor ?? (this.resourceAccessor = new SqlCeTableAccessor("resources", md2.connection, this.md2.scheduler));
				}
			}

			public SqlCeTableAccessor ResourceReferenceAccessor
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.resourceReferenceAccessor ?? (this.resourceReferenceAccessor = new SqlCeTableAccessor("resource_references", md2.connection, this.md2.scheduler));
				}
			}

			public SqlCeTableAccessor PropertyAccessor
			{
				get
				{
					G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
					return this.propertyAccessor ?? (this.propertyAccessor = new SqlCeTableAccessor("properties", md2.connection, this.md2.scheduler));
				}
			}			

			/// <summary>
			/// Disposes and nulls each helper; ones never created are still null.
			/// </summary>
			protected override void DisposeManagedResources()
			{
				G2Debug.Assert(this.md2.scheduler.IsCurrentThread);
				DisposableUtil.DisposeAndNull(ref this.resourceIDNameTable);
				DisposableUtil.DisposeAndNull(ref this.propertyNameNameTable);
				DisposableUtil.DisposeAndNull(ref this.typeNameNameTable);
				DisposableUtil.DisposeAndNull(ref this.resourceFileAccessor);
				DisposableUtil.DisposeAndNull(ref this.resourceAccessor);
				DisposableUtil.DisposeAndNull(ref this.resourceReferenceAccessor);
				DisposableUtil.DisposeAndNull(ref this.propertyAccessor);
			}
			
			SqlCeNameTable resourceIDNameTable;
			SqlCeNameTable propertyNameNameTable;
			SqlCeNameTable typeNameNameTable;
			SqlCeTableAccessor resourceFileAccessor;
			SqlCeTableAccessor resourceAccessor;
			SqlCeTableAccessor resourceReferenceAccessor;
			SqlCeTableAccessor propertyAccessor;

			readonly MetaData2 md2;
		}

		bool DoesResourceExistInternal(ResourceID resID)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			int tmp;
			return this.Accelerators.ResourceIDNameTable.TryGetID(resID.ToString(), out tmp);
		}

		/// <summary>
		/// First resolves the path to its id, then seeks that id in the resource_files primary key,
		/// since file rows share the id of their path.
		/// </summary>
		bool DoesResourceFileExistInternal(ResourceID resID)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			int tmp;
			if(!this.Accelerators.ResourceIDNameTable.TryGetID(resID.ToString(), out tmp))
				return false;

			using(var resourceFileShape = this.CreateCommand("resource_files"))
			{
				resourceFileShape.CommandType = CommandType.TableDirect;
				resourceFileShape.IndexName = "PK_id";
				using (var rs = resourceFileShape.ExecuteResultSet(ResultSetOptions.None))
				return rs.Seek(DbSeekOptions.FirstEqual, tmp);
			}
		}
	
		/// <summary>
		/// GetOrCreateID interns both paths, so an unseen parent gets a resource_ids row here. The
		/// row stores the scan time as a binary DateTime.
		/// </summary>
		int AddResourceFileInternal(ResourceID fileResID, ResourceID parentResID, int scannerVersion, DateTime scanTime)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			var resourceFileIndex	= this.Accelerators.ResourceIDNameTable.GetOrCreateID(fileResID.ToString());
			var parentIndex			= this.Accelerators.ResourceIDNameTable.GetOrCreateID(parentResID.ToString());

			this.Accelerators.ResourceFileAccessor.Record.SetValue(0, resourceFileIndex);
			this.Accelerators.ResourceFileAccessor.Record.SetValue(1, parentIndex);
			this.Accelerators.ResourceFileAccessor.Record.SetValue(2, scannerVersion);
			this.Accelerators.ResourceFileAccessor.Record.SetValue(3, scanTime.ToBinary());
			this.Accelerators.ResourceFileAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
			return resourceFileIndex;
		}

		/// <summary>
		/// Every id is resolved before any row is written, so a failure while interning leaves no
		/// partial resource rows. Each reference and property row carries fileID, which
		/// DeleteResourceFileInternal later deletes by.
		/// </summary>
		void AddResourceInternal(ResourceID resID, ResourceID parentResID, int fileID, string resourceType, 
			List<ResourceID> referencedResources, Dictionary<string, string> properties)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			// pre-evaluate the requisite values
			var referenced = new List<int>();
			var resourceIndex			= this.Accelerators.ResourceIDNameTable.GetOrCreateID(resID.ToString());
			var parentIndex				= this.Accelerators.ResourceIDNameTable.GetOrCreateID(parentResID.ToString());
			if(referencedResources != null)
				referenced.AddRange(referencedResources.Select(referencedResource => this.Accelerators.ResourceIDNameTable.GetOrCreateID(referencedResource.ToString())));
			var resourceTypeIndex		= this.Accelerators.TypeNameNameTable.GetOrCreateID(resourceType);
			var convertedProperties = new List<KeyValuePair<int, string>>();
			if(properties != null)
				convertedProperties.AddRange(properties.Select(kvp => new KeyValuePair<int, string>(this.Accelerators.PropertyNameNameTable.GetOrCreateID(kvp.Key), kvp.Value)));

			// resource
			this.Accelerators.ResourceAccessor.Record.SetValue(0, resourceIndex);
			this.Accelerators.ResourceAccessor.Record.SetValue(1, parentIndex);
			this.Accelerators.ResourceAccessor.Record.SetValue(2, resourceTypeIndex);
			this.Accelerators.ResourceAccessor.Record.SetValue(3, fileID);
			this.Accelerators.ResourceAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);

			// resource references
			foreach(var source in referenced)
			{
				// Each reference row is (this resource, its file, the referenced resource's id).
				this.Accelerators.ResourceReferenceAccessor.Record.SetValue(0, resourceIndex);
				this.Accelerators.ResourceReferenceAccessor.Record.SetValue(1, fileID);
				this.Accelerators.ResourceReferenceAccessor.Record.SetValue(2, source);
				this.Accelerators.ResourceReferenceAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
			}

			// submit connecting data
			foreach(var kvp in convertedProperties)
			{
				this.Accelerators.PropertyAccessor.Record.SetValue(0, resourceIndex);
				this.Accelerators.PropertyAccessor.Record.SetValue(1, kvp.Key);
				this.Accelerators.PropertyAccessor.Record.SetValue(2, kvp.Value);
				this.Accelerators.PropertyAccessor.Record.SetValue(3, fileID);
				this.Accelerators.PropertyAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);
			}
		}
		
		/// <summary>
		/// Returns null when no resource_ids row has the given id.
		/// </summary>
		ResourceID ResourceIDFromIDInternal(int id)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			using(var cmd = this.CreateCommand("resource_ids"))
			{
				cmd.CommandType = CommandType.TableDirect;
				cmd.IndexName = "PK_id";
				using (var rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
				{
					if(!rs.Seek(DbSeekOptions.FirstEqual, id))
						return null;

					rs.Read();

					var str = rs.GetString(1);
					return new ResourceID(str);
				}
			}
		}

		/// <summary>
		/// Throws XmlException on a character invalid in XML; the public add methods use it so
		/// stored paths can be written as XML.
		/// </summary>
		static void ValidateString(string s)
		{
			// throws if the string contains characters that are invalid in XML
			XmlConvert.VerifyXmlChars(s);
		}

		/// <summary>
		/// Non-throwing form of ValidateString, used while reading rows that may already hold bad
		/// characters.
		/// </summary>
		static bool IsStringValid(string s)
		{
			try
			{
				XmlConvert.VerifyXmlChars(s);
			}
			catch(XmlException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Resource paths are streamed out before anything is deleted, because the query joins on
		/// the resources rows that the deletes remove. Properties and references go before
		/// resources, and the resource_files row goes last; resource_ids rows are left in place. An
		/// unknown path completes the sequence empty.
		/// </summary>
		void DeleteResourceFileInternal(ResourceID fileResID, BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			G2Debug.Assert(fileResID != null);
			
			int fileId;
			if(!this.Accelerators.ResourceIDNameTable.TryGetID(fileResID.ToString(), out fileId))
			{
				collection.CompleteAdding();
				return;
			}
			
			using(var recordsCmd = CreateCommand(
				@"
				SELECT resource_ids.resource_id
				FROM resources 
				INNER JOIN resource_ids ON resource_ids.id = resources.id 
				WHERE resources.file_id = @id
			"))
			{
				recordsCmd.Parameters.AddWithValue("@id", fileId);

				using(var recordsRS = recordsCmd.ExecuteReader())
				{
					while(recordsRS.Read())
					{
						var id	= recordsRS.GetString(0);
						if(IsStringValid(id))	// workaround for bad data
							collection.Add(new ResourceID(id));
					}
				}
			}

			using(var propertiesCmd = CreateCommand(@"DELETE FROM properties WHERE file_id = @id"))
			{
				propertiesCmd.Parameters.AddWithValue("@id", fileId);
				propertiesCmd.ExecuteNonQuery();
			}
			using(var referencesCmd = CreateCommand(@"DELETE FROM resource_references WHERE source_file_id = @id"))
			{
				referencesCmd.Parameters.AddWithValue("@id", fileId);
				referencesCmd.ExecuteNonQuery();
			}
			using(var resourcesCmd = CreateCommand(@"DELETE FROM resources WHERE file_id = @id"))
			{
				resourcesCmd.Parameters.AddWithValue("@id", fileId);
				resourcesCmd.ExecuteNonQuery();
			}
			using(var resourceFilesCmd = CreateCommand(@"DELETE FROM resource_files WHERE id = @id"))
			{
				resourceFilesCmd.Parameters.AddWithValue("@id", fileId);
				resourceFilesCmd.ExecuteNonQuery();
			}

			collection.CompleteAdding();
		}
		
		/// <summary>
		/// A directory is written as both a resource_files row, with scanner version 0 and
		/// DateTime.MinValue as its scan time, and a resources row of type "directory" whose
		/// file_id is its own id, so deleting the directory as a file also removes its resource
		/// row.
		/// </summary>
		void CreateDirectoryInternal(ResourceID directoryResID, ResourceID parentResID)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			var directoryId	= this.Accelerators.ResourceIDNameTable.GetOrCreateID(directoryResID.ToString());
			var parentId	= this.Accelerators.ResourceIDNameTable.GetOrCreateID(parentResID.ToString());
			var scanTime	= DateTime.MinValue;
			
			this.Accelerators.ResourceFileAccessor.Record.SetValue(0, directoryId);
			this.Accelerators.ResourceFileAccessor.Record.SetValue(1, parentId);
			this.Accelerators.ResourceFileAccessor.Record.SetValue(2, 0);
			this.Accelerators.ResourceFileAccessor.Record.SetValue(3, scanTime.ToBinary());
			this.Accelerators.ResourceFileAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);

			var directoryTypeId	= this.Accelerators.TypeNameNameTable.GetOrCreateID("directory");
			this.Accelerators.ResourceAccessor.Record.SetValue(0, directoryId);
			this.Accelerators.ResourceAccessor.Record.SetValue(1, parentId);
			this.Accelerators.ResourceAccessor.Record.SetValue(2, directoryTypeId);
			this.Accelerators.ResourceAccessor.Record.SetValue(3, directoryId);
			this.Accelerators.ResourceAccessor.InsertRecord(DbInsertOptions.KeepCurrentPosition);	
		}

		/// <summary>
		/// Silently does nothing when the path has no resource_ids row.
		/// </summary>
		void UpdateResourceFileLastScannedTimeInternal(ResourceID fileResID, DateTime newLastScanned)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			int fileID;
			if(!this.Accelerators.ResourceIDNameTable.TryGetID(fileResID.ToString(), out fileID))
				return;

			using(var scanTimeCmd = CreateCommand("UPDATE resource_files SET last_scanned = @scanTime WHERE id = @id"))
			{
				scanTimeCmd.Parameters.AddWithValue("@id", fileID);
				scanTimeCmd.Parameters.AddWithValue("@scanTime", newLastScanned.ToBinary());
				scanTimeCmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The LIKE pattern is rootPath followed by %, so with root "a/b" the path "a/b/c.x" is
		/// returned while the root itself is excluded by the second condition. A shutdown break
		/// still completes the sequence.
		/// </summary>
		void GetResourcesFileChildrenInternal(ResourceID rootPath, BlockingCollection<ResourceFile> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			
			using(var cmd = CreateCommand(
				@"
					SELECT file_ids.resource_id, parent_ids.resource_id, resource_files.scanner_version, resource_files.last_scanned
					FROM resource_files 
					INNER JOIN resource_ids AS file_ids ON resource_files.id = file_ids.id 
					INNER JOIN resource_ids AS parent_ids ON resource_files.parent_id = parent_ids.id 
					WHERE	file_ids.resource_id LIKE @searchPattern AND file_ids.resource_id <> @id 
				"))
			{
				cmd.Parameters.AddWithValue("@searchPattern", rootPath + "%");
				cmd.Parameters.AddWithValue("@id", rootPath.ToString());

				using(var reader = cmd.ExecuteReader())
				{
					while(reader.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						var file		= new ResourceID(reader.GetString(0));
						var parent		= new ResourceID(reader.GetString(1));
						var scanVersion	= reader.GetInt32(2);
						var lastScanned	= DateTime.FromBinary(reader.GetInt64(3));

						collection.Add(new ResourceFile(file, parent, scanVersion, lastScanned));
					}

					collection.CompleteAdding();
				}
			}
		}

		/// <summary>
		/// Backslashes are doubled and each % becomes .*, then the result is wrapped so it must
		/// match the whole path, ignoring case. For "%.png" the regex accepts "img/x.png". Other
		/// regex characters keep their meaning, and an empty or null pattern leaves only an empty
		/// path matching.
		/// </summary>
		void FindResourcesInternal(string searchPattern, ResourceID rootPath, IEnumerable<string> includedTypes,
			BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			var pattern	= string.Empty;
			if(!EnumerableUtil.IsNullOrEmpty(searchPattern))
				pattern = searchPattern.Replace(@"\", @"\\").Replace("%", ".*");

			var includeRegex = new Regex($"^{pattern}\x24", RegexOptions.Compiled | RegexOptions.IgnoreCase);
			
			FindResourcesInternal(includeRegex, rootPath, includedTypes, collection);
		}

		/// <summary>
		/// includedTypes must not be null. Unknown type names are dropped, and an empty list leaves
		/// the set empty, so nothing is returned.
		/// </summary>
		void FindResourcesInternal(Regex includeRegex, ResourceID rootPath, IEnumerable<string> includedTypes,
			BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			// convert the include types into IDs
			var l = includedTypes.ToList();
			var includedTypesSet = new HashSet<int>();
			if(!EnumerableUtil.IsEmpty(l))
				EnumerableUtil.Run(l, type =>
					{
						int typeId;
						if(this.Accelerators.TypeNameNameTable.TryGetID(type, out typeId))
							includedTypesSet.Add(typeId);
					});

			// prepare commands
			using(var resourcesCmd = CreateCommand("resources"))
			using(var resourceIDsCmd = CreateCommand("resource_ids"))
			{
				resourcesCmd.CommandType = CommandType.TableDirect;
				resourcesCmd.IndexName = "PK_id";
				resourceIDsCmd.CommandType = CommandType.TableDirect;
				resourceIDsCmd.IndexName = "resource_ids_index_resource_id";

				// The range has only a lower bound, so the scan starts at rootPath in index order
				// and runs to the end of the table; the regex alone decides which paths match.
				resourceIDsCmd.SetRange(DbRangeOptions.ExcludeNulls, new object[] { rootPath.ToString() }, null);
				
				using(var resourcesRS = resourcesCmd.ExecuteResultSet(ResultSetOptions.None))
				using(var resourceIDsRS = resourceIDsCmd.ExecuteResultSet(ResultSetOptions.None))
				{
					// iterate in sorted order to save work
					while(resourceIDsRS.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;
						
						var idStr	= resourceIDsRS.GetString(1);
						
						if(!includeRegex.IsMatch(idStr))
							continue;
						
						// get the resource information
						var id		= resourceIDsRS.GetInt32(0);

						// A path with no resources row, such as one interned only as a parent, is
						// skipped.
						if(!resourcesRS.Seek(DbSeekOptions.FirstEqual, id))
							continue;

						resourcesRS.Read();
						var type = resourcesRS.GetInt32(2);

						if(!includedTypesSet.Contains(type))
							continue;

						collection.Add(new ResourceID(idStr));
					}

					collection.CompleteAdding();
				}
			}
		}

		/// <summary>
		/// Keeps only resources that have children; the child lists are the same instances as in
		/// the map.
		/// </summary>
		Dictionary<ResourceID, List<ResourceID>> GetChildMapInternal(ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			var map = GetResourceMapInternal(rootPath, includedTypes);

			return map
				.Where(x => x.Value.Children.Any())
				.ToDictionary(x => x.Key, x => x.Value.Children);
		}

		/// <summary>
		/// Builds one ResourceInformation per included resource under rootPath, adds each to its
		/// parent's child list, then fills properties in one scan of the properties table. A parent
		/// gets an entry holding the child even when the parent itself is outside rootPath or of an
		/// excluded type. Values are strings, and a later row for the same property name overwrites
		/// an earlier one.
		/// </summary>
		Dictionary<ResourceID, ResourceInformation> GetResourceMapInternal(ResourceID rootPath,
			IEnumerable<string> includedTypes)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			var instanceMap		= new Dictionary<ResourceID, ResourceInformation>();
			var includedTypesSet	= new HashSet<int>();

			foreach(var includedType in includedTypes)
			{
				int typeId;
				if(this.Accelerators.TypeNameNameTable.TryGetID(includedType, out typeId))
					includedTypesSet.Add(typeId);
			}

			var idMap			= new Dictionary<int, ResourceID>();
			var resourceMap		= new Dictionary<int, string>();
			var propertyNameMap	= new Dictionary<int, string>();

			using(var resourcesCmd = CreateCommand("resources"))
			using(var resourceIDsCmdOuter = CreateCommand("resource_ids"))
			using(var resourceIDsCmdInner = CreateCommand("resource_ids"))
			{
				resourcesCmd.CommandType = CommandType.TableDirect;
				resourcesCmd.IndexName = "PK_id";

				resourceIDsCmdOuter.CommandType = CommandType.TableDirect;
				resourceIDsCmdOuter.IndexName = "resource_ids_index_resource_id";

				resourceIDsCmdInner.CommandType = CommandType.TableDirect;
				resourceIDsCmdInner.IndexName = "PK_id";

				// Same lower-bound-only range as in FindResourcesInternal. Paths outside
				// rootPath's subtree are skipped by a prefix check in the loop.
				resourceIDsCmdOuter.SetRange(DbRangeOptions.ExcludeNulls, new object[] { rootPath.ToString() }, null);

				using(var resourcesRS = resourcesCmd.ExecuteResultSet(ResultSetOptions.None))
				using(var resourceIDsOuterRS = resourceIDsCmdOuter.ExecuteResultSet(ResultSetOptions.None))
				using(var resourceIDsInnerRS = resourceIDsCmdInner.ExecuteResultSet(ResultSetOptions.None))
				{
					while(resourceIDsOuterRS.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;
						
						var idAsStr				= resourceIDsOuterRS.GetString(1);
						// Matching ignores case, so with root "Lib" a path "lib/a" is kept.
						if(!idAsStr.StartsWith(rootPath.ToString(), StringComparison.OrdinalIgnoreCase))
							continue;
						var resourceIDAsString	= resourceIDsOuterRS.GetInt32(0);
						if(!resourcesRS.Seek(DbSeekOptions.FirstEqual, resourceIDAsString))
							continue;

						resourcesRS.Read();
						var type = resourcesRS.GetInt32(2);

						if(!includedTypesSet.Contains(type))
							continue;

						idMap[resourceIDAsString]	= new ResourceID(idAsStr);
						var parent					= resourcesRS.GetInt32(1);
						
						string parentStr;
						// Parent paths are cached by id, so the inner seek runs once per distinct
						// parent. A parent id without a resource_ids row is cached as null.
						if(!resourceMap.TryGetValue(parent, out parentStr))
						{
							if(resourceIDsInnerRS.Seek(DbSeekOptions.FirstEqual, parent))
							{
								resourceIDsInnerRS.Read();
								parentStr = resourceIDsInnerRS.GetString(1);
							}
							resourceMap.Add(parent, parentStr);
						}
						
						var resourceID				= new ResourceID(idAsStr);

						ResourceInformation instance;
						// A parent cached as null adds the resource under no parent, but the
						// resource still gets its own entry below.
						if(parentStr != null)
						{
							var parentResourceID	= new ResourceID(parentStr);
							if(!instanceMap.TryGetValue(parentResourceID, out instance))
							{
								instance = new ResourceInformation();
								instanceMap.Add(parentResourceID, instance);
							}
		
							instance.Children.Add(resourceID);
						}

						if(!instanceMap.TryGetValue(resourceID, out instance))
						{
							instance = new ResourceInformation();
							instanceMap.Add(resourceID, instance);
						}
					}
				}
			}

			// The properties table is scanned in full, since its rows are not grouped by path;
			// rows for resources outside the map are skipped.
			using(var propertiesCommand = CreateCommand("properties"))
			// we need a seek-able result-set to map from id-to-string, we use a cache where we can
			using(var propertyNameCommand = CreateCommand("property_names"))
			{
				propertiesCommand.CommandType = CommandType.TableDirect;
				propertiesCommand.IndexName = "PK__properties__0000000000000069";
				propertyNameCommand.CommandType = CommandType.TableDirect;
				propertyNameCommand.IndexName = "PK_id";

				using(var propertiesRS = propertiesCommand.ExecuteResultSet(ResultSetOptions.None))
				using(var propertNameRS = propertyNameCommand.ExecuteResultSet(ResultSetOptions.None))
				{
					while(propertiesRS.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						var resourceId		= propertiesRS.GetInt32(0);
						var propertyNameId	= propertiesRS.GetInt32(1);
						var value			= propertiesRS.GetString(2);

						// unknown resources are skipped
						ResourceID resourceIDAsResID;
						if(!idMap.TryGetValue(resourceId, out resourceIDAsResID))
							continue;
						
						ResourceInformation instance;
						if(!instanceMap.TryGetValue(resourceIDAsResID, out instance))
							continue;

						string propertyName;
						if(!propertyNameMap.TryGetValue(propertyNameId, out propertyName))
						{
							if(!propertNameRS.Seek(DbSeekOptions.FirstEqual, propertyNameId))
							{
								TraceSink.PostWarning("MetaDB", "Property id {0} not found in property_names table", propertyNameId);
								continue;
							}
							
							propertNameRS.Read();
							propertyName = propertNameRS.GetString(1);

							// An empty name is skipped and not cached, so the seek repeats for
							// each row with that property id.
							if(EnumerableUtil.IsEmpty(propertyName))
							{
								TraceSink.PostWarning("MetaDB", "Found invalid property id {0}", propertyNameId);
								continue;
							}

							propertyNameMap[propertyNameId] = propertyName;
						}
					
						instance.Properties[propertyName] = value;
					}
				}
			}

			return instanceMap;
		}
		
		void GetResourcesWithPropertyInternal(string propertyName, BlockingCollection<KeyValuePair<ResourceID, string>> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			// string.Format is given no arguments here, so the text passes through unchanged; the
			// property name is bound as a parameter.
			var command = string.Format(@"
				SELECT resource_ids.resource_id, properties.value
				FROM properties 
				INNER JOIN resource_ids ON properties.resource_id = resource_ids.id 
				INNER JOIN property_names ON properties.property_id = property_names.id 
				WHERE	property_names.property_name = @propertyName
			");
			using(var cmd = CreateCommand(command))
			{
				cmd.Parameters.AddWithValue("@propertyName", propertyName);

				using(var rs = cmd.ExecuteReader())
				{
					while(rs.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						collection.Add(new KeyValuePair<ResourceID, string>(new ResourceID(rs.GetString(0)), rs.GetString(1)));
					}
						
					collection.CompleteAdding();
				}
			}
		}
		
		void GetResourcesOfTypeInternal(string resourceType, BlockingCollection<ResourceID> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			var command = string.Format(@"
				SELECT resource_ids.resource_id
				FROM resources 
				INNER JOIN resource_ids ON resources.id = resource_ids.id 
				INNER JOIN resource_types ON resources.type = resource_types.id 
				WHERE	resource_types.resource_type = @resourceType
			");
			using(var cmd = CreateCommand(command))
			{
				cmd.Parameters.AddWithValue("@resourceType", resourceType);
	
				using(var rs = cmd.ExecuteReader())
				{
					while(rs.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						collection.Add(new ResourceID(rs.GetString(0)));
					}
						
					collection.CompleteAdding();
				}
			}
		}
		
		/// <summary>
		/// The inner join on properties leaves resources without any property out of the result.
		/// Property names ignore case per resource, and Add throws on a second name equal under
		/// that comparison.
		/// </summary>
		Dictionary<ResourceID, Dictionary<string, string>> GetResourcesOfTypeWithPropertiesInternal(string resourceType)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			
			var map = new Dictionary<ResourceID, Dictionary<string, string>>();

			using(var cmd = CreateCommand(
				@"
					SELECT resource_ids.resource_id, property_names.property_name, properties.value
					FROM resources 
					INNER JOIN resource_ids ON resources.id = resource_ids.id 
					INNER JOIN resource_types ON resources.type = resource_types.id 
					INNER JOIN properties ON resources.id = properties.resource_id 
					INNER JOIN property_names ON properties.property_id = property_names.id 
					WHERE	resource_types.resource_type = @resourceType
				"))
			{
				cmd.Parameters.AddWithValue("@resourceType", resourceType);

				using(var rs = cmd.ExecuteReader())
				{
					while(rs.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						var id			= rs[0].ToString().AsResourceID();
						var propertyStr	= rs[1].ToString();
						var valueStr	= rs[2].ToString();

						// looks up the instance    
						Dictionary<string, string> instance;
						if(!map.TryGetValue(id, out instance))
						{
							instance = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
							map.Add(id, instance);
						}

						// set instance data
						instance.Add(propertyStr, valueStr);
					}
				}
			}

			return map;
		}

		/// <summary>
		/// Seeks each path in the resource_ids path index; repeated paths in the input overwrite
		/// the same key with the same value.
		/// </summary>
		Dictionary<ResourceID, int> GetResourcesWithIDInternal(IEnumerable<ResourceID> resourceIDs)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			var instanceMap	= new Dictionary<ResourceID, int>();
			using(var cmd = CreateCommand("resource_ids"))
			{
				cmd.CommandType	= CommandType.TableDirect;
				cmd.IndexName	= "resource_ids_index_resource_id";

				using (var rs = cmd.ExecuteResultSet(ResultSetOptions.None))
				{
					foreach(var resID in resourceIDs)
					{
						var resourceId = -1;
						if(rs.Seek(DbSeekOptions.FirstEqual, resID.ToString()))
						{
							rs.Read();
			
							var parentStr	= rs.GetString(1);
							resourceId	= rs.GetInt32(0);
						}

						instanceMap[resID] = resourceId;
					}
				}
			}

			return instanceMap;
		}
	
		/// <summary>
		/// Scans all of resource_ids and collects the ids whose paths contain characters invalid in
		/// XML.
		/// </summary>
		void GetInvalidResourceIDsInternal(BlockingCollection<int> collection)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			using(var shape = new SqlCeCommand("resource_ids", this.connection))
			{
				shape.CommandType = CommandType.TableDirect;
				using(var resolveIDs = shape.ExecuteResultSet(ResultSetOptions.None))
				{
					while(resolveIDs.Read())
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						var id	= resolveIDs.GetInt32(0);
						var idS	= resolveIDs.GetString(1);
						if(IsStringValid(idS))
							continue;
			
						collection.Add(id);
					}

					collection.CompleteAdding();
				}
			}
		}

		/// <summary>
		/// RunTask returns only after the producer has called CompleteAdding, so the collection
		/// holds every invalid id when returned.
		/// </summary>
		IEnumerable<int> GetInvalidResourceIDs()
		{	
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			
			var invalidIDsCollection = new BlockingCollection<int>();
			this.RunTask(() => GetInvalidResourceIDsInternal(invalidIDsCollection));
			return invalidIDsCollection;
		}

		/// <summary>
		/// Seeks each id in the resources primary key and collects its file_id from column 3; the
		/// set drops duplicates, and ids with no resources row are skipped.
		/// </summary>
		IEnumerable<int> GetContainingResourceFilesInternal(IEnumerable<int> ids)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);
			var fileIDHash = new HashSet<int>();
			using(var shape = new SqlCeCommand("resources", this.connection))
			{
				shape.CommandType = CommandType.TableDirect;
				shape.IndexName = "PK_id";
				using (var seekEater = shape.ExecuteResultSet(ResultSetOptions.Updatable))
				{
					foreach(var id in ids)
					{
						if(pendingShutdown != null && pendingShutdown())
							break;

						if(!seekEater.Seek(DbSeekOptions.FirstEqual, id))
							continue;

						seekEater.Read();
						var fileID	= seekEater.GetInt32(3);
						fileIDHash.Add(fileID);
					}
				}
			}

			return fileIDHash;
		}

		IEnumerable<int> GetContainingResourceFiles(IEnumerable<int> ids)
		{
			G2Debug.Assert(!this.scheduler.IsCurrentThread);
			return this.RunTask(() => GetContainingResourceFilesInternal(ids));
		}
		
		/// <summary>
		/// For each root, a resources row or resource_files row whose parent is its own id is
		/// re-parented to the id of the empty path, which is interned if missing. The continue
		/// statements inside each block move on to the next root, so the resource_files step runs
		/// only after the resources row was found self-parented and updated; a root without a
		/// resource_ids row is skipped entirely.
		/// </summary>
		void FixInvalidRootIDsInternal(IEnumerable<ResourceID> rootIds)
		{
			G2Debug.Assert(this.scheduler.IsCurrentThread);

			foreach(var rootId in rootIds)
			{
				var emptyRootId	= this.Accelerators.ResourceIDNameTable.GetOrCreateID(string.Empty);

				int rootIdAsInt;
				if(!this.Accelerators.ResourceIDNameTable.TryGetID(rootId.ToString(), out rootIdAsInt))
					continue;

				// fix resources
				using(var shape = CreateCommand("resources"))
				{
					shape.CommandType = CommandType.TableDirect;
					shape.IndexName = "PK_id";
					using(var rs = shape.ExecuteResultSet(ResultSetOptions.Updatable))
					{
						if(!rs.Seek(DbSeekOptions.FirstEqual, rootIdAsInt))
							continue;

						rs.Read();
						var parentAsInt	= rs.GetInt32(1);
						if(parentAsInt != rootIdAsInt)
							continue;

						rs.SetInt32(1, emptyRootId);
						rs.Update();
					}
				}

				// fix resource-files
				using(var shape = CreateCommand("resource_files"))
				{
					shape.CommandType = CommandType.TableDirect;
					shape.IndexName = "PK_id";
					using(var rs = shape.ExecuteResultSet(ResultSetOptions.Updatable))
					{
						if(!rs.Seek(DbSeekOptions.FirstEqual, rootIdAsInt))
							continue;

						rs.Read();
						var parentAsInt	= rs.GetInt32(1);
						if(parentAsInt != rootIdAsInt)
							continue;

						rs.SetInt32(1, emptyRootId);
						rs.Update();
					}
				}
			}
		}
	}
}
