using System.Collections.Generic;
using System.Threading;
using System.Linq;

using RENNOTIX.Tools.Trace;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>Class that listens to an interface and port and accepts connections, handling connection management.</summary>
    public class ConnectionListener : Disposable
    {
        #region Destructor

        /// <summary>Called when there are no more references to this object, disposes all managed objects.</summary>
        protected override void Dispose(
            // true if this is a call from Dispose(), otherwise it's from the Finalizer
            bool disposing)
        {
            if (disposing)
            {
                G2Debug.Assert(!isRunning);

                foreach (var connection in connections)
                    connection.Dispose();

                connections.Clear();
            }
        }
        #endregion

        /// <summary>Setup listener port to begin accepting connections.</summary>
        /// <returns>a bool that indicates whether it successfully bound.</returns>
        public bool Start(int port, out string errorMessage)
        {
            if (!ConnectionManager.CreateServerConnection(port, out serverConnection, out errorMessage))
                return false;

            var anyWorks = serverConnection.AcceptAsync(OnIncomingConnection);

            updateThread = new Thread(Update) { Name = "ConnectionListener", CurrentCulture = System.Globalization.CultureInfo.InvariantCulture, CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture, IsBackground = true };

            hasPendingStop = false;
            isRunning = true;
            updateThread.Start();

            errorMessage = anyWorks ? null : "Accept failed";
            return anyWorks;
        }

        public void Stop()
        {
            // Shut down the connection thread
            if(isRunning)
                hasPendingStop = true;
        }

        /// <summary>Returns true if the listener is accepting new connections.</summary>
        public bool IsRunning()
        {
            return isRunning;
        }

        #region Private Methods

        /// <summary>Called when a new connection is made.</summary>
        private void OnIncomingConnection(Connection connection)
        {
            if (connection != null)
            {
                int tempClientCount;
                lock (lockObject)
                {
                    connections.Add(connection);
                    tempClientCount = clientCount++;
                }

                try
                {
                    Singleton<RemoteCallManager>.Instance.RegisterIncomingRemoteSite(connection, "Client" + tempClientCount);
                }
                catch (RemoteCallException)
                {
                    lock(lockObject)
                        connections.Remove(connection);
                }
            }

            var server = serverConnection;
            if(server != null)
            {
                var isRunning = server.AcceptAsync(OnIncomingConnection);
                G2Debug.Assert(isRunning || hasPendingStop, "Unexpected network error");
            }
        }

        /// <summary>Thread function.  This thread accepts new connections, manages existing connections and handles connection dispatch.</summary>
        private void Update()
        {
            while (!hasPendingStop)
            {
                // Remove any connections that have dropped
                IEnumerable<Connection> disconnectedConnections;
                lock(lockObject)
                {
                    disconnectedConnections = connections.Where(connection => !connection.Connected).ToList();
                }
                foreach(var connection in disconnectedConnections)
                    connection.Dispose();
                lock (lockObject)
                {
                    connections.RemoveRange(disconnectedConnections);
                }
                Thread.Sleep(500);
            }

            // A signal was received, close all connections
            serverConnection.Close();
            serverConnection = null;
            isRunning = false;
        }
        #endregion

        #region Private Data - Members

        object lockObject = new object();
        private ServerConnection serverConnection;
        private readonly Set<Connection> connections = new Set<Connection>();
        private Thread updateThread;
        private bool isRunning;
        private bool hasPendingStop;
        private int clientCount;

        #endregion
    }
}
