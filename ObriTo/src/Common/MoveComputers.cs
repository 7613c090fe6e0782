using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace ObriTo.Common
{
    /// <summary>
    /// Moves a computer into another group through the service's move call (the address the
    /// sibling client, GalviRio, uses, on this part's web1 host).
    /// </summary>
    public class MoveComputers
    {
        private const string MoveComputerURL = "https://web1.service.example/rpcnew/api/v1/computer/move";
        private static readonly MoveComputers instance = new MoveComputers();

        public static MoveComputers GetInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// (success, HTTP status, server text): success is status 200; the text is the
        /// message's machine_desc ("Computers moved successful") or the server's message. Null
        /// when no answer came, which the caller retries.
        /// </summary>
        public async Task<Tuple<bool, int, string>> MoveComputer(string machineId, string groupName)
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string username = ini.Read("Username", "DesktopIconClick");
            string postData = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ini.Read("ViewerAT", "AT")) + "&"
                + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(ini.Read(username, "AT")) + "&"
                + HttpUtility.UrlEncode("group_name") + "=" + HttpUtility.UrlEncode(groupName) + "&"
                + HttpUtility.UrlEncode("mch") + "=" + HttpUtility.UrlEncode(machineId);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(MoveComputerURL);
                request.Method = "POST";
                request.Timeout = 12000;
                ServerCommunicator sc = new ServerCommunicator();
                sc.CheckProxy(ref request);
                request.UserAgent = sc.AGENT + App.Version;
                byte[] buffer = Encoding.ASCII.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = buffer.Length;
                using (Stream stream = await request.GetRequestStreamAsync())
                    stream.Write(buffer, 0, buffer.Length);
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)await request.GetResponseAsync();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string body = reader.ReadToEnd();
                    RPCSuiteLog.WriteLogFile("MoveComputer [" + machineId + "] : " + body);
                    return ReadMoveResponse((int)response.StatusCode, body);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ MoveComputer : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The body's own "code" wins over the HTTP status; its "message" is text or a JSON
        /// string holding machine_desc.
        /// </summary>
        public static Tuple<bool, int, string> ReadMoveResponse(int httpStatus, string body)
        {
            int status = httpStatus;
            string text = body;
            try
            {
                JObject json = JObject.Parse(body);
                if (json["code"] != null)
                    status = (int)json["code"];
                JToken message = json["message"];
                if (message != null)
                {
                    text = message.ToString();
                    JObject inner = message.Type == JTokenType.Object ? (JObject)message : (text.TrimStart().StartsWith("{") ? JObject.Parse(text) : null);
                    if (inner != null && inner["machine_desc"] != null)
                        text = (string)inner["machine_desc"];
                }
            }
            catch (Exception) { }
            return new Tuple<bool, int, string>(status == 200, status, text);
        }
    }
}
