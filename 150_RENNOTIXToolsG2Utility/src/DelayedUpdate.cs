using System;
using System.Collections.Generic;

using System.Windows.Threading;

namespace RENNOTIX.Tools.G2Utility {
	/// <summary>
	/// A DelayedUpdate stores an action (e.g. a UI update) and a delay.
	/// Call QueueUpdate to queue another execution of the action after the delay.
	/// Consecutive calls to QueueUpdate will stop any current timer and start it again after the delay.
	/// This is used to limit expensive UI updates.
	/// </summary>
	public class DelayedUpdate : IDisposable {

		bool updateQueued = false;
		readonly Action updateAction;
		DispatcherTimer timer;

		/// <summary>
		/// The timer ticks on the dispatcher of the thread that calls this constructor.
		/// </summary>
		public DelayedUpdate(Action updateAction, TimeSpan delay)
			: this(new System.Windows.Threading.DispatcherTimer() { Interval = delay }, updateAction) {
		}

		public DelayedUpdate(Action updateAction, TimeSpan delay, Dispatcher dispatcher)
			: this(new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = delay }, updateAction) {
		}

		/// <summary>
		/// Common implementation of public constructors.
		/// This is done to allow the DispatcherTimer to be initialized as part of the constructor.
		/// </summary>
		private DelayedUpdate(DispatcherTimer dispatcherTimer, Action updateAction) {
			this.timer = dispatcherTimer;
			this.timer.Tick += this.Tick;
			this.updateAction = updateAction;
		}

		/// <summary>
		/// Truncates to whole milliseconds, so 1.9 ms reads as 1.
		/// </summary>
		public int DelayMilliseconds {
			get { return (int)timer.Interval.TotalMilliseconds; }
			set { timer.Interval = TimeSpan.FromMilliseconds((double)value); }
		}

		/// <summary>
		/// Removes the tick event handler and stops the dispatcher timer.
		/// </summary>
		public void Dispose() {
			// Other members must not be called after this, since they use timer without a null
			// check.
			if(this.timer != null) {
				this.timer.Tick -= this.Tick;
				this.timer.Stop();
				this.timer = null;
			}
		}

		/// <summary>
		/// Queues an update unless one is already queued.
		/// </summary>
		/// <seealso cref="Tick"/>
		public void Update() {
			// Unlike QueueUpdate, this does not restart a running delay. Repeated calls run the
			// action one delay after the first call, while QueueUpdate runs it one delay after the
			// last.
			if(!this.updateQueued) {
				this.QueueUpdate();
			}
		}

		/// <summary>
		/// Stops the DelayedUpdate and clears any queued updates.
		/// </summary>
		public void Stop() {
			this.timer.Stop();
			this.updateQueued = false;
		}

		/// <summary>
		/// Queue an update. Overrides existing updates if there are any.
		/// </summary>
		/// <seealso cref="Tick"/>
		public void QueueUpdate() {
			this.updateQueued = true;
			this.timer.Stop();
			this.timer.Start();
		}

		/// <summary>
		/// Called when the delay has passed. Performs the actual update.
		/// </summary>
		/// <seealso cref="Update"/>
		private void Tick(object sender, EventArgs eventArgs) {
			// Stopped first so that each queued update runs the action only once.
			this.timer.Stop();
			this.updateAction();
			// Cleared only after the action returns, so Update calls made from inside the action
			// queue nothing.
			this.updateQueued = false;
		}
	}
}
