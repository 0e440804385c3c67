/*
 * Wraps one PassiveEngineInfo with the UI state of an engine connections row and derives its
 * status flags. Whether the entry is manual or from the target manager depends only on whether
 * info.targetType is null. The Availability bit flags, assigned from outside, decide whether a
 * target-manager entry was deleted and whether the target answers ping. These flags combine with
 * the game address check into IsConnectable.
 */
using System;
using System.Net;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.Engine;



namespace RENNOTIX.Tools.Editor.Views.EngineConnections
{

 internal sealed class EngineConnectionsEntry
	{
		private DateTime lastTickUpdate;
		private int progressTickCount;
		private readonly PassiveEngineInfo info;



		public EngineConnectionsEntry (PassiveEngineInfo info)
		{
			this.info = info;
		}



		public bool IsModifiable
		{
			get
			{
				return
					IsManual;
			}
		}

		public bool IsDeletedTargetManagerTarget
		{
			get
			{
				// True when the target came from the target manager but the TargetManager bit is
				// no longer set in Availability.
				return
					IsFromTargetManager &&
					(Availability & TargetAvailability.TargetManager) == 0;
			}
		}

		public bool IsAvailableByPing
		{
			get
			{
				return
					IsPingable &&
					(Availability & TargetAvailability.Ping) != 0;
			}
		}

		public bool IsConnectable
		{
			get
			{
				// Any state other than Disconnected counts as connectable. Otherwise a
				// target-manager entry with an empty game address that answers ping is still
				// connectable, because its address can be detected.
				if (ConnectionStatus.State != EngineConnectionState.Disconnected)
				{
					return
						true;
				}
				return
					IsAvailableByPing &&
					(IsGameAddressValid || IsPossibleToDetectGameAddress);
			}
		}

		public bool IsPossibleToDetectGameAddress
		{
			get
			{
				return
					IsFromTargetManager &&
					!IsDeletedTargetManagerTarget;
			}
		}

		public bool IsManual
		{
			get
			{
				return
					info.targetType == null;
			}
		}

		public bool IsFromTargetManager
		{
			get
			{
				return
					info.targetType != null;
			}
		}

		public bool IsPingable
		{
			get
			{
				return
					!String.IsNullOrEmpty (info.devAddr);
			}
		}

		public bool IsGameAddressValid
		{
			get
			{
				return
					IsValid (info.addr);
			}
		}

		public bool IsNotResponding
		{
			get;
			set;
		}

		public DateTime LastTickUpdate
		{
			get
			{
				return
					lastTickUpdate;
			}
		}

		public DetailedConnectionStatus ConnectionStatus {
			get {
				return
					connectionStatus;
			}
			set {
				connectionStatus = value;
			}
		}

		public TargetAvailability Availability
		{
			get;
			set;
		}

		public PassiveEngineInfo Info
		{
			get
			{
				return
					info;
			}
		}

		public EngineController Engine
		{
			get;
			set;
		}

		public int ProgressTickCount
		{
			get
			{
				return
					progressTickCount;
			}
		}

		public bool Expanded
		{
			get;
			set;
		}



		/// <summary>
		/// Records when the tick happened in UTC and advances the counter; nothing in this class
		/// resets it.
		/// </summary>
		public void IncreaseProgressTickCount()
		{
			lastTickUpdate =
				DateTime.UtcNow;
			progressTickCount++;
		}

/// <summary>
/// The connection status starts as the disconnected state, so IsConnectable relies on the ping and
/// address checks until a status is assigned.
/// </summary>
private static readonly IPAddress ZERO_ADDRESS =
new IPAddress (0); private DetailedConnectionStatus connectionStatus = DetailedConnectionStatus.disconnectedState;



		private static bool IsValid(string ipOrHostName)
		{
			if (String.IsNullOrEmpty(ipOrHostName))
			{
				return false;
			}

			IPAddress ipAddress;

			if (IPAddress.TryParse(ipOrHostName, out ipAddress))
			{
				return !ipAddress.Equals(ZERO_ADDRESS);
			}

			return true;
		}
	}

}
