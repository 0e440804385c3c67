using System.Collections.Generic;
using System.Threading;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System.IO;

namespace RENNOTIX.Tools.Packers.Utility
{
  /// <summary>
  /// Wraps around the way ResourceDatabase async loading works, to provide an easy "queue" of resources.
  /// Enqueue is non-blocking. Dequeue will block until the resource pointed to by the start of the queue
  /// is loaded. 
  /// </summary>
  public class ResourceLoadQueue
  {
    private class ResourceRequest
    {
      /// <summary>
      /// Counts queued requests for the same ID that share one entry. The entry is removed once the
      /// last of them is dequeued.
      /// </summary>
      public int numberOfRequests;
      public ResourceLoadedCallbackInfo info;
    }

    private object mutex = new object();
    private Dictionary<ResourceID, ResourceRequest> results = new Dictionary<ResourceID, ResourceRequest>();
    private Queue<ResourceID> queue = new Queue<ResourceID>();

    public void Enqueue( ResourceID id )
    {
      lock( mutex )
      {
        queue.Enqueue( id );
        // The entry is created before the load starts, so the callback always finds it, even one
        // that runs synchronously. The load is started outside the lock so that such a callback
        // can take the lock.
        results.GetValueOrAddNew( id ).numberOfRequests++;
      }

      PackHelper.BeginGetResourceStream( id, ResourceLoadedCallBack );
    }

    public Stream Dequeue( out ResourceID id, out string errorMessage )
    {
      lock( mutex )
      {
        // Throws when the queue is empty. Results are handed out in enqueue order, even if a later
        // load finishes first.
        id = queue.Dequeue();
        while( results[ id ].info == null )
          Monitor.Wait( mutex ); //wait for load of this resource to complete.

        errorMessage = results[ id ].info.errorMessage;

        Stream stream = null;
        if( results[id].info.Succeded )
        {
          // A null stream is returned on failure, with errorMessage set. The caller owns the
          // returned stream and must dispose it.
          stream = new FileStream( results[ id ].info.path, FileMode.Open, FileAccess.Read, FileShare.Read );
        }

        if( --results[ id ].numberOfRequests == 0 )
          results.Remove( id );

        return stream;
      }
    }

    public int Count
    {
      get { return queue.Count; }
    }

    private void ResourceLoadedCallBack( ResourceLoadedCallbackInfo info )
    {
      lock( mutex )
      {
        // Repeated requests for one ID each overwrite info; a waiter only needs it to be non-null.
        ResourceRequest request;
        if( results.TryGetValue( info.id, out request ) )
          request.info = info;
        Monitor.PulseAll( mutex );
      }
    }
  }
}
