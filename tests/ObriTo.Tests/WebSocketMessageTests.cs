using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace ObriTo.Tests
{
    // Job: the broker's compressed websocket messages are unzipped (RPCWebSocketClient.Unzip).
    public class WebSocketMessageTests
    {
        [Fact]
        public void GzipMessageComesBackAsUtf8Text()
        {
            string text = "{\"type\":\"hostlist\",\"host_name\":\"Büro\"}";
            byte[] zipped;
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                zipped = output.ToArray();
            }
            Assert.Equal(text, WebSocketClient.RPCWebSocketClient.Unzip(zipped));
        }
    }
}
