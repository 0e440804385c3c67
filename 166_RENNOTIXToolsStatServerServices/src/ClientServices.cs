/*
 * Defines the WCF message and service contracts a client uses to send build statistics to a stat
 * server, plus the shared endpoint constants. A client calls Connect with a ClientInfo describing
 * its machine and build settings, and gets back a ServerSideStatsConfig. It then reports work
 * through UpdateStats, and each RequestStats carries a SessionID. The service forbids WCF
 * sessions, so that SessionID field is what can link UpdateStats calls to an earlier Connect.
 */
using System;
using System.ServiceModel;
using System.Net.Security;

namespace RENNOTIX.Tools.StatServerServices
{
	/// <summary>
	/// Only fields marked MessageBodyMember go into the message body, so a new field without the
	/// attribute would not be sent.
	/// </summary>
	[MessageContract]
	public class ClientInfo
	{
		[MessageBodyMember]
		public string MachineName;

		[MessageBodyMember]
		public string UserName;

		[MessageBodyMember]
		public string GraphicsCard;

		[MessageBodyMember]
		public string ProcessorName;

		[MessageBodyMember]
		public int PhysicalProcessorCount;

		[MessageBodyMember]
		public int CoreCount;

		[MessageBodyMember]
		public int LogicalCoreCount;

		[MessageBodyMember]
		public string OperatingSystem;

		[MessageBodyMember]
		public int Bits;

		[MessageBodyMember]
		public ulong TotalPhysicalMemory;

		[MessageBodyMember]
		public string ProjectPath;

		[MessageBodyMember]
		public string BuildPath;

		[MessageBodyMember]
		public int MaxSimultaneousRequestsBeingPackedSetting;

		[MessageBodyMember]
		public int NumberOfWorkerThreadsSetting;

		[MessageBodyMember]
		public bool EnableCacheUploadSetting;

		[MessageBodyMember]
		public bool EnableCacheDownloadSetting;

		[MessageBodyMember]
		public string CacheHostnameSetting;

		[MessageBodyMember]
		public bool UseDistributedCacheSetting;
	}

	/// <summary>
	/// ProtectionLevel.None asks WCF neither to sign nor encrypt this reply, matching the service
	/// contract's setting.
	/// </summary>
	[MessageContract(ProtectionLevel = ProtectionLevel.None)]
	public class ServerSideStatsConfig
	{
		[MessageBodyMember]
		public float UpdateFrequency;

		/// <summary>
		/// Returned by Connect; RequestStats has a SessionID field of the same type for later
		/// UpdateStats calls.
		/// </summary>
		[MessageBodyMember]
		public int SessionID;
	}

	[MessageContract]
	public class RequestStats
	{
		[MessageBodyMember]
		public int SessionID;

		[MessageBodyMember]
		public Int64 BeginTime;

		[MessageBodyMember]
		public Int64 EndTime;

		[MessageBodyMember]
		public string BuildRule;

		[MessageBodyMember]
		public int RequestCount;

		[MessageBodyMember]
		public int DownloadFromCacheCount;

		[MessageBodyMember]
		public int PackCount;

		[MessageBodyMember]
		public Int64 ExtractStaticDependenciesStepTime;

		[MessageBodyMember]
		public Int64 WaitingForStaticDependenciesTime;

		[MessageBodyMember]
		public Int64 AnalyzeStaticDependenciesStepTime;

		[MessageBodyMember]
		public Int64 ExtractDynamicDependenciesStepTime;

		[MessageBodyMember]
		public Int64 WaitingForDynamicDependenciesTime;

		[MessageBodyMember]
		public Int64 AnalyzeDynamicDependenciesStepTime;

		[MessageBodyMember]
		public Int64 WaitingForCacheDependenciesTime;

		[MessageBodyMember]
		public Int64 QueryCacheForAvailabilityStepTime;

		[MessageBodyMember]
		public Int64 QueryCacheTime;

		[MessageBodyMember]
		public Int64 DownloadFromCacheStepTime;

		[MessageBodyMember]
		public Int64 DownloadFromCacheTime;

		[MessageBodyMember]
		public Int64 PackStepTime;

		[MessageBodyMember]
		public Int64 FinalizeStepTime;

		[MessageBodyMember]
		public Int64 OnHoldTime;

		[MessageBodyMember]
		public Int64 PackTime;

		[MessageBodyMember]
		public Int64 DownloadFromCacheSize;
	}

	/// <summary>
	/// SessionMode.NotAllowed makes every call stand alone, so the service cannot use a WCF session
	/// to tie calls together.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.NotAllowed, ProtectionLevel = ProtectionLevel.None)]
	public interface IStatServer
	{
		[OperationContract]
		ServerSideStatsConfig Connect(ClientInfo clientInfo);

		/// <summary>
		/// Not marked IsOneWay, so the client still waits for the server's empty reply.
		/// </summary>
		[OperationContract]
		void UpdateStats(RequestStats stats);
	}

	// Constants for communication between client and server.
	public static class StatServerSettings
	{
		/// <summary>
		/// Client and server must use the same values; changing them on only one side leaves the
		/// two unable to connect.
		/// </summary>
		public const string ServiceName = "StatServer";

		public const int Port = 15600;
	}
}
