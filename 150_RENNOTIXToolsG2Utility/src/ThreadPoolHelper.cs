using System;
using System.Threading;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// Queues work on the thread pool and counts the items not yet finished, so shutdown can wait
	/// for them and running items can see that a shutdown is pending.
	/// </summary>
	public static class ThreadPoolHelper
	{
		private static int pendingItems;
		private static volatile bool shutdownPending;

		public static bool QueueUserWorkItem(WaitCallback callback)
		{
			return QueueUserWorkItem(callback, null);
		}

		public static bool QueueUserWorkItem(WaitCallback callback, object state)
		{
			Interlocked.Increment(ref pendingItems);
			try
			{
				return ThreadPool.QueueUserWorkItem(delegate(object s)
				{
					try
					{
						callback(s);
					}
					finally
					{
						Interlocked.Decrement(ref pendingItems);
					}
				}, state);
			}
			catch
			{
				Interlocked.Decrement(ref pendingItems);
				throw;
			}
		}

		public static bool QueueUserWorkItem(Action action)
		{
			return QueueUserWorkItem(delegate(object _) { action(); }, null);
		}

		public static bool IsShutdownPending()
		{
			return shutdownPending;
		}

		public static void WaitForWorkItemsToComplete()
		{
			WaitForWorkItemsToComplete(null);
		}

		/// <summary>
		/// Marks the shutdown as pending and waits until every queued item has finished, calling
		/// whileWaiting (e.g. to pump messages) between checks.
		/// </summary>
		public static void WaitForWorkItemsToComplete(Action whileWaiting)
		{
			shutdownPending = true;
			while (Volatile.Read(ref pendingItems) > 0)
			{
				if (whileWaiting != null)
					whileWaiting();
				Thread.Sleep(10);
			}
		}
	}
}
