using System.ServiceProcess;

namespace MyFirstService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new Service1());
        }
    }
}
