using System.Net.Sockets;
using System.Threading;

using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>Attempts to make a connection with a remote socket and can be aborted even while connecting.</summary>
    sealed class ConnectionAttempt
    {
        #region Constructor and Destructor

        public ConnectionAttempt(
            Socket socket)
        {
            this.socket = socket;
        }

        #endregion

        #region Connect

        public void Connect(string addr, int port, int timeout)
        {
            // Start the connection
            socket.BeginConnect(addr, port, OnConnectCompleted, this);

            // Wait for the connection to either succeed or time out
            completedEvent.WaitOne(timeout);
        }

        #endregion

        #region Private - Helpers

        public void AbandonIfNotCompleted()
        {
            lock (lockObject)
            {
                if (!completed)
                    abandoned = true;
            }
        }

        public void OnConnectCompleted(System.IAsyncResult ar)
        {
            G2Debug.Assert(ar.AsyncState == this);
            lock (lockObject)
            {
                try
                {
                    socket.EndConnect(ar);
                }
                catch (SocketException e)
                {
                    exception = e;
                }

                // Now that connect has completed if the connect attempt has been abandoned close the socket.
                completed = true;
                if (abandoned)
                    socket.Close();
            }

            completedEvent.Set();
        }

        public SocketException Exception
        {
            get { lock (lockObject) return exception; }
        }

        public bool Abandoned
        {
            get { lock (lockObject) return abandoned; }
        }

        #endregion

        #region Locks

        private readonly object lockObject = new object();

        #endregion

        #region Data

        private readonly Socket socket;
        private readonly AutoResetEvent completedEvent = new AutoResetEvent(false);

        private bool abandoned;
        private bool completed;
        private SocketException exception;

        #endregion
    }
}
