using System;
using System.Collections.Generic;
using System.Threading;

namespace Branelor.DataStream
{
    /// <summary>
    /// A worker thread that hands each added item to EvtData, one at a time and in the order
    /// they were added.
    /// </summary>
    public class DataQueue<T>
    {
        public event EventHandler<T> EvtData;

        private readonly Queue<T> queue = new Queue<T>();
        private readonly object queueLock = new object();
        private Thread worker;
        private bool running;

        /// <summary>
        /// Starts the worker; items added before Start wait for it.
        /// </summary>
        public void Start()
        {
            lock (queueLock)
            {
                if (running)
                    return;
                running = true;
                worker = new Thread(Run) { IsBackground = true, Name = "DataQueue" };
                worker.Start();
            }
        }

        public void Add(T item)
        {
            lock (queueLock)
            {
                queue.Enqueue(item);
                Monitor.Pulse(queueLock);
            }
        }

        /// <summary>
        /// Stops the worker and waits until it has ended; items it has not taken stay queued.
        /// </summary>
        public void Finish()
        {
            Thread thread = Stop();
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        /// <summary>
        /// Stops the worker without waiting for it; callable from the worker itself.
        /// </summary>
        public void Break()
        {
            Stop();
        }

        /// <summary>
        /// Drops the items that wait.
        /// </summary>
        public void Clear()
        {
            lock (queueLock)
            {
                queue.Clear();
            }
        }

        private Thread Stop()
        {
            lock (queueLock)
            {
                running = false;
                Monitor.PulseAll(queueLock);
                Thread thread = worker;
                worker = null;
                return thread;
            }
        }

        private void Run()
        {
            Thread self = Thread.CurrentThread;
            while (true)
            {
                T item;
                lock (queueLock)
                {
                    while (worker == self && queue.Count == 0)
                        Monitor.Wait(queueLock);
                    if (worker != self)
                        return;
                    item = queue.Dequeue();
                }
                EvtData?.Invoke(this, item);
            }
        }
    }
}
