using System;
using System.Globalization;
using System.Threading;

namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// Runs an action on its own thread after each delay until Join is called.
	/// </summary>
	public class PeriodicWorkerThread
	{
	    private readonly ManualResetEvent joinEvent = new ManualResetEvent(false);
        private readonly Action<WaitHandle> action;
	    private readonly TimeSpan delayBetweenExecutions;

	    private readonly Thread thread;

		/// <summary>
		/// The thread starts inside the constructor, so every field it reads must be assigned
		/// before Start.
		/// </summary>
		public PeriodicWorkerThread(string threadName, TimeSpan delayBetweenExecutions, bool isBackground, Action<WaitHandle> recurringAction)
		{
            this.delayBetweenExecutions = delayBetweenExecutions;
            action = recurringAction;

            thread = new Thread(Run)
                {
                        Name = threadName,
                        IsBackground = isBackground,
                        CurrentCulture = CultureInfo.InvariantCulture,
                        CurrentUICulture = CultureInfo.InvariantCulture
                };

            thread.Start();
        }

		public void Join()
		{
            // The action receives this event, so a long-running action can wait on it and stop
            // early.
            joinEvent.Set();

    	    // Blocks until any action that is running finishes.
    	    thread.Join();
		}

        private void Run()
        {
            while(true)
            {
                // Wait on the join event with the delay as the timeout. If we get the join event, we are done
                if(joinEvent.WaitOne(delayBetweenExecutions))
                    return;

                // The delay elapsed without the join event, so run the action
                action(joinEvent);
            }
        }
	}
}
