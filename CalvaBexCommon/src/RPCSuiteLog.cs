/*
 * Appends timestamped lines to per-user log files, one general and one for inclusion entries, and
 * keeps each file bounded in size. Each call opens the file, trims it to its newest 512 KB once it
 * has passed 1 MB, appends one line and closes it, so no handle is held between calls. The two
 * public methods run the same steps and differ only in the file name suffix. Every exception is
 * caught, so a logging failure only loses that line.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;
using System.ServiceProcess;

namespace ObriTo
{
    /// <summary>
    /// Writes per-user log files under IniFile.DataPath, named with Environment.UserName. Every failure
    /// is swallowed, so logging never throws into the caller.
    /// </summary>
    public class RPCSuiteLog
    {
        public static void WriteLogFile(string logToBeWritten)
        {
            try
            {
                StreamWriter log = null;
                try
                {
                    // The path is built by plain concatenation, so IniFile.DataPath must already
                    // end with a directory separator. Each Windows user gets a separate file.
                    String LogFilePath = IniFile.DataPath + "RPCSuite_" + System.Environment.UserName + ".log";

                    // A missing file is created by the StreamWriter constructor and skips the size
                    // check. An existing file is checked for size and then opened in append mode.
                    if (!File.Exists(LogFilePath))
                    {
                        log = new StreamWriter(LogFilePath);
                    }
                    else
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(LogFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                // Example: a 1,200,000-byte file is over 1,048,576, so its last
                                // 524,288 bytes are read and the file is cut to 524,288 bytes.
                                // Those bytes are then written back from offset 0, leaving only
                                // the newest half megabyte. Files at or under 1 MB are not
                                // touched.
                                if (fs != null && fs.Length > 1048576)
                                {
                                    int ChunkSize = 512 * 1024;
                                    using (MemoryStream ms = new MemoryStream(ChunkSize))
                                    {
                                        // Seeking back from the end cannot go before the start
                                        // here, because the length is already known to exceed the
                                        // chunk size.
                                        fs.Seek(-ChunkSize, SeekOrigin.End);
                                        byte[] buffer = new byte[ChunkSize];
                                        int bytesRead = fs.Read(buffer, 0, ChunkSize);
                                        ms.Write(buffer, 0, ChunkSize);
                                        ms.Position = 0;
                                        // The tail is held in the MemoryStream first because
                                        // shortening the file and writing from offset 0 would
                                        // otherwise overwrite bytes not yet copied.
                                        fs.SetLength(ChunkSize);
                                        fs.Position = 0;
                                        ms.CopyTo(fs);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // log file read exception
                        }
                        // The trimming stream has been disposed by this point, and a trim failure
                        // is ignored, so the append still happens on the untrimmed file.
                        log = File.AppendText(LogFilePath);
                    }

                    // Each line has the prefix "Data Time: ", then month-day-year with a 12-hour
                    // clock, milliseconds and an AM/PM marker, then " --> " and the message.
                    log.WriteLine("Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + logToBeWritten);

                }
                catch (Exception)
                {
                }
                // Close flushes the buffered line. It runs both after success and after a
                // swallowed failure; an exception from Close itself lands in the outer catch.
                if (log != null)
                    log.Close();
            }
            catch (Exception ex)
            {
                // No need to print any message in Log File
            }
        }

        /// <summary>
        /// To Write Logs into the file for Inclusion purpose
        /// </summary>
        /// <param name="logToBeWritten"></param>
        public static void WriteIncLogFile(string logToBeWritten)
        {
            try
            {
                StreamWriter log = null;
                try
                {

                    // Uses the same trim-and-append steps as WriteLogFile with the "_Inc.log"
                    // suffix, so the two files grow and trim independently.
                    String LogFilePath = IniFile.DataPath + "RPCSuite_" + Environment.UserName + "_Inc.log";

                    if (!File.Exists(LogFilePath))
                    {
                        log = new StreamWriter(LogFilePath);
                    }
                    else
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(LogFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                if (fs != null && fs.Length > 1048576)
                                {
                                    int ChunkSize = 512 * 1024;
                                    using (MemoryStream ms = new MemoryStream(ChunkSize))
                                    {
                                        fs.Seek(-ChunkSize, SeekOrigin.End);
                                        byte[] buffer = new byte[ChunkSize];
                                        int bytesRead = fs.Read(buffer, 0, ChunkSize);
                                        ms.Write(buffer, 0, ChunkSize);
                                        ms.Position = 0;
                                        fs.SetLength(ChunkSize);
                                        fs.Position = 0;
                                        ms.CopyTo(fs);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // log file read exception
                        }
                        log = File.AppendText(LogFilePath);
                    }

                    log.WriteLine("Data Time: " + DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff tt") + " --> " + logToBeWritten);

                }
                catch (Exception)
                {
                }
                if (log != null)
                    log.Close();
            }
            catch (Exception ex)
            {
                // No need to print any message in Log File
            }
        }
    }
}
