/*
 * Event data for a cancellable query raised before an entity-file checkout. It carries a reason,
 * four resource lists grouped by the problem each resource has, and a LockingEnabled flag a
 * handler may change. Cancel comes from CancelEventArgs, so a handler can set it to answer the
 * raiser.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Services
{
  public sealed class QueryCheckoutEntityFileEventArgs :
    CancelEventArgs
  {
    private readonly string reason;

    private readonly ResourceID[] readOnlyResources;
    private readonly LockedResource[] notLockableByYouResources;
    private readonly LockedResource[] exclusiveOpenResources;
    private readonly ResourceID[] haveRevisionNotLatestResourceIDs;

    /// <summary>
    /// Starts true. Along with Cancel, it is the only member a handler can write.
    /// </summary>
    private bool lockingEnabled = true;

    /// <summary>
    /// Each sequence is copied into an array once here, so lazy sources are enumerated a single
    /// time and later changes to them are not seen. A null sequence makes ToArray throw.
    /// </summary>
    public QueryCheckoutEntityFileEventArgs(string reason,
      IEnumerable<ResourceID> readOnlyResources,
      IEnumerable<LockedResource> notLockableByYouResources,
      IEnumerable<LockedResource> exclusiveOpenResources,
      IEnumerable<ResourceID> haveRevisionNotLatestResourceIDs)
    {
      this.reason = reason;
      this.readOnlyResources = readOnlyResources.ToArray();
      this.notLockableByYouResources = notLockableByYouResources.ToArray();
      this.exclusiveOpenResources = exclusiveOpenResources.ToArray();
      this.haveRevisionNotLatestResourceIDs = haveRevisionNotLatestResourceIDs.ToArray();
    }

    public bool LockingEnabled
    {
      get
      {
        return lockingEnabled;
      }
      set
      {
        lockingEnabled = value;
      }
    }

    public string Reason
    {
      get
      {
        return reason;
      }
    }

    public ResourceID[] ReadOnlyResources
    {
      get
      {
        return readOnlyResources;
      }
    }

    public LockedResource[] NotLockableByYouResources
    {
      get
      {
        return notLockableByYouResources;
      }
    }

    public LockedResource[] ExclusiveOpenResources
    {
      get
      {
        return exclusiveOpenResources;
      }
    }

    public ResourceID[] HaveRevisionNotLatestResourceIDs
    {
      get
      {
        return haveRevisionNotLatestResourceIDs;
      }
    }
  }
}
