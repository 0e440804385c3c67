using RENNOTIX.Tools.Trace;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility.DebugProfile {
    /// <summary>
    /// Provides a timer counting the performance of the current scope it tracks. By
    /// instantiating a new DebugTimerScope, you acquire the lock for tracking speed.
    /// Disposing it gives up the lock and allows another DebugTimerScope to acquire it.
    /// </summary>
    /// <example>
    ///    using (var timer = new DebugTimerScope("HOLLY.SOMETASK")) {
    ///       SomeExpensiveCall();
    ///    }
    /// </example>
	public sealed class DebugTimerScope : DisposableUtil.ManagedStrictDisposable {
		/// <summary>
		/// Shared by all instances. Scopes must be disposed in reverse order of creation.
		/// </summary>
		private static int depth = 0;
		private static List<string> pendingMessages = new List<string>();

		private readonly string name;
		private Stopwatch stopWatch;
		private Int32 messageIndex;

		public DebugTimerScope(string name) {
			// A nested scope reserves its slot when created, so lines come out in start order even
			// though inner scopes finish first.
			if(depth > 0) {
				// Create a new pending message, so we can post messages in-order
				this.messageIndex = DebugTimerScope.pendingMessages.Count;
				DebugTimerScope.pendingMessages.Add("");
			}
			else {
				// We are not nested, so everything is straight-forward
				this.messageIndex = -1;
			}
			DebugTimerScope.depth++;
			this.name = name;
			this.stopWatch = new Stopwatch();
			this.stopWatch.Start();
		}

		protected override void DisposeManagedResources() {
			this.stopWatch.Stop();

			G2Debug.Assert(DebugTimerScope.depth > 0);
			DebugTimerScope.depth--;
			TimeSpan elapsedSpan = this.stopWatch.Elapsed;

			string message = String.Format("{0}: {1}ms", this.name, elapsedSpan.TotalMilliseconds);
			// One dash per enclosing scope, so a scope two levels deep prints "--Name: 3ms".
			for(int i = 0; i < DebugTimerScope.depth; i++) {
				message = "-" + message;
			}
			this.PostMessage(message);
		}

		private void PostMessage(String msg) {
			if(this.messageIndex == -1) {
				// If this is the root, emit message directly and post any accumulated messages in-order
				G2Debug.Assert(DebugTimerScope.depth == 0);
				TraceSink.TraceInfo("PROFILE", msg);
                // The root prints its own line before its children. A containing B containing C
                // gives "A: 12ms", "-B: 5ms", "--C: 1ms".
                foreach (var message in DebugTimerScope.pendingMessages) {
					TraceSink.TraceInfo("PROFILE", message);
				}
				DebugTimerScope.pendingMessages.Clear();
			}
			else {
				// If this is a child, find the pending message for this child and fill it out
                G2Debug.Assert(this.messageIndex < DebugTimerScope.pendingMessages.Count);
				DebugTimerScope.pendingMessages[this.messageIndex] = msg;
			}
		}
	}
}
