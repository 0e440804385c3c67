/*
 * Hands each action to the thread pool, so actions may run concurrently and in any order.
 * InvokeRequired is always true.
 */
using System;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.Connection
{
    public class ThreadPoolDispatcher : IDispatcher
    {
        public ThreadPoolDispatcher() 
        { }

        public void BeginInvoke(Action action)
        {
            ThreadPoolHelper.QueueUserWorkItem(action);
        }

        public bool InvokeRequired
        {
            get { return true; }
        }
    }
}
