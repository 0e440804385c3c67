using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;


namespace RENNOTIX.Tools.TraceViewer
{
  /// <summary>
  /// Connects to a trace service and reads from it on a background thread, queuing each parsed
  /// message plus a null end-of-stream marker when reading stops.
  /// </summary>
  public class TraceSinkListener : DisposableUtil.StrictDisposable
  {
    Thread receiverThread;
    Socket socket;
    string residualInput = string.Empty;
    readonly ConcurrentQueue<TraceMessage> messages = new ConcurrentQueue<TraceMessage>();


    public TraceSinkListener( IPAddress server )
    {
      G2Debug.AssertNotNull( server );
      G2Debug.Assert( !IsConnected );
      G2Debug.Assert( !IsDisposed );

      try
      {
        // A failed connect is caught below and leaves socket null, so callers must check
        // IsConnected instead of expecting an exception.
        socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
        socket.Connect( server, 15201 );

        receiverThread = new Thread( ReceivePackets ) { Name = "TCP packet receiver" };
        receiverThread.Start();
      }
      catch (SocketException)
      {
        Disconnect();
      }
    }
    

    public bool IsConnected
    {
      get
      { 
        // This reflects only whether the socket field is set, not whether the remote end is still
        // there.
        return socket != null;
      }
    }


    #region Access to messages

    // this method has to be thread-safe because the receiver thread may still be adding messages while we are retrieving them
    public TraceMessage[] RetrieveMessages()
    {
      var ret = messages.ToArray();

      // remove everything we just retrieved.  this is not a perfectly thread-safe operation, but the receive thread only adds,
      // so it shouldn't matter.  everything added by the receiver thread after we start the while loop won't be retrieved, but
      // whatever, they'll be included in the next retrieval.
      TraceMessage lastMessageRetrieved;
      while (ret.Any() && messages.TryDequeue(out lastMessageRetrieved) && lastMessageRetrieved != ret.Last()) ;

      return ret;
    }

    public TraceMessage[] RetrieveMessagesWithoutRemoving()
    {
      return messages.ToArray();
    }


    #endregion


    #region Communication
    protected override void Dispose(bool disposing)
    {
      Disconnect();

    }
    void Disconnect()
    {
      if (socket != null)
      {
        // The socket is closed before the Join below so that the blocking Receive fails and the
        // receiver thread can finish.
        if (socket.Connected)
        {
          socket.Shutdown( SocketShutdown.Both );
          socket.Close();
        }

        socket.Dispose();
        socket = null;
      }

      if (receiverThread != null)
      {
        receiverThread.Join();
        receiverThread = null;
      }
    }
    #endregion Communication

    #region Receiver thread
    void ReceivePackets()
    {
      var buf = new byte[8192];

      while (true)
      {
        var bytesReceived = 0;
        try { bytesReceived = socket.Receive( buf ); }

        // this gets thrown when the host stops listening (closes the socket) in the middle of receiving a message, if the host initiates the disconnect
        catch (SocketException)
        {
          break;
        }

        // this gets thrown when the socket is closed because the connection is terminated by the remote host
        catch (ObjectDisposedException)
        {
          break;
        }

        catch (NullReferenceException)
        {
          break;
        }


        // zero bytes received means the host has disconnected.
        if (bytesReceived == 0)
        {
          break;
        }

        var chunk = Encoding.Default.GetString( buf, 0, bytesReceived );

        ExtractPackets( chunk );
      }

      // we're going away...
      SignalEndOfStream();
    }

    /// <summary>
    /// A TCP read can end partway through a packet. The unparsed tail is kept in residualInput and
    /// put in front of the next chunk. Only the receiver thread touches it.
    /// </summary>
    void ExtractPackets( string input )
    {
      if (residualInput.Length != 0)
      {
        input = residualInput + input;
      }

      var packet = Parser.ExtractFirstPacket( input );
      while (packet.Length != 0)
      {
        ParsePacket( packet );

        input = input.Remove( 0, input.IndexOf( packet ) + packet.Length );
        packet = Parser.ExtractFirstPacket( input );
      }

      residualInput = input;
    }

    void ParsePacket( string packet )
    {
      var packetType = Parser.ParseType( packet );
      // Packets other than messages are read and then dropped.
      if (packetType != TraceType.Message)
      {
        return;
      }

      try
      {
        var message = Parser.ParseMessage( packet );
        QueueMessage( message );
      }

      catch (PacketSyntaxException)
      {
      }
    }

    void SignalEndOfStream()
    {
      QueueMessage( null );
    }

    void QueueMessage( TraceMessage message ) 
    {
      messages.Enqueue( message );
    }

    #endregion
  }
}
