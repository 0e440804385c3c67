using System;
using System.Net.Sockets;
using System.Collections.Generic;


namespace RENNOTIX.Tools.G2Utility {
	/// <summary>
	/// This class groups together some utility one-off functions that don't fit in Socket class.
	/// </summary>
	public static class SocketUtil {
		// Following error codes are defined in Winsock.h
		const int WSAEINTR = 10004;
		const int WSAESHUTDOWN = 10058;

		/// <summary>
		/// If the blocking call is interrupted by request then return true, false otherwise.
		/// </summary>
		public static bool IsWSAInterrupted(System.Net.Sockets.SocketException e) {
			return e.ErrorCode == WSAEINTR;
		}

		public static bool IsWSAShutdown(System.Net.Sockets.SocketException e) {
			return e.ErrorCode == WSAESHUTDOWN;
		}

		/// <summary>
		/// Settings apply to this socket only. Returns true when IOControl reports 0.
		/// </summary>
		public static bool SetSocketKeepAliveValues(this Socket socket, bool enableKeepAlive, uint keepAliveTimeMs, uint keepAliveIntervalMs) {
			byte[] keepAliveValues = GetTCPKeepAliveStruct(enableKeepAlive, keepAliveTimeMs, keepAliveIntervalMs);
			int result = socket.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);

			return result == 0;
		}

		/// <summary>
		/// Builds the Winsock tcp_keepalive struct as three 32-bit values: on/off, idle ms before
		/// the first probe, and ms between probes. That makes 12 bytes in machine byte order.
		/// </summary>
		private static byte[] GetTCPKeepAliveStruct(bool enableKeepAlive, uint keepAliveTimeMs, uint keepAliveIntervalMs) {
			uint dummy = enableKeepAlive ? (uint)1 : (uint)0;

			List<byte> values = new List<byte>();
			values.AddRange(BitConverter.GetBytes(dummy));
			values.AddRange(BitConverter.GetBytes(keepAliveTimeMs));
			values.AddRange(BitConverter.GetBytes(keepAliveIntervalMs));
			return values.ToArray();
		}

	} // class SocketUtil
} // namespace RENNOTIX.Tools.G2Utility
