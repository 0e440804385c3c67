using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Packers.Utility
{
  /// <summary>
  /// Helper class for performing a number of requests to the Resource System. Handles synchronization etc making multiple
  /// requests to the Resource System. 
  /// </summary>
  public class PackHelper
  {
    private readonly object mutex = new object(); //for use with progress sync etc
    private readonly Dictionary<ResourceID, bool> results = new Dictionary<ResourceID, bool>();
    private readonly Dictionary<ResourceID, string> errorMessages = new Dictionary<ResourceID, string>();

    private int pendingLoads;
    
    internal static void BeginGetResourceStream( ResourceID id, ResourceDatabase.ResourceLoadedCallback callback )
    {
      // With this option set, the callback runs synchronously on the caller's thread with a file
      // path and no real load. It must not be invoked while the caller already holds a lock that
      // the callback takes.
      if( G2Application.Instance.GetApplicationOptionBool( "readResourcesDirectly", false ) )
      {
        callback( new ResourceLoadedCallbackInfo( id, Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath( id ), -1, string.Empty, string.Empty ) );
      }
      else
      {
        Singleton<ResourceDatabase>.Instance.BeginLoadResource( id, callback );
      }
    }

    public void Add( ResourceID id )
    {
      // The counter is raised before the load starts, so a callback that runs immediately can
      // never drive it below zero before WaitForCompletion runs.
      lock ( mutex )
        pendingLoads++;

      BeginGetResourceStream( id, ResourceLoadedCallBack );
    }

    private void ResourceLoadedCallBack( ResourceLoadedCallbackInfo info )
    {
      lock ( mutex )
      {
        pendingLoads--;
        // Dictionary.Add throws if the same ID completes twice, so each ID may be added only once
        // per helper.
        results.Add( info.id, info.Succeded );
        errorMessages.Add( info.id, info.errorMessage );
        // Wakes WaitForCompletion, which rechecks the pending count.
        Monitor.PulseAll( mutex );
      }
    }

    public void WaitForCompletion()
    {
      lock ( mutex )
      {
        while( pendingLoads > 0 )
          Monitor.Wait( mutex );
      }
    }

    /// <summary>
    /// Returns an enumerator of all successfully packed resources. 
    /// </summary>
    public IEnumerable<ResourceID> PackedResources
    {
      // Read without the lock, so it is only consistent after WaitForCompletion returns.
      get
      {
        return results.Where( x => x.Value ).Select( y => y.Key );
      }
    }

    /// <summary>
    /// Returns a dictionary of all resources that failed to be packed and their associated errors. 
    /// </summary>
    public Dictionary<ResourceID, string> FailedResources
    {
      get
      {
        Dictionary<ResourceID, string> failedResources = new Dictionary<ResourceID, string>();
        foreach( ResourceID resourceID in results.Where( x => x.Value == false ).Select( y => y.Key ) )
        {
          failedResources[resourceID] = errorMessages[resourceID];
        }

        return failedResources;
      }
    }
  }
}
