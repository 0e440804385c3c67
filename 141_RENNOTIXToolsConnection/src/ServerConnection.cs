using System;
using System.Net.Sockets;

using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>A class that listens for incoming connections on a specific port</summary>
    ///
    /// Use this class to accept connections. The caller sets the port to be bound and waits for new connections.
    public class ServerConnection
    {
        #region Constructor

        /// <summary>Create ServerConnection from an existing socket.</summary>
        public ServerConnection(Socket socket)
        {
            listenerSocket = socket;
        }

        /// <summary>Blocking call to retrieve the next pending Connection request.</summary>
        public Connection Accept()
        {
            try
            {
                return new Connection(listenerSocket.Accept());
            }
            catch (SocketException)
            {
                // Failed to connect in a blocking way
                return null;
            }
        }

        /// <summary>Non-blocking (asynchronous) call to retrieve the next pending Connection request.</summary>
        public bool AcceptAsync(Action<Connection> callback)
        {
            try
            {
                Socket listenerSocket = this.listenerSocket;
                listenerSocket.BeginAccept((result) =>
                {
                    try
                    {
                        if (socketClosed)
                            // We expect this exception when our side closes the connection
                            return;

                        var acceptedSocket = ((Socket)result.AsyncState).EndAccept(result);
                        callback(new Connection(acceptedSocket));
                    }
                    catch (SocketException)
                    {
                        // Failed to connect in a non-blocking way
                        callback(null);
                    }

                }, listenerSocket);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Close()
        {
            socketClosed = true;
            listenerSocket.Close();
        }

        #endregion

        #region Data

        private readonly Socket listenerSocket;
        /// a flag to make sure we don't get a socket exception when we're shutting down and then start to retry - just trow an exception out
        private volatile bool socketClosed;
        #endregion
    }
}
