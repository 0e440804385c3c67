using System;
using System.Net;
using System.Net.Sockets;

using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>The ConnectionManager is used to create a full-duplex TCP (Transmission Control Protocol) connection with a remote host</summary>
    public sealed class ConnectionManager : Singleton<ConnectionManager>
    {
        private ConnectionManager()
        {
        }

        public void Close()
        {
        }

        /// <summary>Creates a connection with a remote host on the specified port.</summary>
        /// <returns>A Connection object if the connection is successful, NULL otherwise.</returns>
        public Connection CreateConnection(
            // The IP address or hostname of the remote host.
            string addr,
            // The port of the remote host to connect to.
            int port,
            // Time in milliseconds to wait for the connection to be completed.
            int timeoutMs = 15000)
        {
            try
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Start the connection with the remote host
                IAsyncResult result = socket.BeginConnect(addr, port, null, null);

                // Wait for the connect to timeout or complete. Note connect never throws exception so it does not need try/catch protection.
                result.AsyncWaitHandle.WaitOne(timeoutMs, true);
                // Close the socket and inform the caller of the error.
                if (!socket.Connected)
                {
                    socket.Close();
                    return null;
                }

                // Successfully connected
                return new Connection(socket);
            }
            catch (SocketException)
            {
                // Error in accessing and the service in the socket sub system.
                return null;
            }
        }

        /// <summary>Sets a server connection with a specified blocking mode, periodic poll interval and queue size for incoming connections.</summary>	
        /// <returns>A ServerConnection object if the connection is successful, NULL otherwise.</returns>
        public static bool CreateServerConnection(int port, out ServerConnection connection, out string errorMessage)
        {
            try
            {
                // Create the listening socket.
                var listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Bind socket to a port on any local IP address.
                listenerSocket.Bind(new IPEndPoint(IPAddress.Any, port));
                listenerSocket.Blocking = false;

                listenerSocket.Listen(256);

                // Success, create a ServerConnection
                connection = new ServerConnection(listenerSocket);
                errorMessage = null;
            }
            catch (SocketException exception)
            {
                errorMessage = exception.ToString();
                connection = null;
                return false;
            }
            return true;
        }
    }
}
