using System.IO;
using System.IO.Compression;
using System.Text;
using ObriTo.Common;
using Xunit;

namespace ObriTo.Tests
{
    // Jobs: the broker's compressed websocket messages are unzipped (RPCWebSocketClient.Unzip), and
    // received messages wait in the listing queue in arrival order (CQJson).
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

        [Fact]
        public void QueuedMessagesComeOutInArrivalOrder()
        {
            CQJson queue = CQJson.GetInstance;
            queue.ClearJson();
            queue.EnqueJson(new GalviRio.CQJsonData { jsondata = "first" });
            queue.EnqueJson(new GalviRio.CQJsonData { jsondata = "second" });
            Assert.Equal("first", queue.DequeJson().jsondata);
            Assert.Equal("second", queue.DequeJson().jsondata);
            queue.ClearJson();
        }
    }
}
