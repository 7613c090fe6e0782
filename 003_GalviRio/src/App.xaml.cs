using System.Threading;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// The program: the statics the window's pieces read; its start is in App.Start.cs.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Released once for each item CQJson queues; the host-list dequeue thread waits on it.
        /// </summary>
        public static Semaphore semaphore = new Semaphore(0, int.MaxValue);

        /// <summary>
        /// The host list last read from the service's file, so the same list is applied once.
        /// </summary>
        public static string LastReadHostList = string.Empty;
    }
}
