using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;


namespace ResourceCacheServer
{
	/**
	 * Information with which a client identifies itself.
	 */
	[Serializable, G2Type( "ClientInfo" )]
	public class ClientInfo
	{
		/// <summary>
		/// Fields are serialized by name through G2Type, so renaming them breaks older clients.
		/// </summary>
		public string UserName;
		public string HostIP;
		public string HostName;
		public MD5 ResourceSystemVersionMD5;
		public Dictionary< string, string > AdditionalInfo;


		public override string ToString()
		{
			return UserName + " (" + HostName + "/" + HostIP + ")";
		}
	}


	/**
	 * Information a server returns when a client connects.
	 */
	[Serializable, G2Type( "ConnectInfo" )]
	public class ConnectInfo
	{
		public Guid ClientGuid;
		/// <summary>
		/// Null means the connection was accepted.
		/// </summary>
		public string ErrorMessage = null;
		public Dictionary< string, string > AdditionalInfo;
	}


	/**
	 * Information returned in a QueryResult explaining why a QueryAvailable call failed.
	 */
	[Serializable, G2Type( "QueryUnavailableInfo" )]
	public class QueryUnavailableInfo
	{
		[Serializable, G2Type( "QueryUnavailableInfo.Reason" )]
		public enum Reason
		{
			NotInCache,
			BannedByExtension,
			BannedByHashMismatch,
			BannedByImproperDependencies
		}


		/// <summary>
		/// Only meaningful when the QueryResult outcome is Unavailable.
		/// </summary>
		public Reason reason;
	}


	/**
	 * Information returned in a QueryResult when a resource was verified to be in the cache.
	 */
	[Serializable, G2Type( "QueryAvailableInfo" )]
	public class QueryAvailableInfo
	{
		public string FilePath;
		public MD5 MD5;
		public MD5 BuildInfoMD5;
	}


	/**
	 * QueruInfo is used to report both the resource that is requested, and its potential dependencies.
	 */
	[Serializable, G2Type( "QueryInfo" )]
	public class QueryInfo
	{
		public ResourceID ID;
		/// <summary>
		/// Initialized so a client may send none without a null list.
		/// </summary>
		public List< ResourceVersionID > PotentialDependencies = new List< ResourceVersionID >();
	}


	/**
	 * QueryResult holds information returned from the various Query*() calls.
	 */
	[Serializable, G2Type( "QueryResult" )]
	public class QueryResult
	{
		[Serializable, G2Type( "QueryResult.Outcome" )]
		public enum Outcome
		{
			/// <summary>
			/// Serialized by value, so new outcomes must be appended rather than inserted.
			/// </summary>
			Unavailable,
			MoreDependenciesNeeded,
			Available,
			MalformedRequest,
			Denied
		}


		public Outcome outcome;
		public QueryAvailableInfo QueryAvailableInfo;
		/// <summary>
		/// Filled when the outcome is MoreDependenciesNeeded, naming what the client must report
		/// next.
		/// </summary>
		public List< ResourceID > PotentialDependencies;
		public QueryUnavailableInfo QueryUnavailableInfo;
	}
}
