using System;
using System.IO;
using System.Text;


namespace GalviRio
{
    /// <summary>
    /// Reads the tail of a log file for error reports; the Dispose pattern only sets a flag and
    /// holds no other resources.
    /// </summary>
    public class ReadFilesParallel : IDisposable
    {
        #region IDispose
        bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                disposedValue = true;
            }
        }

        ~ReadFilesParallel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion        

        /// <summary>
        /// Returns at most about readLenInKB KB from the end, starting at a line break, or an empty
        /// string if the file is missing or any read fails.
        /// </summary>
        public string ReadLogFile(string logpath, int readLenInKB = 30)
        {
            string logData = string.Empty;
            try
            {
                if (File.Exists(logpath))
                {
                    FileStream LogFs = new FileStream(logpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    if (LogFs != null)
                    {
                        // Example: a 100 KB file with the default 30 gives a seek to byte 71680
                        // before walking back to a line start.
                        long fileLen = LogFs.Length;
                        long chunkStart = 0;

                        // check how much data to read...r/w in chunk, parallel reading is also OK
                        if ((fileLen - (readLenInKB * 1024)) > 0)
                        {
                            chunkStart = (fileLen - (readLenInKB * 1024));
                            // Files no longer than readLenInKB KB skip this branch and are read
                            // whole from offset 0.
                            LogFs.Seek(-(readLenInKB * 1024), SeekOrigin.End);                          // go to last readLenInKB byte
                            //walk back to the start of a line
                            char ch = Convert.ToChar(LogFs.ReadByte());
                            // Back on the byte just read, so a break right at the seek point is
                            // stepped over by the Seek(1) below like any other.
                            LogFs.Seek(-1, SeekOrigin.Current);
                            // Each pass moves one byte back net, so this stops at the nearest '\r'
                            // or '\n' at or before the seek point.
                            while (ch != '\n' && ch != '\r')
                            {
                                LogFs.Seek(-1, SeekOrigin.Current);
                                ch = Convert.ToChar(LogFs.ReadByte());
                                LogFs.Seek(-1, SeekOrigin.Current);
                            }                            
                            // Steps past the line break so the returned text starts on a full
                            // line.
                            chunkStart = LogFs.Seek(1, SeekOrigin.Current);
                        }
                        
                        // read last chunk of data from file
                        byte[] arrBytes = new byte[(fileLen - chunkStart)];
                        if (arrBytes != null)
                        {
                            // The cast to int limits the read to about 2 GB, which the KB-sized
                            // tail stays well under.
                            LogFs.Read(arrBytes, 0, (int)(fileLen - chunkStart));
                            logData = Encoding.UTF8.GetString(arrBytes);
                        }

                        LogFs.Close();
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers cannot tell an empty log from a
                // failed read.
                Log.WriteLogFile("Exception @ ReadLogFile " + logpath + " Returning Empty Log Data [" + ex.ToString() + "]");
            }

            return logData;
        }
    }
}
