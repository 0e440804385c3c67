using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// A fixed set of background threads that run queued work items in queue order. Work queued
	/// before Start waits until the threads are started.
	/// </summary>
	public class WorkerThreads
	{
		public enum Option
		{
			/// <summary>All threads take their work from one shared queue.</summary>
			SingleQueue
		}

		public enum JoinPolicy
		{
			/// <summary>The threads end once every item queued before the Join has run.</summary>
			WaitForAllCurrentlyOccupyingTasksToFinish
		}

		private readonly Thread[] threads;
		private readonly Queue<Action> queue = new Queue<Action>();

		public WorkerThreads(string name, int count, Option option)
		{
			threads = new Thread[count];
			for (int i = 0; i < count; i++)
			{
				threads[i] = new Thread(Run)
				{
					Name = string.Format("{0}_{1}", name, i),
					CurrentCulture = CultureInfo.InvariantCulture,
					CurrentUICulture = CultureInfo.InvariantCulture,
					IsBackground = true
				};
			}
		}

		/// <summary>
		/// Threads sharing one queue, started at once.
		/// </summary>
		public WorkerThreads(string name, int count)
			: this(name, count, Option.SingleQueue)
		{
			Start();
		}

		public void SetPriority(ThreadPriority priority)
		{
			foreach (Thread thread in threads)
			{
				thread.Priority = priority;
			}
		}

		/// <summary>
		/// Signalled once the items queued before it have been taken and it is reached (with one
		/// thread: once they have all run).
		/// </summary>
		public WaitHandle AddFence()
		{
			var fence = new ManualResetEvent(false);
			Queue(() => fence.Set());
			return fence;
		}

		public void Join(JoinPolicy policy)
		{
			lock (queue)
			{
				foreach (Thread thread in threads)
				{
					queue.Enqueue(null);
				}
				Monitor.PulseAll(queue);
			}
			foreach (Thread thread in threads)
			{
				thread.Join();
			}
		}

		public void Start()
		{
			foreach (Thread thread in threads)
			{
				thread.Start();
			}
		}

		public void Queue(Action work)
		{
			lock (queue)
			{
				queue.Enqueue(work);
				Monitor.Pulse(queue);
			}
		}

		private void Run()
		{
			while (true)
			{
				Action work;
				lock (queue)
				{
					while (queue.Count == 0)
					{
						Monitor.Wait(queue);
					}
					work = queue.Dequeue();
				}
				if (work == null)
				{
					return;
				}
				work();
			}
		}
	}
}
