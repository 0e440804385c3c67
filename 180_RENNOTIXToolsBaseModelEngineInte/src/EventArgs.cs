using System;

using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using System.Net;

namespace RENNOTIX.ToolsBase.Model.EngineInterface
{
	/// <summary>
	/// Arguments for querying whether an engine can be claimed while it is already claimed by another machine.
	/// </summary>
	public sealed class QueryForceClaimTargetEventArgs
	{
		#region Public Properties

		/// <summary>
		/// Err on the side of safety -- this pre-empts an external process, so we shouldn't do this
		/// without very specific user instruction.
		/// </summary>
		public bool Force { get; set; }
		/// <summary>
		/// The engine's claim error, passed on so the handler can show why a forced claim is being
		/// asked for.
		/// </summary>
		readonly string errorMessage;
		public string ErrorMessage { get { return errorMessage; } }
		#endregion

		#region Constructor
		public QueryForceClaimTargetEventArgs(string errorMessage)
		{
			this.errorMessage = errorMessage;
		}
		#endregion
	}

	/// <summary>
	/// Arguments for querying whether to an incoming connection should be accepted.
	/// </summary>
	public sealed class QueryAcceptIncomingConnectionEventArgs
	{
		#region Public Properties

		/// <summary>
		/// Unless otherwise set, all incoming connections are accepted. If this is set to null,
		/// the connection will be ignored.
		/// </summary>
		public PassiveEngineInfo SuppliedEngineInfo { get; set; }
		/// <summary>
		/// Set only when the connection already belongs to a known engine; it can be null.
		/// </summary>
		readonly PassiveEngineInfo existingEngineInfo;
		public PassiveEngineInfo ExistingEngineInfo { get { return existingEngineInfo; } }
		readonly IPEndPoint remoteEndPoint;
		public IPEndPoint RemoteEndPoint { get { return remoteEndPoint; } }
		#endregion

		#region Constructor
		public QueryAcceptIncomingConnectionEventArgs(IPEndPoint remoteEndPoint, PassiveEngineInfo existingEngineInfo)
		{
			this.existingEngineInfo = existingEngineInfo;
			this.remoteEndPoint = remoteEndPoint;
		}
		#endregion
	}

	/// <summary>
	/// Arguments to event triggered when an external connection failed.
	/// </summary>
	public sealed class IncomingConnectionFailedEventArgs : EventArgs
	{
		#region Private Values
		/// <summary>
		/// All fields are readonly and set once in the constructor.
		/// </summary>
		readonly IPEndPoint remoteEndPoint;
		readonly PassiveEngineInfo suppliedEngineInfo;
		readonly EngineConnectionException engineConnectionException;
		#endregion

		#region Public Properties
		public EngineConnectionException EngineConnectionException { get { return engineConnectionException; } }
		public IPEndPoint RemoteEndPoint { get { return remoteEndPoint; } }
		public PassiveEngineInfo SuppliedEngineInfo { get { return suppliedEngineInfo; } }
		#endregion

		#region Constructor
		public IncomingConnectionFailedEventArgs(IPEndPoint remoteEndPoint, PassiveEngineInfo suppliedEngineInfo, EngineConnectionException engineConnectionException)
		{
			this.remoteEndPoint = remoteEndPoint;
			this.suppliedEngineInfo = suppliedEngineInfo;
			this.engineConnectionException = engineConnectionException;
		}
		#endregion
	}

	/// <summary>
	/// Arguments for PinSignaled events.
	/// </summary>
	public struct PinSignaledEventArgs
	{
		#region Public Properties
		public int Index { get { return index; } }
		public PinConnection Connection { get { return connection; } }
		public object Data { get { return data; } }
		#endregion

		#region Private Fields
		readonly int index;
		readonly PinConnection connection;
		readonly object data;
		#endregion

		#region Constructor
		/// <summary>
		/// A struct, so the default constructor leaves index at 0 and connection and data null.
		/// </summary>
		public PinSignaledEventArgs(int index, PinConnection connection, object data)
		{
			this.index = index;
			this.connection = connection;
			this.data = data;
		}
		#endregion
	}
}
