/*
 * Keeps the last few finished operations of selected origins, each paired with the local time it
 * was archived. They sit in a bounded first-in, first-out queue, and Operations returns a snapshot
 * of it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility
{
  internal class OperationArchive
  {
    public int NumOperationsToArchive = 5;
    public Origin[] OperationTypesToArchive = new Origin[] { Origin.EDITOR, Origin.ENGINE };

    // conditional archive if operation is the right type
    public bool ArchiveIfNecessary(Operation operation)
    {
      if (operation == null)
        return false;

      if (OperationTypesToArchive.Contains(operation.Origin))
      {
        // Drops the oldest entries until there is room. With the default limit of 5, the sixth
        // archived operation evicts the first.
        while (archivedOperations.Count >= NumOperationsToArchive)
        {
          Tuple<Operation, DateTime> result;
          archivedOperations.TryDequeue(out result);
        }
        archivedOperations.Enqueue(new Tuple<Operation, DateTime>(operation, DateTime.Now));
      }

      return false;
    }

    public Tuple<Operation, DateTime>[] Operations()
    {
      return archivedOperations.ToArray();
    }

    #region Fields

    private readonly ConcurrentQueue<Tuple<Operation, DateTime>> archivedOperations = new ConcurrentQueue<Tuple<Operation, DateTime>>();

    #endregion
  }
}
