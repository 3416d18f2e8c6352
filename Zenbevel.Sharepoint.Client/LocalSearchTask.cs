/*
 * Runs a farm search on a thread-pool thread and streams its results to readers through a bounded,
 * closable queue. StreamingQueue links the producer and readers with three events: InputChanged
 * wakes a reader when an item arrives, OutputProcessed wakes a producer blocked on a full queue,
 * and Closed ends both waits. LocalSearchTask caps the queue at 16 items, so the search pauses
 * until readers catch up. It closes the queue when the search ends and saves any exception for
 * ReadResults to rethrow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenbevel.Sharepoint;
using System.Threading;
using Zenbevel.Sharepoint.Client;

namespace Zenbevel.Sharepoint.Client
{
    internal class StreamingQueue<T> : IDisposable
    {
        /// <summary>
        /// Minus one millisecond is the value WaitHandle.WaitAny accepts as an infinite timeout.
        /// </summary>
        private static TimeSpan Infinite = TimeSpan.FromMilliseconds(-1);
        public volatile Int32 MaxSize = Int32.MaxValue;
        private EventWaitHandle InputChanged = new AutoResetEvent(false);
        private EventWaitHandle OutputProcessed = new AutoResetEvent(false);
        private EventWaitHandle Closed = new ManualResetEvent(false);
        private Queue<T> Items = new Queue<T>();

        public StreamingQueue()
        {
        }

        public void Enqueue(T item)
        {
            // Retries after each read pass signals OutputProcessed; the auto-reset event wakes one
            // waiting producer at a time. Once Closed is set, a producer facing a full queue
            // throws ApplicationException instead of waiting.
            for (; ; )
            {
                lock (Items)
                    if (Items.Count < MaxSize)
                    {
                        Items.Enqueue(item);
                        InputChanged.Set();
                        return;
                    }

                if (WaitHandle.WaitAny(new WaitHandle[] { OutputProcessed, Closed }) != 0)
                    throw new ApplicationException();
            }
        }

        public bool Dequeue(out T item)
        {
            // Waits without a time limit, so false comes back only once the queue is closed and
            // nothing is left to read.
            var list = Read(1, Infinite);
            item = default(T);
            if (list.Count > 0)
            {
                item = list[0];

                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects up to count items, waiting at most quantum for more. Trace with count 10 and
        /// quantum 100 ms: three items arriving by 40 ms each wake the wait and cut the remaining
        /// time to 60 ms, and the timeout at 100 ms returns those three. If nothing has arrived
        /// when the quantum runs out, the read switches to waiting without limit for a single item.
        /// A closed queue ends the read with whatever has been drained.
        /// </summary>
        public List<T> Read(Int32 count, TimeSpan quantum)
        {
            List<T> list = new List<T>();

            Stopwatch stopwatch = Stopwatch.StartNew();
            TimeSpan quantumLeft = quantum;

            bool completed = false;

            while (true)
            {
                lock (Items)
                    while (Items.Count > 0 && list.Count != count)
                        list.Add(Items.Dequeue());

                OutputProcessed.Set();

                // A zero quantum makes the read a single non-blocking drain.
                if (list.Count == count || completed || quantumLeft == TimeSpan.Zero)
                    break;

                switch (WaitHandle.WaitAny(new WaitHandle[] { InputChanged, Closed }, quantumLeft))
                {
                    case 0:
                        if (quantum != Infinite)
                        {
                            var elapsed = stopwatch.Elapsed;
                            if (quantum > elapsed)
                                quantumLeft = quantum - elapsed;
                            else
                                quantumLeft = TimeSpan.Zero;
                        }
                        break;
                    // Closed stays set, so the loop drains once more and then stops.
                    case 1:
                        completed = true;
                        break;
                    case WaitHandle.WaitTimeout:
                        if (list.Count == 0)
                        {
                            count = 1;
                            quantumLeft = Infinite;
                        }
                        else
                        {
                            // The quantum is over: the items read so far are returned.
                            quantumLeft = TimeSpan.Zero;
                        }
                        break;
                }
            }

            return list;
        }

        public void Close()
        {
            Closed.Set();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Close();
            InputChanged.Dispose();
            OutputProcessed.Dispose();
        }

        #endregion
    }

    public class LocalSearchTask : SearchTask, IDisposable
    {
        private Exception TheException;

        private StreamingQueue<SearchResult> ResponseQueue = new StreamingQueue<SearchResult>();

        public LocalSearchTask(Zenbevel.Sharepoint.FarmBrowser browser, FarmItemUri root, List<string> substrings)
        {
            // Once sixteen results are queued, the search thread blocks in Enqueue until a reader
            // drains some.
            ResponseQueue.MaxSize = 16;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    browser.Search(root, substrings, delegate(FarmItem item)
                    {
                        SearchResult result = new SearchResult();
                        result.Item = FarmObjectConverter.GetFarmObject(item);
                        result.Length = item.Size;

                        ResponseQueue.Enqueue(result);
                    }, false);
                }
                catch (Exception e)
                {
                    // The error is rethrown to the next reader, and to a reader waiting when the
                    // queue closes; results still queued at the next read are not returned.
                    SaveException(e);
                }
                // Closing the queue after the catch wakes every waiting reader, whether the search
                // finished or failed.
                ResponseQueue.Close();
            });
        }

        #region IDisposable Members

        public void Dispose()
        {
            ResponseQueue.Close();
            ResponseQueue.Dispose();
        }

        #endregion

        public List<SearchResult> ReadResults(Int32 count, TimeSpan quantum)
        {
            lock (this)
                if (TheException != null)
                    throw TheException;

            List<SearchResult> results = ResponseQueue.Read(count, quantum);

            // An empty list may mean that the search failed while this reader waited.
            lock (this)
                if (results.Count == 0 && TheException != null)
                    throw TheException;

            return results;
        }

        void SaveException(Exception e)
        {
            lock (this)
                TheException = e;
        }
    }
}
