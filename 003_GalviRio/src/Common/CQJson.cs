using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ObriTo.Common
{
    /// <summary>
    /// Process-wide text queue; each enqueue releases App.semaphore once, so a waiter wakes once
    /// per queued item.
    /// </summary>
    class CQJson
    {
        private ConcurrentQueue<string> cq = new ConcurrentQueue<string>();
        private static object _lockMoveObject = new object();
        static CQJson()
        {

        }
        private CQJson()
        {

        }
        private static CQJson instance = null;
        public static CQJson GetInstance
        {
            get
            {
                // Double-checked so the lock is taken only until the single instance exists.
                if (instance == null)
                {
                    lock (_lockMoveObject)
                    {
                        if (instance == null)
                        {
                            instance = new CQJson();
                        }
                    }
                }
                return instance;
            }
        }
        public void EnqueJson(string Jsonstring, int count = 0)
        {
            cq.Enqueue(Jsonstring);
            try
            {
                // Past 6000 pending items, the producer pauses five seconds before signalling,
                // throttling the backlog.
                if (count > 6000) Thread.Sleep(5000);
                App.semaphore.Release(1);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ EJ [" + ex.ToString() + "]");
                Thread.Sleep(1000);
            }
        }
        public string DequeJson()
        {
            string result = string.Empty;
            try
            {
                // An empty queue returns string.Empty, so callers cannot tell "nothing queued"
                // from an empty message.
                if (cq.TryDequeue(out result))
                {
                    if (result == null) result = string.Empty;
                    return result;
                }
            }
            catch (Exception exc)
            {
                RPCSuiteLog.WriteLogFile("E @ DJ [" + exc.ToString() + "]");
            }
            return result;
        }
        public void ClearJson()
        {
            try
            {
                // Swapping in a new queue drops pending items but leaves the semaphore count
                // unchanged.
                cq = new ConcurrentQueue<string>();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ClearJson [" + ex.ToString() + "]");
            }
        }
    }
}
