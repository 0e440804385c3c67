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
				work();
			}
		}
	}
}
