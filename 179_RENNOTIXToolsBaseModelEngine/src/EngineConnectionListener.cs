/*
 * Listens for TCP connections on a port on every IPv4 interface and hands each accepted socket to
 * EngineConnectionIncoming subscribers. The constructor opens the socket and starts an accept
 * loop. Each completion ends the accept, posts the socket to
 * SafeAsyncOperationManager.Synchronizer and starts the next accept. One lock guards the listening
 * socket, and disposal clears it so a pending callback ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.Engine {
  public sealed class EngineConnectionListener : DisposableSingleton<EngineConnectionListener> {
    private readonly object listeningSocketMutex = new object();
    private Socket listeningSocket;

    public EngineConnectionListener(int port) {
      var failed = true;
      try {
        var lockTaken = false;
        try {
          Monitor.Enter(listeningSocketMutex, ref lockTaken);
          listeningSocket = OpenListeningSocket(port);
          listeningSocket.BeginAccept(SocketAccepted, null);
        } finally {
          if (lockTaken) Monitor.Exit(listeningSocketMutex);
        }
        failed = false;
      } finally {
        // If opening or the first BeginAccept throws, the instance is disposed before the
        // exception propagates.
        if (failed) base.Dispose();
      }
    }

    internal event EngineConnectionIncomingHandler EngineConnectionIncoming;

    protected override void Dispose(bool disposing) {
      if (disposing) {
        var lockTaken = false;
        try {
          Monitor.Enter(listeningSocketMutex, ref lockTaken);
          DisposableUtil.DisposeAndNull(ref listeningSocket);
        } finally {
          if (lockTaken) Monitor.Exit(listeningSocketMutex);
        }
      }
    }

    private static Socket OpenListeningSocket(int port) {
      var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      try {
        socket.Bind(new IPEndPoint(IPAddress.Any, port));
        socket.Listen(1);
      } catch (SocketException e) {
        socket.Close();
        throw new EngineConnectionException("Cannot open listening socket.", e);
      }
      return socket;
    }

    private void SocketAccepted(IAsyncResult ar) {
      Socket acceptedSocket;
      var lockTaken = false;
      try {
        Monitor.Enter(listeningSocketMutex, ref lockTaken);
        // Null means the listener was disposed, so the loop stops here.
        if (listeningSocket == null) return;
        try {
          acceptedSocket = listeningSocket.EndAccept(ar);
        } catch (SocketException) {
          // A failed accept starts the next one, so one bad connection does not end listening.
          listeningSocket.BeginAccept(SocketAccepted, null);
          return;
        }
        // Posting through the synchronizer keeps subscribers from running inside this callback
        // while the lock is held.
        SafeAsyncOperationManager.Synchronizer.BeginInvoke((Action<Socket>) RaiseEngineConnectionIncoming, new object[] { acceptedSocket });
        listeningSocket.BeginAccept(SocketAccepted, null);
      } finally {
        if (lockTaken) Monitor.Exit(listeningSocketMutex);
      }
    }

    private void RaiseEngineConnectionIncoming(Socket socket) {
      // Disposal can happen after posting, and the connection is then closed rather than
      // delivered.
      if (IsDisposed) {
        socket.Close();
        return;
      }
      // Unless a handler calls Handle, disposing the args closes the socket.
      using (var args = new EngineConnectionIncomingEventArgs(socket)) {
        if (EngineConnectionIncoming != null) EngineConnectionIncoming(args);
      }
    }
  }
}
