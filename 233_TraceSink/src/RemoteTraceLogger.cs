using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RENNOTIX.Tools.Trace;

namespace TraceSink
{
    public class RemoteTraceLogger : ITraceLogger, IDisposable
    {
        private Socket clientListenerSocket;
        private Thread clientListenerThread;
        private readonly Mutex mutex = new Mutex();
        private readonly List<Client> clients = new List<Client>();

        public RemoteTraceLogger()
        {
            CreateClientListenerSocket();
            CreateListenerThread();
        }

        public void LogMessage(TraceMessage message)
        {
            // Dead clients are dropped before sending, so the send loop does not try them again.
            RemoveDisconnectedClients();
            SendMessageToClients(message);
        }

        public int ConnectedClients
        {
            get { using ( new MutexLocker(mutex) ) { return clients.Count; } }
        }

        public void Dispose()
        {
            // Closing the socket makes the blocked Accept throw, which ends the listener thread;
            // the join waits at most 100 ms.
            clientListenerSocket.Close();
            clientListenerThread.Join( 100 );
        }

        private void RemoveDisconnectedClients()
        {
            using ( new MutexLocker(mutex) )
            {
                // Iterates over a copy because removing from the list being enumerated would
                // throw.
                var loopClients = new List<Client>(clients);

                foreach(Client client in loopClients)
                {
                    if (!client.IsConnected)
                    {
                        clients.Remove( client );
                    }
                }
            }
        }

        private void SendMessageToClients(TraceMessage message)
        {
            using ( new MutexLocker(mutex) )
            {
                // Holding the mutex keeps the listener thread from adding a client during
                // enumeration.
                foreach (Client client in clients)
                {
                    try
                    {
                        client.LogMessage( message );
                    }
                    catch ( SocketException )
                    {
                        //when a client looses connection (disconnects from the trace sink) a SocketException is trown
                    }
                }
            }
        }

        private void CreateClientListenerSocket()
        {
            clientListenerSocket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
            // Fixed port 15201 on all interfaces, where viewers connect to receive live messages.
            clientListenerSocket.Bind( new IPEndPoint( IPAddress.Any, 15201 ) );
        }

        private void CreateListenerThread()
        {
            clientListenerThread = new Thread( ClientListenerThread );
            clientListenerThread.Name = "ClientListenerThread";
            clientListenerThread.Start();
        }

        private void ClientListenerThread()
        {
            try
            {
                clientListenerSocket.Blocking = true;
                while (true)
                {
                    Thread.Sleep( 1 );    // allow other threads to run.

                    // Backlog of 1, so only one pending connection waits while the previous one is
                    // being handed off.
                    clientListenerSocket.Listen( 1 );

                    Socket socket = clientListenerSocket.Accept();
                    if ( null == socket )
                    {
                        break;
                    }

                    using ( new MutexLocker(mutex) )
                    {
                        //when a new client is connected we add create a new 'Client' that will take care of the 
                        //traffic.
                        clients.Add( new Client( socket ) );
                    }
                }
            }
            catch ( SocketException )
            {
                //This exception will happen when the program is closing, so we can just ignore it.
            }
            catch ( ObjectDisposedException )
            {
                 //This exception will happen when the program is closing, so we can just ignore it.
            }
        }
    }
}
