/*
 * Keeps a caller-supplied collection filled with trace messages from a TraceSinkMonitor. A
 * received message is added only while Capturing is true and only if every filter includes it.
 * Setting Filters also prunes messages already in the collection that fail the new filters.
 * Dispose unsubscribes from the monitor.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;


namespace RENNOTIX.Tools.TraceViewer
{
  sealed class TraceSinkMonitorBinding : DisposableUtil.StrictDisposable
  {
    #region Construction

    public TraceSinkMonitorBinding( TraceSinkMonitor monitor, ICollection<TraceMessage> messageCollection )
    {
      this.monitor = monitor;
      this.messageCollection = messageCollection;

      monitor.MessagesReceived += monitor_MessagesReceived;
    }

    #endregion

    #region Attributes

    public bool Capturing
    {
      get { return capturing; }
      set { capturing = value; }
    }


    public IEnumerable<IMessageFilter> Filters
    {
      get { return filters; }
      set
      {
        filters = value;
        // An empty filter set passes everything, because All over no filters is true. Pruning only
        // removes messages, so ones excluded earlier are not restored when filters loosen.
        CollectionUtil.RemoveWhere( messageCollection, message => !PassesFilter( message ) );
      }
    }
    #endregion

    #region Cleanup

    protected override void Dispose( bool disposing )
    {
      if (disposing && monitor != null)
      {
        monitor.MessagesReceived -= monitor_MessagesReceived;
        monitor = null;
      }
    }
    #endregion

    #region Handlers

    void monitor_MessagesReceived( IEnumerable<TraceMessage> messages )
    {
      // Batches arriving while not capturing are dropped, not buffered for later.
      if (!capturing)
      {
        return;
      }

      foreach (var message in messages)
      {
        if (PassesFilter( message ))
        {
          messageCollection.Add( message );
        }
      }
    }

    bool PassesFilter( TraceMessage message )
    {
      return filters.All( filter => filter.Include( message ) );
    }

    #endregion

    TraceSinkMonitor monitor;
    readonly ICollection<TraceMessage> messageCollection;
    bool capturing = true;

    IEnumerable<IMessageFilter> filters = new IMessageFilter[0];
  }
}
