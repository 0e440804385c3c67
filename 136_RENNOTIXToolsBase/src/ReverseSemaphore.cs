/*
 * Lets one thread wait until outstanding work, counted by Increment and Decrement, drops to zero;
 * the Decrement that reaches zero signals the event that Wait blocks on.
 */
using System.Threading;


namespace RENNOTIX.Tools.Base
{
    public class ReverseSemaphore
    {
        public ReverseSemaphore( int initialCount )
        {
            eventCountIsZero = new ManualResetEventSlim();
            // The extra unit is removed by Wait, so zero is reached only once Wait has run; e.g.
            // initialCount 2 gives 3, and Wait after two Decrements reaches 0 and returns without
            // blocking.
            count = initialCount + 1;
        }


        public ReverseSemaphore():this(0)
        {
        }


        public void Increment()
        {
            Interlocked.Increment( ref count );
        }


        public void Decrement()
        {
            var result = Interlocked.Decrement( ref count );
            if (result == 0)
            {
                eventCountIsZero.Set();
            }
        }


        public void Wait()
        {
            var result = Interlocked.Decrement( ref count );
            if (result > 0)
            {
                eventCountIsZero.Wait();
            }
            eventCountIsZero = null; // cleanup
        }


        private int count;
        private ManualResetEventSlim eventCountIsZero;
    }
}
