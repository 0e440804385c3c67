using System.Threading;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// Dispatcher that always creates a new thread
    /// </summary>
    public class NewThreadDispatcher : IDispatcher
    {
        public NewThreadDispatcher()
        {

        }

        public void BeginInvoke(System.Action action)
        {
            ThreadStart newThreadAction = new ThreadStart(() =>
                {
                    action();
                });
            Thread newThread = new Thread(newThreadAction, 128 * 1024);  // Stack size reduced from the default of 1M to 128K
            newThread.Start();
        }

        public bool InvokeRequired
        {
            // Always go down async path
            get { return true; }
        }
    }
}
