/*
 * Opens a new window of type T on its own STA thread with its own dispatcher loop.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

namespace RENNOTIX.Apps.ResourceAnalyzer
{
    public class WPFWindowOpener
    {
        public static void OpenWindow<T>(Action<T> onOpened = null) where T : Window, new()
        {
            T newWindow;
            Thread thread = new Thread(() =>
            {
                // Lets awaits inside the window resume on this thread.
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));

                newWindow = new T();
                // Closing the window shuts down this thread's dispatcher, which ends
                // Dispatcher.Run and the thread.
                newWindow.Closed += (s, e) =>
                    Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);

                newWindow.Show();

                if (onOpened != null)
                {
                    // Runs on the window's thread, after Show.
                    onOpened(newWindow);
                }

                Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
