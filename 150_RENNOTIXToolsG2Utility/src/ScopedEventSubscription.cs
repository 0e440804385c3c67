/*
 * Holds handlers on a process runner's OutputLineEmitted event for an object's lifetime:
 * construction subscribes each non-null handler, and disposal unsubscribes them.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
	public class ScopedEventSubscription : DisposableUtil.ManagedStrictDisposable
	{
		private readonly ConsoleProcessRunner process;
		private readonly IEnumerable<OutputLineEmittedHandler> handlers;

		public ScopedEventSubscription(ConsoleProcessRunner process, IEnumerable<OutputLineEmittedHandler> handlers)
		{
			this.process = process;
			this.handlers = handlers;
			// A null process or handler sequence makes both subscription and disposal do nothing.
			if (process != null && handlers != null)
				foreach (var handler in handlers.Where(LinqUtil.IsNotNull))
					process.OutputLineEmitted += handler;
		}
		
		protected override void DisposeManagedResources()
		{
			if (process != null && handlers != null)
				foreach (var handler in handlers.Where(LinqUtil.IsNotNull))
					process.OutputLineEmitted -= handler;
		}
	}
}
