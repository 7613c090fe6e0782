/*
 * Starts delegates on new named single-threaded-apartment threads and stores each thread in a
 * caller-owned ref slot, such as a ListOfThreads field. Most overloads first abort a thread still
 * alive in that slot, ignoring any error from Abort, then create and start the replacement under a
 * lock. Each overload has its own lock, except that both CreateMultipleParametersThread overloads
 * share one, so different overloads on the same slot are not serialized. The CancellationToken
 * overload locks and aborts nothing; its thread ends by cancelling the source through AbortThread.
 * Failures are logged, never rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.CSharp.RuntimeBinder;

namespace GalviRio
{
    public class ThreadFunctions
    {
        #region "Thread_Locks"

        /// <summary>
        /// Each lock guards only its own overload's abort-and-replace sequence; being static and
        /// shared across all slots, it also makes unrelated threads started through the same
        /// overload wait briefly on each other.
        /// </summary>
        static object _lockObjectCT = new Object();
        static object _lockObjectCPT = new Object();
        static object _lockObjectCBPT = new Object();
        static object _lockObjectCTPT = new Object();
        static object _lockObjectCMPT = new Object();
        static object _lockObjectCOPT = new object();
        #endregion

        #region "Thread_Variables"

        /// <summary>
        /// Unlike the other helpers, this overload neither locks nor checks the slot: a thread
        /// already stored there keeps running and is only dropped from the field, and the previous
        /// token source is replaced without being cancelled.
        /// </summary>
        public static void CreateThread(Action<CancellationToken> methodName, ref Thread threadName, ref CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSource = new CancellationTokenSource();
            // The token is taken before the thread exists, so the lambda captures this source's
            // token; a later call that swaps the source does not affect this thread.
            CancellationToken token = cancellationTokenSource.Token;
            try
            {
                threadName = new Thread(() => { methodName(token); });
                threadName.Name = methodName.Method.Name;
                // Every helper starts its thread in the single-threaded apartment, which WPF UI
                // objects created on that thread need.
                threadName.SetApartmentState(ApartmentState.STA);
                threadName.Start();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ CT CTS ThreadName= " + threadName.Name + " methodName= " + (methodName)?.ToString() + " Ex: [" + ex.ToString() + "]");
            }
        }

        public static void CreateThread(Action methodName, ref Thread threadName)
        {
            try
            {
                lock (_lockObjectCT)
                {
                    try
                    {
                        // Thread.Abort raises ThreadAbortException in the target; on runtimes that
                        // do not support it, Abort throws instead, and the empty catch lets the
                        // replacement start anyway while the old thread may still run.
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }

                    threadName = new Thread(() => { methodName(); });
                    // The thread takes the name of the delegate's target method, which shows in
                    // debuggers and in the log line below; for a lambda that name is a generated
                    // one.
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                // Depending on where the exception was raised, the slot may hold the old thread or
                // the new, possibly unstarted one.
                Log.WriteLogFile("E @ CT ThreadName= " + threadName?.Name + ", methodName= " + methodName.Method.Name + ", Ex [: " + ex.ToString() + " ]");
            }
        }

        //Single parameter method
        public static void CreateParameterThread(Action<string> methodName, ref Thread threadName, string parameter)
        {
            try
            {
                lock (_lockObjectCPT)
                {
                    try
                    {
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // The string is captured by the lambda when the thread is created; because
                    // strings are immutable, the thread sees exactly the value passed.
                    threadName = new Thread(() => { methodName(parameter); });
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CreateThread ThreadName= " + threadName?.ToString() + " methodName= " + (methodName)?.ToString() + " Ex: " + ex.ToString());
            }
        }

        //Bool param thread
        public static void CreateBoolParameterThread(Action<bool> methodName, ref Thread threadName, bool parameter)
        {
            try
            {
                lock (_lockObjectCBPT)
                {
                    try
                    {
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // The bool is copied into the closure, so the thread sees the value from this
                    // call.
                    threadName = new Thread(() => { methodName(parameter); });
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CreateParameterThread ThreadName= " + threadName?.ToString() + " methodName= " + (methodName)?.ToString() + " Ex: " + ex.ToString());
            }
        }

        //Two parameter method
        public static void CreateTwoParameterThread(Action<object, object> methodName, ref Thread threadName, object param1, object param2)
        {
            try
            {
                lock (_lockObjectCTPT)
                {
                    try
                    {
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    threadName = new Thread(() => { methodName(param1, param2); });
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CreateTwoParameterThread ThreadName= " + threadName?.ToString() + " methodName= " + (methodName)?.ToString() + " Ex: " + ex.ToString());
            }
        }

        //List Parameter
        public static void CreateMultipleParametersThread(Action<System.Collections.Generic.List<string>> methodName, ref Thread threadName, System.Collections.Generic.List<string> list)
        {
            try
            {
                // Shared with the three-object overload below, so these two overloads serialize
                // against each other, unlike any other pair.
                lock (_lockObjectCMPT)
                {
                    try
                    {
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // The list is captured by reference, not copied: items the caller adds or
                    // removes after this call are visible to the new thread, and nothing
                    // synchronizes their access to it.
                    threadName = new Thread(() => { methodName(list); });
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CreateMultipleParametersThread ThreadName= " + threadName?.ToString() + " methodName= " + (methodName)?.ToString() + " Ex: " + ex.ToString());
            }
        }

        //Multiple parameters
        public static void CreateMultipleParametersThread(Action<object, object, object> methodName, ref Thread threadName, object param1, object param2, object param3)
        {
            try
            {
                lock (_lockObjectCMPT)
                {
                    try
                    {
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    threadName = new Thread(() => { methodName(param1, param2, param3); });
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CreateMultipleParametersThread ThreadName= " + threadName?.ToString() + " methodName= " + (methodName)?.ToString() + " Ex: " + ex.ToString());
            }
        }

        //Object param thread
        public static void CreateObjectParameterThread(Action<object> methodName, ref Thread threadName, object parameter)
        {
            try
            {
                lock (_lockObjectCOPT)
                {
                    try
                    {
                        if (threadName != null && threadName.IsAlive)
                        {
                            threadName.Abort();
                        }
                    }
                    catch (Exception)
                    {

                    }
                    threadName = new Thread(() => { methodName(parameter); });
                    threadName.Name = methodName.Method.Name;
                    threadName.SetApartmentState(ApartmentState.STA);
                    threadName.Start();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ CreateObjectParameterThread ThreadName= " + threadName?.ToString() + " methodName= " + (methodName)?.ToString() + " Ex: " + ex.ToString());
            }
        }
        /// <summary>
        /// Aborts a live thread and clears the slot; a null or finished slot is just set to null.
        /// If Abort throws, the catch runs before the assignment, so the slot keeps the old thread
        /// reference.
        /// </summary>
        public static void AbortThread(ref Thread threadName)
        {
            try
            {
                if (threadName != null && threadName.IsAlive)
                {
                    threadName.Abort();
                }
                threadName = null;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ AbortThread ThreadName= " + threadName.ToString() + " Ex: " + ex.ToString());
            }

        }
        /// <summary>
        /// Only requests cancellation: the thread keeps running until its method observes the
        /// token, and the field still holds the cancelled source. A null or already disposed source
        /// raises an exception that is logged here.
        /// </summary>
        public static void AbortThread(ref CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                cancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ AbortThread ThreadName= " + cancellationTokenSource?.ToString() + " Ex: " + ex.ToString());
            }

        }
        #endregion
    }
}
