using System;
using System.Threading;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Provides a current error message context for all threads.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The implementation uses a thread static field to store the thread-specific context,
	/// therefore no locking is required.
	/// </para>
	/// </remarks>
	public sealed class CurrentErrorMessageContext
		: Singleton<CurrentErrorMessageContext>, IErrorMessageContext
	{
		#region -- implementation fields --

		/// <summary>
		/// Each thread sees its own value, starting as null, so a scope opened on one thread never
		/// affects reports made on another.
		/// </summary>
		[ThreadStatic]
		private static IErrorMessageContext currentContext;		// current context for this thread

		#endregion
		#region -- implementation methods --

		private CurrentErrorMessageContext()
		{
		}

		/// <summary>
		/// Forwards to whichever context the calling thread has active; with none active, the
		/// assert fires and the call then fails on null.
		/// </summary>
		public void ReportError(ErrorMessage error)
		{
			G2Debug.Assert(currentContext != null, "No error message context active.");
			currentContext.ReportError(error);
		}

		public IErrorMessageOrigin DefaultOrigin
		{
			get
			{
				G2Debug.Assert(currentContext != null, "No error message context active.");
				return currentContext.DefaultOrigin;
			}
		}

		/// <summary>
		/// Changes the current context for the current thread.
		/// </summary>
		/// <param name="newContext">The new error message context.</param>
		/// <returns>A disposable scope.</returns>
		/// <remarks>
		/// <para>
		/// Returns an <see cref="IDisposable"/> token that restores the context to its original
		/// value when disposed.  This must only be called on the thread on which
		/// the context was created.
		/// </para>
		/// </remarks>
		public static IDisposable BeginContext(IErrorMessageContext newContext)
		{
			return new ErrorMessageContextScope(newContext);
		}

		/// <summary>
		/// Keeps reporting to the thread's current context and only swaps the default origin. The
		/// current context is captured now, so with none active, later reports fail on null.
		/// </summary>
		public static IDisposable BeginContext(IErrorMessageOrigin newOrigin)
		{
			return BeginContext(new OriginChangeErrorMessageContext(currentContext, newOrigin));
		}

		/// <summary>
		/// Wrapper that passes reports through unchanged while presenting a different default
		/// origin.
		/// </summary>
		private sealed class OriginChangeErrorMessageContext : IErrorMessageContext
		{
			private readonly IErrorMessageOrigin newOrigin;
			private readonly IErrorMessageContext innerContext;
			
			public OriginChangeErrorMessageContext(IErrorMessageContext innerContext, IErrorMessageOrigin newOrigin)
			{
				this.innerContext = innerContext;
				this.newOrigin = newOrigin;
			}
			
			public void ReportError(ErrorMessage error)
			{
				innerContext.ReportError(error);
			}
			
			public IErrorMessageOrigin DefaultOrigin
			{
				get { return newOrigin; }
			}
		}

		/// <summary>
		/// Scope token that installs a context on construction and restores the previous one on
		/// disposal. Nested scopes must be disposed in reverse order, or an outer context is
		/// restored too early.
		/// </summary>
		private sealed class ErrorMessageContextScope : DisposableUtil.ManagedStrictDisposable
		{
			private readonly int threadID;

			private IErrorMessageContext prevContext;

			public ErrorMessageContextScope(IErrorMessageContext newContext)
			{
				// The creating thread is recorded, because the field being restored is thread
				// static and disposing on another thread would change that thread's context
				// instead.
				this.threadID = Thread.CurrentThread.ManagedThreadId;
				this.prevContext = currentContext;

				currentContext = newContext;
			}

			protected override void DisposeManagedResources()
			{
				// Restores only once, even if disposal runs again.
				if (!IsDisposed)
				{
					G2Debug.Assert(threadID == Thread.CurrentThread.ManagedThreadId,
					               "Scope ended on different thread.");

					currentContext = prevContext;
					// Dropped so the token does not keep the outer context alive.
					prevContext = null;
				}
			}
		}

		#endregion
	}
}
