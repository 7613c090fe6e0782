using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ObbeZa
{
    /// <summary>
    /// Status lines ("105|network break down") to the program that started the window outside the
    /// suite, over its named pipe. When no such program listens the line is dropped.
    /// </summary>
    public class PipeClient
    {
        private readonly string pipeName;

        public PipeClient(string name = "ObbeZaStatus")
        {
            pipeName = name;
        }

        public void WriteMessage(string message)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(1000);
                    byte[] data = Encoding.UTF8.GetBytes(message);
                    pipe.Write(data, 0, data.Length);
                    pipe.Flush();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("PipeClient.WriteMessage [" + message + "] : " + ex.Message);
            }
        }
    }
}
