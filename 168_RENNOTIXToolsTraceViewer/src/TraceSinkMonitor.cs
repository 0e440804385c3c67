/*
 * Connects a TraceSinkListener to the loopback address and, on a Windows Forms timer, drains the
 * listener's queued trace messages in batches and hands each batch to MessagesReceived
 * subscribers. A null message at the end of a batch marks the end of the stream. When that
 * happens, the messages before it are dispatched first, and then Disconnect runs. Disconnect stops
 * the timer, flushes the queue once more, disposes the listener and raises TraceSinkDisconnected.
 * Because the timer is a Forms timer, ticks and event handlers run on the UI thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
    public class TraceSinkMonitor : DisposableUtil.StrictDisposable
    {
      #region Fields
      TraceSinkListener listener;

      /// <summary>
      /// At 100 ms, subscribers receive at most ten batches per second.
      /// </summary>
      const int BATCH_MESSAGE_DISPATCH_INTERVAL = 100; // # of milliseconds between messages being dispatched to subscribers

      Timer dispatchTimer;
      #endregion


      #region Operations
      public bool Connect()
      {
        listener = new TraceSinkListener( IPAddress.Loopback );


        // On failure the listener holds no socket, so this returns false without starting the
        // timer. The listener field stays set, and IsConnected reports false.
        if (!listener.IsConnected)
        {
          return false;
        }

        dispatchTimer = new Timer() { Interval = BATCH_MESSAGE_DISPATCH_INTERVAL };
        dispatchTimer.Tick += dispatchTimer_Tick;
        dispatchTimer.Enabled = true;

        return true;
      }
      public void Disconnect()
      {
        // The timer is stopped first so that no tick runs while the listener is being torn down.
        // The flush that follows delivers anything received before disposal.
        DisposableUtil.DisposeAndNull( ref dispatchTimer );
        
        PushQueuedMessages();

       
        DisposableUtil.DisposeAndNull( ref listener );

        RaiseTraceSinkDisconnected();
      }
      #endregion Operations

      #region Events

      public event MessageReceivedDelegate MessagesReceived;

      public event TraceSinkDisconnectedDelegate TraceSinkDisconnected;
      #endregion Events


      #region Attributes

      public bool IsConnected
      {
        get
        {
          var connected = (listener != null) && listener.IsConnected;

          return connected;
        }
      }

      #endregion Attributes


      #region Cleanup
      protected override void Dispose( bool disposing )
      {
        // Disconnect only runs on an explicit dispose, and only once.
        if (!disposing || IsDisposed) return;

        Disconnect();
      }
      #endregion
      #region Private

      void dispatchTimer_Tick( object sender, System.EventArgs e )
      {
        PushQueuedMessages();
        }

      void PushQueuedMessages()
      {
        if (listener == null)
          return;

        // RetrieveMessages removes what it returns, so each message is dispatched once.
        var messages = listener.RetrieveMessages().ToList();
        if (!messages.Any())
          return;

        // a null last message is the end-of-stream marker
        var connectionDropped = messages.Last() == null;
        // For example, a batch [a, b, null] dispatches [a, b] and then disconnects. A batch [null]
        // alone dispatches nothing and just disconnects.
        if (connectionDropped)
        {
          messages.RemoveAt( messages.Count - 1 );
    }

        if (messages.Any())
        {
          RaiseMessagesReceived( messages );
        }

        if (connectionDropped)
        {
          Disconnect();
      }
    }
      #endregion Private


      #region Event dispatch

      void RaiseTraceSinkDisconnected()
      {
        if (TraceSinkDisconnected != null)
        {
          TraceSinkDisconnected();
        }
      }

      void RaiseMessagesReceived( IEnumerable<TraceMessage> messages )
      {
        if (MessagesReceived != null)
        {
          MessagesReceived( messages );
      }
    }

      #endregion
  }
}
