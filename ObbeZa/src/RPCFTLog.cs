using System;
using System.IO;
using ObriTo;

namespace ObbeZa
{
    /// <summary>
    /// The file-transfer log: one file per user under IniFile.DataPath (App's start sets it to the data
    /// folder). Every failure is swallowed, so logging never throws into the caller.
    /// </summary>
    public class RPCFTLog
    {
        private static readonly object _lock = new object();

        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                lock (_lock)
                {
                    string LogFilePath = Path.Combine(IniFile.DataPath, "RPCFileTransfer_" + Environment.UserName + ".log");
                    FileInfo fi = new FileInfo(LogFilePath);
                    // Above 1 MiB the file starts again, so the log cannot grow without limit.
                    if (fi.Exists && fi.Length > 1048576)
                    {
                        fi.Delete();
                    }
                    using (StreamWriter log = File.AppendText(LogFilePath))
                    {
                        log.WriteLine("Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + logToBeWritten);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
