/*
 * Accepts TCP connections on a port on a dedicated thread and hands each socket to the
 * ConnectionAccepted handlers, closing it when no handler is attached. Start opens the listener
 * before starting the thread. Stop closes the listener, which makes the blocked accept fail, and
 * then joins the thread. Handlers run on the listener thread, so the next accept waits until they
 * return.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TraceSink
{
    sealed class TCPTraceReceiverConnectionListener
    {
        private readonly int listeningPort;
        private TcpListener tcpListener;
        private readonly Thread thread;

        public TCPTraceReceiverConnectionListener(int listeningPort)
        {
            this.listeningPort = listeningPort;
            // The thread is created once here, and Thread.Start throws if called twice, so a
            // listener instance can be started only once.
            thread = new Thread(ListenForIncomingConnections);
            thread.Name = "TCP Connection Listener";
        }

        public event Action<Socket> ConnectionAccepted;

        public void Start()
        {
            TcpListener listener = new TcpListener( new IPEndPoint( IPAddress.Any, listeningPort ) );
            listener.Start();
            tcpListener = listener;
            thread.Start();
        }

        public void Stop()
        {
            // Stop before Start does nothing, since there is no listener or running thread.
            if ( null == tcpListener )
            {
                return;
            }
            tcpListener.Stop();
            thread.Join();
        }

        private void ListenForIncomingConnections()
        {
            // Created and started in Start, so Stop never finds tcpListener null once Start
            // has succeeded.
            try
            {
                while (true)
                {
                    Socket socket;
                    try
                    {
                        socket = tcpListener.AcceptSocket();
                    }
                    catch ( InvalidOperationException )
                    {
                        return;
                    }
                    if ( null != ConnectionAccepted )
                    {
                        {
                            ConnectionAccepted( socket );
                        }
                    }
                    else
                    {
                        socket.Close();
                    }
                }
            }
            catch ( SocketException e )
            {
                // Error 10004 is how a blocking accept reports cancellation after Stop closes the
                // listener, and it ends the thread quietly; any other socket error is rethrown
                // wrapped.
                if ( SocketUtil.IsWSACancelBlockingCall(e) )
                {
                    return;
                }
                throw new Exception( "failrure", e );
            }
        }
    }
}
