/*
 * Thread-safe FIFO of packet queues with pending data, each held at most once. Every accepted
 * Enqueue releases DataArrived once, so consumers wait once per Dequeue. Dequeue on an empty queue
 * throws.
 */
using System.Collections.Generic;
using System.Threading;
namespace TraceSink
{
    public sealed class PacketQueueQueue<T>
    {
        private readonly Semaphore dataArrived = new Semaphore(0, int.MaxValue);
        private readonly Queue<IPacketQueue<T>> queues = new Queue<IPacketQueue<T>>();

        public WaitHandle DataArrived
        {
            get
            {
                return dataArrived;
            }
        }

        public void Enqueue(IPacketQueue<T> queue)
        {
            lock (queues)
            {
                // A queue that is already waiting is skipped, along with its semaphore release, so
                // counts stay matched.
                if (!queues.Contains(queue))
                {
                    queues.Enqueue(queue);
                    dataArrived.Release();
                }
            }
        }

        public IPacketQueue<T> Dequeue()
        {
            IPacketQueue<T> queue;
            lock (queues)
            {
                queue = queues.Dequeue();
            }
            return queue;
        }
    }
}
