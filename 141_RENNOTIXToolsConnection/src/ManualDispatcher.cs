using System.Collections.Generic;
using System.Threading;

namespace RENNOTIX.Tools.Connection
{
    /// <summary>
    /// A class that allows us to push stuff that needs to run on the main thread into a queue
    /// and then process the queue on the main thread with Update()
    /// </summary>
    public class ManualDispatcher : IDispatcher
    {
        public ManualDispatcher(Thread mainThread)
        {
            this.mainThread = mainThread;
        }

        public void Update()
        {
            List<System.Action> a = null;
            
            lock(lockObj)
            {
                a = queue;
                queue = new List<System.Action>();
            }

            foreach (var item in a)
            {
                item();
            }
        }

        public void BeginInvoke(System.Action action)
        {
            lock (lockObj)
            {
                queue.Add(action);
            }
        }

        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != mainThread; }
        }

        #region Private Data - Members

        private Thread mainThread;
        private List<System.Action> queue = new List<System.Action>();
        private object lockObj = new object();

        #endregion
    }
}
