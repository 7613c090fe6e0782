using ObriTo;

namespace CalvaBex.Common
{
    /// <summary>
    /// The common library's log: each line goes to the suite's log with its level in front.
    /// </summary>
    public static class LogWriter
    {
        public static void Debug(string message)
        {
            RPCSuiteLog.WriteLogFile("[Debug] " + message);
        }

        public static void Info(string message)
        {
            RPCSuiteLog.WriteLogFile("[Info] " + message);
        }

        public static void Warning(string message)
        {
            RPCSuiteLog.WriteLogFile("[Warning] " + message);
        }

        public static void Error(string message)
        {
            RPCSuiteLog.WriteLogFile("[Error] " + message);
        }
    }
}
