/*
 * Cancellable event data listing unlocked resources and resources that cannot be locked by you.
 * Both lists are copied into arrays at construction, so handlers see a fixed snapshot and may set
 * Cancel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Services
{
  public sealed class QuerySubmitLockEntityFilesEventArgs :
    CancelEventArgs
  {
    private readonly ResourceID[] unlockedResources;
    private readonly LockedResource[] notLockableByYouResources;

    public QuerySubmitLockEntityFilesEventArgs(IEnumerable<ResourceID> unlockedResources,
      IEnumerable<LockedResource> notLockableByYouResources)
    {
      this.unlockedResources = unlockedResources.ToArray();
      this.notLockableByYouResources = notLockableByYouResources.ToArray();
    }

    /// <summary>
    /// The array itself is returned, not a copy, so a handler can change its elements.
    /// </summary>
    public ResourceID[] UnlockedResources
    {
      get
      {
        return unlockedResources;
      }
    }

    public LockedResource[] NotLockableByYouResources
    {
      get
      {
        return notLockableByYouResources;
      }
    }
  }
}
