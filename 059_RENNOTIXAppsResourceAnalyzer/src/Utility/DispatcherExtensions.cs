/*
 * Null-checked wrappers over Dispatcher: Dispatch blocks until the action has run on the
 * dispatcher's thread, and BeginDispatch queues it and returns at once.
 */
using System;
using System.Windows.Threading;

namespace RENNOTIX.Apps.ResourceAnalyzer.Utility
{
    /// <summary>
    /// Provides extensions for <see cref="Dispatcher"/>
    /// </summary>
    public static class DispatcherExtensions
    {
        public static void Dispatch(this Dispatcher dispatcher, Action a)
        {
            if (dispatcher == null || a == null)
            {
                // Thrown with no parameter name.
                throw new ArgumentNullException();
            }

            dispatcher.Invoke(a);
        }

        public static void BeginDispatch(this Dispatcher dispatcher, Action a)
        {
            if (dispatcher == null || a == null)
            {
                throw new ArgumentNullException();
            }

            dispatcher.BeginInvoke(a);
        }
    }
}
