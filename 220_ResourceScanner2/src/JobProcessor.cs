using System;
using System.Collections.Generic;

using System.Threading;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace ResourceScanner2
{
	/// <summary>
	/// A JobProcessor creates processes an incoming stream of jobs. Contains
	/// its own thread for processing the jobs, and any commands which add jobs
	/// are thread safe.
	/// </summary>
	/// <typeparam name="T">The type of the jobs.</typeparam>
	internal class JobProcessor<T> where T : class
	{
		/// <summary>
		/// A handler which processes a job.
		/// </summary>
		/// <param name="job">The job to be processed.</param>
		/// <param name="jobsLeft">The number of jobs left in the queue.</param>
		public delegate void ExecuteJobHandler( T job, int jobsLeft );

		/// <summary>
		/// The name given to the thread that will process the requests.
		/// </summary>
		private string name;

		/// <summary>
		/// Whether the job processing thread is running.
		/// </summary>
		private bool threadRunning = false;
		
		/// <summary>
		/// The lock for the jobQueue.
		/// </summary>
		private object lockObj = new object();

		/// <summary>
		/// The thread which processes the incoming requests.
		/// </summary>
		private Thread thread = null;

		/// <summary>
		/// The queue of incoming jobs.
		/// </summary>
		private Queue<T> jobQueue = null;
		
		/// <summary>
		/// Event which is triggered when the jobProcessor needs to exit.
		/// </summary>
		private ManualResetEvent exitEvent = null;

		/// <summary>
		/// When a new job is availbe the following event is triggered.
		/// </summary>
		private Semaphore newJobEvent = null;

		/// <summary>
		/// The function that is called for each job that needs to be processed.
		/// </summary>
		private ExecuteJobHandler executeJobHandler;

		public JobProcessor( ExecuteJobHandler executeJobHandler, string name )
		{
			this.name = name;
			this.executeJobHandler = executeJobHandler;
			this.jobQueue = new Queue<T>();
			// Each queued job adds one semaphore count, so the worker wakes exactly once per job,
			// even when several arrive before it runs.
			this.newJobEvent = new Semaphore( 0, int.MaxValue );
			this.exitEvent = new ManualResetEvent( false );
		}

		/// <summary>
		/// Starts job processing.
		/// </summary>
		public void Start()
		{
			this.threadRunning = true;
			this.thread = new Thread( ThreadWorker );
			this.thread.Name = name;
			this.thread.Start();
		}

		/// <summary>
		/// Stops the job processing thread, and cleans up the state.
		/// </summary>
		public void Stop()
		{
			// Signal the thread to exit, then wait for it to exit.

			exitEvent.Set();

			if( this.thread != null )
			{
				this.thread.Join();
				this.thread = null;
			}

			// Destroy state since it might not be garbage collected if this
			// instance is used again.

			this.jobQueue = null;
			// Stop closes the handles, so AddNewJob or Start after Stop fails; the instance cannot
			// be restarted.
			this.newJobEvent.Close();
			this.newJobEvent = null;
			this.exitEvent.Close();
			this.exitEvent = null;
			this.threadRunning = false;
		}

		/// <returns> True if the job processing is running, false otherwise</returns>
		public bool IsRunning()
		{
			return this.threadRunning;
		}

		/// <summary>
		/// Schedules the specified job.
		/// </summary>
		/// <param name="job">The job to schedule</param>
		public void AddNewJob( T job )
		{
			lock( lockObj )
			{
				this.jobQueue.Enqueue( job );

				// Release happens inside the lock after Enqueue, so the worker never wakes to an
				// empty queue.
				this.newJobEvent.Release();
			}
		}

		/// <summary>
		/// Schedules the specified jobs for execution.
		/// </summary>
		/// <param name="jobs">The jobs to schedule.</param>
		public void AddNewJobs(ICollection<T> jobs)
		{
			lock( lockObj )
			{
				foreach( T job in jobs )
				{
					this.jobQueue.Enqueue( job );
				}

				// Semaphore.Release throws for a count of zero, so an empty collection must skip
				// it.
				if( jobs.Count > 0 )
				{
					this.newJobEvent.Release( jobs.Count );
				}
			}
		}

		/// <summary>
		/// The number of jobs waiting in the queue.
		/// </summary>
		public int Count
		{
			get
			{
				int size;

				lock( lockObj )
				{
					// To be thread safe read the count under the lock.

					size = this.jobQueue.Count;
				}

				return size;
			}
		}

		/// <summary>
		/// The thread over which the scan requests are processed.
		/// </summary>
		private void ThreadWorker()
		{
			// Wait of for either the exit event or the newJobEvent. The loop makes
			// sure that its waits for both.

			WaitHandle[] handles = { exitEvent, newJobEvent };

			// WaitAny returns the lowest signalled index, so once exit is set it wins over pending
			// jobs and any still-queued jobs are left unprocessed.
			while( WaitHandle.WaitAny( handles ) != 0 )
			{
				T job;
				int jobsLeft;

				// Pop the top element from the queue into job.
				
				lock( lockObj )
				{
					job = this.jobQueue.Dequeue();
					// jobsLeft is read in the same lock as Dequeue; with the example of three
					// queued jobs, the handler receives 2.
					jobsLeft = this.jobQueue.Count;
				}

				// Execute the job with the passed in handler.
				
				executeJobHandler( job, jobsLeft );
			}

			// If the job processor has been signaled to exit, the upstream consumer
			// (in our case the site monitor) needs to be notified. This is done by 
			// executing the request with a null value.
			
			executeJobHandler( null, 0 );

			// Set on the worker thread after the final handler call, so IsRunning stays true until
			// shutdown handling has finished.
			this.threadRunning = false;
		}
	}
}
