using System;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// Dispatcher that runs the action at once on the calling thread
    /// </summary>
    public class InlineDispatcher : IDispatcher
    {
        public void BeginInvoke(Action action)
        {
            action();
        }

        public bool InvokeRequired
        {
            get { return false; }
        }
    }
}
