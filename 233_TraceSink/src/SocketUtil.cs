using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace TraceSink
{
    public static class SocketUtil
    {
        const int WSA_CANCEL_BLOCKING_CALL = 10004;

        /// <summary>
        /// Tells an interrupted blocking call (WSAEINTR, 10004) apart from real socket errors, used
        /// to detect a deliberate shutdown.
        /// </summary>
        public static bool IsWSACancelBlockingCall(SocketException e)
        {
            return e.ErrorCode == WSA_CANCEL_BLOCKING_CALL;
        }

        /// <summary>
        /// See http://msdn.microsoft.com/en-us/library/dd877220(VS.85).aspx
        /// </summary>
        /// <param name="socket">The socket to configure</param>
        /// <param name="enableKeepAlive">Represents whether or not to enable Keep-Alive.</param>
        /// <param name="keepAliveTimeMs">Represents the value, in milliseconds, relating to the keep alive timeout.</param>
        /// <param name="keepAliveIntervalMs">Represents the value, in milliseconds, relating to the keep alive interval.</param>
        public static bool SetSocketKeepAliveValues(this Socket socket, bool enableKeepAlive, uint keepAliveTimeMs, uint keepAliveIntervalMs)
        {
            byte[] tcpKeepAliveStruct = GetTCPKeepAliveStruct(enableKeepAlive, keepAliveTimeMs, keepAliveIntervalMs);
            int result = socket.IOControl(IOControlCode.KeepAliveValues, tcpKeepAliveStruct, null); 
            
            //WinSock 2 IOControl returns 0 on success and SOCKET_ERROR (which is -1) on failure.
            return result == 0;
        }

        /// <summary>
        /// Builds the tcp_keepalive structure: three 32-bit values in order onoff, keepalivetime,
        /// keepaliveinterval, 12 bytes in all, in the machine's byte order.
        /// </summary>
        private static byte[] GetTCPKeepAliveStruct(bool enableKeepAlive, uint keepAliveTimeMs, uint keepAliveIntervalMs)
        {
            UInt32 onOrOff = (enableKeepAlive ? (uint)1 : (uint)0);
            List<byte> list = new List<byte>();
            list.AddRange(BitConverter.GetBytes(onOrOff));
            list.AddRange(BitConverter.GetBytes(keepAliveTimeMs));
            list.AddRange(BitConverter.GetBytes(keepAliveIntervalMs));
            return list.ToArray();
        }
    }
}
