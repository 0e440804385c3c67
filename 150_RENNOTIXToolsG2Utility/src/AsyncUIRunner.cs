/*
 * Routes callbacks to a UI thread through a shared, settable Synchronizer. When it is null, Post
 * falls back to the current AsyncOperationManager synchronization context and the SafeInvoke
 * helpers run the delegate inline. SafeAsyncOperation holds no state and forwards each Post to the
 * static manager, so all operations share the same target.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public sealed class SafeAsyncOperation
    {
        internal SafeAsyncOperation()
        {
        }

        public void Post(SendOrPostCallback d, [AllowNull] object arg)
            => SafeAsyncOperationManager.Post(d, arg);
    }

    public static class SafeAsyncOperationManager
    {
        /// <summary>
        /// Shared by every operation. While it is null, the SafeInvoke helpers call the delegate
        /// directly on the calling thread.
        /// </summary>
        public static ISynchronizeInvoke Synchronizer { get; set; }

        /// <summary>
        /// The userSuppliedState argument is ignored, so every returned operation behaves the same.
        /// </summary>
        public static SafeAsyncOperation CreateOperation(object userSuppliedState)
           => new SafeAsyncOperation();

        internal static void Post(SendOrPostCallback d, [AllowNull] object arg)
        {
            if (Synchronizer == null)
            {
                G2Debug.Assert(AsyncOperationManager.SynchronizationContext.GetType().FullName == "System.Windows.Forms.WindowsFormsSynchronizationContext");
                AsyncOperationManager.SynchronizationContext.Post(d, arg);
                return;
            }

            // BeginInvoke queues the callback and returns without waiting, like the context Post
            // above.
            Synchronizer.BeginInvoke(d, new[] { arg });
        }

        public static T SafeInvoke<T>(this Func<T> f)
        {
            if (Synchronizer != null && Synchronizer.InvokeRequired)
                return (T)Synchronizer.Invoke(f, null);
            return f();
        }

        public static void SafeInvoke(this Action a)
        {
            if (Synchronizer != null && Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(a, null);
            }
            else
            {
                a();
            }
        }

        /// <summary>
        /// It does not wait when marshaling is needed, but runs synchronously on the caller when it
        /// is not.
        /// </summary>
        public static void SafeBeginInvoke(this Action a)
        {
            if (Synchronizer != null && Synchronizer.InvokeRequired)
            {
                Synchronizer.BeginInvoke(a, null);
            }
            else
            {
                a();
            }
        }
    }
}
