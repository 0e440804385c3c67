using System;
using System.Threading;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// Limits how often an update runs: Invoke asks for the Invoked event, which then runs once
	/// when the interval has passed, however many times Invoke was called meanwhile. The event
	/// runs on the synchronization context (e.g. the UI thread) the object was made on.
	/// </summary>
	public sealed class FloodProtectedDelegate : IDisposable
	{
		private const int DEFAULT_INTERVAL_MS = 100;

		private readonly int intervalMs;
		private readonly SynchronizationContext context;
		private readonly object lockObject = new object();
		private Timer timer;
		private bool pending;
		private bool disposed;

		public FloodProtectedDelegate() : this(DEFAULT_INTERVAL_MS)
		{
		}

		public FloodProtectedDelegate(int intervalMs)
		{
			this.intervalMs = intervalMs;
			context = SynchronizationContext.Current;
		}

		public event GenericDelegates.VoidFunc Invoked;

		public void Invoke()
		{
			lock (lockObject)
			{
				if (disposed || pending)
					return;
				pending = true;
				if (timer == null)
					timer = new Timer(OnTimer, null, intervalMs, Timeout.Infinite);
				else
					timer.Change(intervalMs, Timeout.Infinite);
			}
		}

		private void OnTimer(object state)
		{
			if (context != null)
				context.Post(_ => Raise(), null);
			else
				Raise();
		}

		private void Raise()
		{
			lock (lockObject)
			{
				if (disposed)
					return;
				pending = false;
			}
			GenericDelegates.VoidFunc handler = Invoked;
			if (handler != null)
				handler();
		}

		public void Dispose()
		{
			lock (lockObject)
			{
				disposed = true;
				if (timer != null)
					timer.Dispose();
				timer = null;
			}
		}
	}
}
