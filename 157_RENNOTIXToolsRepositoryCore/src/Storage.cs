/*
 * Reads and writes whole repositories, and parses info, templates and records from JSON strings,
 * using Json.NET. Public entry points check their input, then go through the private Serialize and
 * Deserialize helpers, which turn any exception or null outcome into a failed Result. Writes store
 * the chosen SerializationSettings in a static field before serializing, because Serialize takes
 * its converters from that field. The Target in the settings decides whether a full repository
 * object or only a record list is written.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RENNOTIX.Tools.Repository.Core
{
	public static class Storage
	{
		/// <summary>
		/// Read by Serialize for its converter list; starts as STORAGE and is replaced by each
		/// WriteRepository(TextWriter) or WriteRecords call.
		/// </summary>
		internal static SerializationSettings Settings { get { return settings; } }
		private static SerializationSettings settings = SerializationSettings.STORAGE;

		#region reading

		/// <summary>
		/// Fails early unless the path is an existing valid file; otherwise deserializes and
		/// requires info, templates and records to all be present.
		/// </summary>
		public static Result<Repository> ReadRepository( string repositoryFilePathAbsolute )
		{
			if ( !PathUtil.IsFile( repositoryFilePathAbsolute ) || !PathUtil.IsValidPath( repositoryFilePathAbsolute ) )
			{
				return Result.Failure( Failures.READ_REPO, Failures.Causes.FILE_DOES_NOT_EXIST, repositoryFilePathAbsolute );
			}

			try
			{
				using ( StreamReader sr = new StreamReader( repositoryFilePathAbsolute ) )
				{
					// String.Format fills only {1} with the path and puts "{0}" back for the
					// cause, so for d.Repo the message becomes "Reading Repository from 'd.Repo'
					// FAILED: {0}.".
					var deserializedRepositoryResult = Deserialize<StorageRepository>( sr, String.Format( Failures.READ_REPO, "{0}", repositoryFilePathAbsolute ) );
					if ( deserializedRepositoryResult.HasFailed ) return Result.ConvertFailure( deserializedRepositoryResult );
					var deserializedRepository = deserializedRepositoryResult.Payload;
					// A JSON object lacking any of the three members leaves that field null and is
					// reported as DESERIALIZATION_FAILED instead of building a partial Repository.
					return ( deserializedRepository.Info != null && deserializedRepository.Templates != null && deserializedRepository.Records != null )
						? Result.Success( new Repository( deserializedRepository.Info, deserializedRepository.Templates, deserializedRepository.Records ) )
						: Result.Failure( Failures.READ_REPO, Failures.Causes.DESERIALIZATION_FAILED, repositoryFilePathAbsolute );
				}
			}
			catch ( Exception e )
			{
				// Exceptions, for example from opening the file, become a failure carrying the
				// exception text.
				return Result.Failure( Failures.READ_REPO, e.ToString(), repositoryFilePathAbsolute );
			}
		}

		#endregion reading
		#region writing
		/// <summary>
		/// Validates the target path, opens it with a StreamWriter, which creates or overwrites the
		/// file, and hands off to the TextWriter overload; the using block closes the file after
		/// that overload has flushed.
		/// </summary>
		public static VoidResult WriteRepository( string repositoryFilePathAbsolute, Repository repository, SerializationSettings serializationSettings )
		{
			G2Debug.AssertNoneNull( repository, serializationSettings );

			if ( !RequireValidSaveFilePath( repositoryFilePathAbsolute ) )
			{
				return Result.Failure( Failures.WRITE_REPO, Failures.Causes.PATH_IS_NOT_FILE, repositoryFilePathAbsolute );
			}

			try
			{
				using ( StreamWriter streamWriter = new StreamWriter( repositoryFilePathAbsolute ) )
				{
					return WriteRepository( streamWriter, repository, serializationSettings );
				}
			}
			catch ( Exception e )
			{
				return Result.Failure( Failures.WRITE_REPO, e.ToString(), repositoryFilePathAbsolute );
			}
		}

		/// <summary>
		/// Sets the shared settings, then orders records by ID_ ascending, followed unsorted by
		/// records without masters and then those with a duplicate ID.
		/// </summary>
		public static VoidResult WriteRepository( TextWriter streamWriter, Repository repository, SerializationSettings serializationSettings )
		{
			G2Debug.AssertNoneNull( streamWriter, repository, serializationSettings );

			settings = serializationSettings;

			// order records by id
			var recordsToSerialize = repository.Records.ToList();
			recordsToSerialize.Sort( ( rA, rB ) => rA.ID_.CompareTo( rB.ID_ ) );
			// Appended after sorting, so these groups always come last and keep their own order.
			recordsToSerialize.AddRange( repository.RecordsWithoutMasters );
			recordsToSerialize.AddRange( repository.RecordsWithDuplicateId );
			try
			{
				// Only STORAGE writes info and templates too; GAMECLIENT and CLOUD write the bare
				// record list.
				if ( serializationSettings.Target == DeploymentTarget.STORAGE )
				{
					// order templates by id
					var templatesToSerialize = repository.MasterRecords.ToList();
					// Templates follow the same order as records: sorted by ID_, then those
					// without masters, then those with duplicate IDs.
					templatesToSerialize.Sort( ( tA, tB ) => tA.ID_.CompareTo( tB.ID_ ) );
					templatesToSerialize.AddRange( repository.MasterRecordsWithoutMasters );
					templatesToSerialize.AddRange( repository.MasterRecordsWithDuplicateId );
					StorageRepository storageRepository = new StorageRepository()
					{
						Info = repository.Info,
						Templates = templatesToSerialize,
						Records = recordsToSerialize
					};
					return Serialize( streamWriter, settings, storageRepository, Failures.WRITE_REPO );
				}
				else
				{
					return Serialize( streamWriter, settings, recordsToSerialize, Failures.WRITE_RECORDS );
				}
			}
			catch ( Exception e )
			{
				// Any exception thrown while building the lists is returned as a WRITE_REPO
				// failure.
				return Result.Failure( Failures.WRITE_REPO, e.ToString(), "Stream" );
			}
		}
		/// <summary>
		/// Writes only the given records, sorted by ID_, without the masterless or duplicate groups
		/// the repository writer appends; the caller's writer stays open.
		/// </summary>
		public static VoidResult WriteRecords( TextWriter textWriter, IEnumerable<Record> records, SerializationSettings serializationSettings )
		{
			G2Debug.AssertNoneNull( textWriter, records, serializationSettings );
			settings = serializationSettings;
			var recordList = records.ToList();
			recordList.Sort( ( rA, rB ) => rA.ID_.CompareTo( rB.ID_ ) );
			return Serialize( textWriter, settings, recordList, Failures.WRITE_RECORDS );
		}
		#endregion
		#region parsing
		public static Result<RepositoryInfo> ParseRepositoryInfo( string repositoryInfoJson )
		{
			// Null or empty input fails before parsing; any other text goes to Deserialize.
			if ( String.IsNullOrEmpty( repositoryInfoJson ) ) return Result.Failure( Failures.READ_INFO_JSON, Failures.Causes.STRING_EMPTY );
			return Deserialize<RepositoryInfo>( new StringReader( repositoryInfoJson ), Failures.READ_INFO_JSON );
		}
		public static Result<IEnumerable<MasterRecord>> ParseMasterRecords( string templatesJson )
		{
			if ( String.IsNullOrEmpty( templatesJson ) ) return Result.Failure( Failures.READ_TEMPLATES_JSON, Failures.Causes.STRING_EMPTY );
			return Deserialize<IEnumerable<MasterRecord>>( new StringReader( templatesJson ), Failures.READ_TEMPLATES_JSON );
		}
		/// <summary>
		/// Internal; TestableStorage.ReadRecords calls it and then passes the records to
		/// Repository.AssignDefereesOn.
		/// </summary>
		internal static Result<IEnumerable<Record>> ParseRecords( string recordsJson )
		{
			if ( String.IsNullOrEmpty( recordsJson ) ) return Result.Failure( Failures.READ_RECORDS_JSON, Failures.Causes.STRING_EMPTY );
			return Deserialize<IEnumerable<Record>>( new StringReader( recordsJson ), Failures.READ_RECORDS_JSON );
		}
		#endregion parsing

		#region private

		/// <summary>
		/// Builds a fresh JsonSerializer per call, with formatting from the argument and converters
		/// from the static Settings. CloseOutput = false leaves the caller's TextWriter open, and
		/// Flush pushes the buffered JSON into it before the JSON writer is disposed.
		/// </summary>
		private static VoidResult Serialize( TextWriter textWriter, SerializationSettings serializationSettings, object content, string errorMessage )
		{
			G2Debug.AssertNoneNull( textWriter, content, errorMessage );
			try
			{
				using ( var writer = new JsonTextWriter( textWriter ) { CloseOutput = false } )
				{
					JsonSerializer serializer = JsonSerializer.Create( new JsonSerializerSettings()
					{
						Formatting = serializationSettings.Formatting,
						Converters = Settings.converters
					} );

					serializer.Serialize( writer, content );

					writer.Flush();
					return Result.VoidSuccess();
				}
			}
			catch ( Exception e )
			{
				return Result.Failure( errorMessage, e.ToString(), "Stream" );
			}
		}
		/// <summary>
		/// Uses default Json.NET settings with no converters, and CloseInput = false leaves the
		/// reader to its owner. A null result, as from the JSON literal null, is reported as
		/// DESERIALIZATION_FAILED.
		/// </summary>
		private static Result<T> Deserialize<T>( TextReader textReader, string errorMessage )
		{
			G2Debug.AssertNoneNull( textReader, errorMessage );
			try
			{
				using ( var reader = new JsonTextReader( textReader ) { CloseInput = false } )
				{

					JsonSerializer serializer = JsonSerializer.Create( new JsonSerializerSettings() );

					T deserializedItem = serializer.Deserialize<T>( reader );
					return deserializedItem != null
						? Result.Success( deserializedItem )
						: Result.Failure( errorMessage, Failures.Causes.DESERIALIZATION_FAILED );
				}
			}
			catch ( Exception e )
			{
				return Result.Failure( errorMessage, e.ToString() );
			}
		}
		/// <summary>
		/// Accepts only a file path whose parent directory already exists; if the directory part
		/// comes back null, empty or blank, the path is refused.
		/// </summary>
		private static bool RequireValidSaveFilePath( string fileAbsolutePath )
		{
			if ( !PathUtil.IsFile( fileAbsolutePath ) ) return false;
			var directoryPath = Path.GetDirectoryName( fileAbsolutePath );
			if ( EnumerableUtil.IsNullOrEmpty( directoryPath ) || StringUtil.IsNullOrWhiteSpace( directoryPath ) )
			{
				return false;
			}
			return Directory.Exists( directoryPath );
		}

		/// <summary>
		/// Case-sensitive suffix test against "Repo": "x.Repo" passes, "x.repo" does not, and no
		/// dot is required.
		/// </summary>
		public static bool IsRepositoryFile( string fileName )
		{
			G2Debug.AssertHasValue( fileName );
			return fileName.EndsWith( FileExtensions.REPOSITORY );
		}

		/// <summary>
		/// Json.NET maps the public fields by name, so the file's top-level keys are Info,
		/// Templates and Records.
		/// </summary>
		private class StorageRepository
		{
			public RepositoryInfo Info;
			public IEnumerable<MasterRecord> Templates;
			public IEnumerable<Record> Records;
		}
		/// <summary>
		/// Options for one write; PACKER and STORAGE are shared static instances.
		/// </summary>
		public class SerializationSettings
		{
			public List<JsonConverter> converters = new List<JsonConverter>();
			public DeploymentTarget Target;
			public DefaultPropertySerializationMode DefaultPropertySerializationMode;
			internal Formatting Formatting = Newtonsoft.Json.Formatting.Indented;
			public ResourceReferenceSerializationMode ResourceReferenceSerializationMode;
			public string Platform = "";
			/// <summary>
			/// For client packages: compact output, default values inlined, resources written as
			/// runtime IDs, and no converters.
			/// </summary>
			public static readonly SerializationSettings PACKER = new SerializationSettings()
			{
				Target = DeploymentTarget.GAMECLIENT,
				DefaultPropertySerializationMode = DefaultPropertySerializationMode.INLINE,
				ResourceReferenceSerializationMode = ResourceReferenceSerializationMode.RUNTIME_RESOURCE_ID,
				Formatting = Formatting.None // disable pretty formatting to reduce file size
			};
			/// <summary>
			/// The default, used for repository files: indented output, default values omitted,
			/// resources as ResourceID, with ArrayVector2Converter registered.
			/// </summary>
			public static readonly SerializationSettings STORAGE = new SerializationSettings()
			{
				Target = DeploymentTarget.STORAGE,
				DefaultPropertySerializationMode = DefaultPropertySerializationMode.OMIT,
				ResourceReferenceSerializationMode = ResourceReferenceSerializationMode.RESOURCE_ID,
				Formatting = Formatting.Indented,
				converters = new List<JsonConverter>{
				new ArrayVector2Converter()
				}
			};
		}

		private static class Failures
		{
			/// <summary>
			/// Each message ends with FAILED: {0} for the cause; the ones with {1} also expect a
			/// path.
			/// </summary>
			private const String FAILED = " FAILED: {0}.";
			public const String WRITE_REPO = "Writing Repository to '" + "{1}'" + FAILED;
			public const String READ_REPO = "Reading Repository from '" + "{1}'" + FAILED;
			public const String READ_INFO_JSON = "Reading Repository Info from JSON string" + FAILED;
			public const String READ_TEMPLATES_JSON = "Reading Repository Templates from JSON string" + FAILED;
			public const String WRITE_RECORDS = "Writing Repository Records to '" + "{1}'" + FAILED;
			public const String READ_RECORDS_JSON = "Reading Repository Records from JSON string" + FAILED;

			public static class Causes
			{
				public const String FILE_DOES_NOT_EXIST = "The file does not exist";
				public const String PATH_IS_NOT_FILE = "The speciefied path is not a file path";
				public const String STRING_EMPTY = "The string is empty";
				public const String DESERIALIZATION_FAILED = "Could not deserialize data into the required object.";
			}
		}
		#region extensions
		public static class FileExtensions
		{
			public const String REPOSITORY = "Repo";
		}
		#endregion extensions
		#endregion private
		public enum DefaultPropertySerializationMode
		{
			OMIT,
			INLINE
		}
		/// <summary>
		/// Any target other than STORAGE makes WriteRepository emit records only.
		/// </summary>
		public enum DeploymentTarget
		{
			STORAGE,
			GAMECLIENT,
			CLOUD
		}
		public enum ResourceReferenceSerializationMode { RESOURCE_ID, RUNTIME_RESOURCE_ID }
	}
}
