using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// Runs its tasks one after another, in the order queued, on the one thread it owns; the
	/// meta-database keeps its connection on that thread. Tasks never run inline on another thread.
	/// </summary>
	public sealed class WorkStealingTaskScheduler : TaskScheduler, IDisposable
	{
		readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
		readonly Thread thread;

		public WorkStealingTaskScheduler()
		{
			this.thread = new Thread(Run) { IsBackground = true, Name = "WorkStealingTaskScheduler" };
			this.thread.Start();
		}

		public bool IsCurrentThread
		{
			get { return Thread.CurrentThread == this.thread; }
		}

		public override int MaximumConcurrencyLevel
		{
			get { return 1; }
		}

		protected override void QueueTask(Task task)
		{
			this.tasks.Add(task);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
		{
			return IsCurrentThread && TryExecuteTask(task);
		}

		protected override IEnumerable<Task> GetScheduledTasks()
		{
			return this.tasks.ToArray();
		}

		void Run()
		{
			foreach(var task in this.tasks.GetConsumingEnumerable())
				TryExecuteTask(task);
		}

		/// <summary>Lets the queued tasks finish, then ends the thread.</summary>
		public void Dispose()
		{
			this.tasks.CompleteAdding();
			if(!IsCurrentThread)
				this.thread.Join();
		}
	}
}
