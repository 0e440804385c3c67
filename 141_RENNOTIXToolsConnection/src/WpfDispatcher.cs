using System;
using System.Windows.Threading;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// Runs queued actions on the thread of a WPF dispatcher, such as a WPF application's UI thread.
    /// </summary>
    public class WpfDispatcher : IDispatcher
    {
        private readonly Dispatcher dispatcher;

        public WpfDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public void BeginInvoke(Action action)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public bool InvokeRequired
        {
            get { return !dispatcher.CheckAccess(); }
        }
    }
}
