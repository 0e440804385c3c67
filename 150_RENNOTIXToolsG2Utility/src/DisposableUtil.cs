/*
 * Dispose helpers and base classes. Disposable follows the standard pattern: Dispose calls
 * Dispose(true), suppresses finalization and then sets IsDisposed, while the finalizer calls
 * Dispose(false). StrictDisposable adds a finalizer that asserts outside design mode, flagging
 * instances that were never disposed. ManagedStrictDisposable does the same with a single managed
 * cleanup hook and no finalizer cleanup. CreateDisposable turns an action pair into a scope: the
 * first action runs at once, the second on Dispose.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public static class DisposableUtil
    {
        /// <summary>
        /// Example: using (CreateDisposable(() =&gt; list.BeginUpdate(), () =&gt;
        /// list.EndUpdate())) brackets a block with both calls.
        /// </summary>
        public static IDisposable CreateDisposable(Action ctorAction, Action disposeAction)
        {
            return new DelegateDisposable(ctorAction, disposeAction);
        }


        public static void DisposeAndNull<T>(ref T d)
            where T : class, IDisposable
        {
            if (d != null)
            {
                d.Dispose();
                // Setting the caller's variable to null makes repeated calls no-ops.
                d = null;
            }
        }


        public static void DisposeAndNull<T>(ref Lazy<T> d)
            where T : class, IDisposable
        {
            // An uncreated Lazy is left untouched and non-null; its factory never runs here.
            if (d != null && d.IsValueCreated)
            {
                d.Value.Dispose();
                d = null;
            }
        }

        #region Nested Types

        public abstract class Disposable : IDisposable
        {
            /// <summary>
            /// Set only after Dispose(true) returns, so it still reads false inside Dispose(bool)
            /// and stays false if that call throws.
            /// </summary>
            public bool IsDisposed { get; private set; }

            #region Methods

            public void AssertIfDisposed()
            {
                G2Debug.Assert(!IsDisposed || G2Application.IsDesignMode, "G2Debug.Assert(!disposed || G2Application.IsDesignMode);");
            }


            ~Disposable()
            {
                Dispose(false);
            }


            /// <summary>
            /// Each call runs Dispose(true) again, so derived classes must tolerate being disposed
            /// twice.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                this.IsDisposed = true;
            }


            protected abstract void Dispose(bool disposing);

            protected void ThrowIfDisposed()
            {
                // Meant for the start of members that need a live object.
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().FullName);
            }

            #endregion
        }


        public abstract class StrictDisposable : Disposable
        {
            #region Methods

            /// <summary>
            /// Finalizers chain, so after this assert the base finalizer still runs Dispose(false).
            /// </summary>
            ~StrictDisposable()
            {
                G2Debug.Assert(G2Application.IsDesignMode, "Dispose was not called on instance of {0}: {1}.", GetType(), ToString());
            }

            #endregion
        }


        public abstract class ManagedStrictDisposable : IDisposable
        {
            private bool disposed;

            protected bool IsDisposed
            {
                get { return disposed; }
            }

            #region Methods

            public void AssertIfDisposed()
            {
                G2Debug.Assert(G2Application.IsDesignMode || !disposed, "G2Debug.Assert(G2Application.IsDesignMode||!disposed);");
            }


            protected abstract void DisposeManagedResources();


            ~ManagedStrictDisposable()
            {
                G2Debug.Assert(G2Application.IsDesignMode, "Dispose was not called on instance of {0}: {1}.", GetType(), ToString());
            }


            public void Dispose()
            {
                // Runs on every call; disposed is set only after it returns.
                DisposeManagedResources();
                GC.SuppressFinalize(this);
                disposed = true;
            }


            protected void ThrowIfDisposed()
            {
                if (disposed)
                    throw new ObjectDisposedException(GetType().FullName);
            }

            #endregion
        }


        private class DelegateDisposable : ManagedStrictDisposable
        {
            private Action disposeAction;

            #region Constructors

            public DelegateDisposable(Action ctorAction, Action disposeAction)
            {
                // A null dispose action is rejected, while ctorAction is optional.
                ExceptionHelper.ArgumentNull(disposeAction, "disposeAction");

                this.disposeAction = disposeAction;
                // If ctorAction throws, no object reaches the caller, so the dispose action never
                // runs.
                if (ctorAction != null)
                    ctorAction();
            }

            #endregion

            #region Methods

            protected override void DisposeManagedResources()
            {
                // IsDisposed turns true after the first Dispose returns, so later calls skip the
                // action.
                if (!IsDisposed)
                    disposeAction();
            }

            #endregion
        }

        #endregion
    }
}
