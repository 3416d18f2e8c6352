/*
 * Runs a background farm search that opens each found item's content stream, and hands the results
 * to one or more channels reading a shared bounded queue. The task's exception field is internal
 * so that channels can check it under a lock on the task, the same lock SaveException takes.
 */
using System;
using System.Collections.Generic;
using Zenbevel.Sharepoint;
using System.Threading;
using System.IO;
using Zenbevel.Sharepoint.Client;

namespace Zenbevel.Sharepoint.Client
{
    internal class LocalStreamSearchChannel : StreamSearchChannel, IDisposable
    {
        private StreamingQueue<StreamSearchResult> ResponseQueue;
        private LocalStreamSearchTask Search;

        public LocalStreamSearchChannel(StreamingQueue<StreamSearchResult> responseQueue, LocalStreamSearchTask search)
        {
            ResponseQueue = responseQueue;
            Search = search;
        }

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion

        /// <summary>
        /// An empty result signals that the queue is closed and drained; a failed search throws
        /// its error instead.
        /// </summary>
        public StreamSearchResult ReadNext()
        {
            StreamSearchResult item;
            // Dequeue blocks until an item arrives or the queue is closed and empty, so the else
            // branch runs only at the end of the search.
            if (ResponseQueue.Dequeue(out item))
                return item;
            else
            {
                // Locking the task matches SaveException, so the error written by the search
                // thread is read consistently.
                lock (Search)
                    if (Search.TheException != null)
                        throw Search.TheException;

                return new StreamSearchResult();
            }
        }
    }

    public class LocalStreamSearchTask : StreamSearchTask, IDisposable
    {
        internal Exception TheException;
        private StreamingQueue<StreamSearchResult> ResponseQueue = new StreamingQueue<StreamSearchResult>();

        public LocalStreamSearchTask(Zenbevel.Sharepoint.FarmBrowser browser, FarmItemUri root, List<string> substrings)
        {
            // At most 16 results, each holding an open stream, wait in the queue before the search
            // thread blocks.
            ResponseQueue.MaxSize = 16;

            ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    browser.Search(root, substrings, delegate(FarmItem item)
                    {
                        var result = new StreamSearchResult();
                        result.Item = FarmObjectConverter.GetFarmObject(item);
                        // The stream stays open inside the result and is handed to the reader that
                        // way.
                        result.Stream = item.OpenStream();

                        if (result.Stream != null)
                            result.Length = result.Stream.Length;
                        else
                        {
                            // An item without content still yields a result: an empty stream, with
                            // Length -1 to tell it apart from a real zero-length stream.
                            result.Stream = new MemoryStream();
                            result.Length = -1;
                        }

                        ResponseQueue.Enqueue(result);
                    }, true);
                }
                catch (Exception e)
                {
                    SaveException(e);
                }

                // The queue is closed in every case, so channels blocked in Dequeue return and
                // then see any saved error.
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

        /// <summary>
        /// A search error is reported when a channel is created, and by a channel that reaches the
        /// end of the results; all channels share one queue, so each result goes to only one of them.
        /// </summary>
        public StreamSearchChannel CreateChannel()
        {
            lock (this)
                if (TheException != null)
                    throw TheException;

            return new LocalStreamSearchChannel(ResponseQueue, this);
        }

        void SaveException(Exception e)
        {
            lock (this)
                TheException = e;
        }
    }
}
