/*
 * Keeps one shared FIFO of GalviRio.CQJsonData items behind a lazily built singleton, with a
 * static semaphore that gains one count per enqueue. A consumer waits on the semaphore and then
 * calls DequeJson, which never blocks by itself.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ObriTo.Common
{
    /// <summary>
    /// Process-wide queue of websocket messages (text, or GalviRio's typed CQJsonData); each
    /// enqueue releases semaphore once, so a waiter wakes once per queued item. The program's
    /// App.semaphore is this semaphore.
    /// </summary>
    public class CQJson
    {
        /// <summary>
        /// The count starts at 0, so a wait blocks until the first EnqueJson release.
        /// </summary>
        public static readonly Semaphore semaphore = new Semaphore(0, int.MaxValue);
        private ConcurrentQueue<GalviRio.CQJsonData> cq = new ConcurrentQueue<GalviRio.CQJsonData>();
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
        public void EnqueJson(GalviRio.CQJsonData Jsonstring, int count = 0)
        {
            cq.Enqueue(Jsonstring);
            try
            {
                // A count above 6000 delays the release by five seconds, which slows the producer;
                // a count of 6001 pauses and 6000 does not.
                if (count > 6000) Thread.Sleep(5000);
                semaphore.Release(1);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ EJ [" + ex.ToString() + "]");
                Thread.Sleep(1000);
            }
        }
        public GalviRio.CQJsonData DequeJson()
        {
            GalviRio.CQJsonData result = string.Empty;
            try
            {
                // On an empty queue TryDequeue sets result to the type's default, so that default
                // is returned below instead of the empty-string value.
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
                // The semaphore keeps its count, so a waiter may wake for a discarded item and get
                // DequeJson's empty-queue result.
                cq = new ConcurrentQueue<GalviRio.CQJsonData>();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ ClearJson [" + ex.ToString() + "]");
            }
        }
    }
}
