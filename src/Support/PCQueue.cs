using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Bounded producer/consumer queue: one named thread hands each item, in order, to onDequeued.
    /// </summary>
    public class PCQueue<T> : IDisposable
    {
        public Action<T> onDequeued;
        public Action<string, Exception> onException;

        private readonly string name;
        private readonly BlockingCollection<T> queue;
        private readonly Thread consumer;

        public PCQueue(string name, ThreadPriority priority, int capacity)
        {
            this.name = name;
            queue = new BlockingCollection<T>(capacity);

            consumer = new Thread(consume)
            {
                IsBackground = true,
                Name = name,
                Priority = priority
            };

            consumer.Start();
        }

        /// <summary>
        /// False when the queue is full or disposed.
        /// </summary>
        public bool TryEnqueue(T item)
        {
            try
            {
                return queue.TryAdd(item);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes no more items and waits until the thread has handed on those already queued, so
        /// once Dispose returns no item reaches onDequeued. From onDequeued itself it cannot wait.
        /// </summary>
        public void Dispose()
        {
            queue.CompleteAdding();

            if (consumer != Thread.CurrentThread)
                consumer.Join();
        }

        private void consume()
        {
            foreach (T item in queue.GetConsumingEnumerable())
            {
                try
                {
                    onDequeued?.Invoke(item);
                }
                catch (Exception e)
                {
                    onException?.Invoke(name, e);
                }
            }
        }
    }
}
