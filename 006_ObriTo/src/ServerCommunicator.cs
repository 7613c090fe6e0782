using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using GalviRio;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    /// <summary>
    /// Client of the account/host web API: each method posts a form body to the service and
    /// hands back what the server answered. Addresses: the login/2FA address the 2FA windows use,
    /// and the host paths the sibling client (part 003) calls, on this part's web1 host.
    /// </summary>
    public class ServerCommunicator
    {
        private const string LoginURL = "https://web1.service.example/app/api/login/v3/validateLogin";
        private const string UpdateHostInfoURL = "https://web1.service.example/rpcnew/api/v1/update_host_info";
        private const string RemoveHostURL = "https://web1.service.example/rpcnew/api/host/remove";
        private const string ConfigureHostURL = "https://web1.service.example/rpcnew/api/config/v1/configureClients";
        private const string CaptureAppErrorsURL = "https://web1.service.example/rpcnew/api/captureAppErrors?";
        private const int HTTPTIMEOUT = 30000;

        public string m_proxyName = "";
        public int m_proxyPort = 0;
        public string m_proxyUsername = "";
        public string m_proxyPwd = "";
        /// <summary>Prefix of the User-Agent header; callers append App.Version.</summary>
        public string AGENT = "RemotePC Windows:";
        public string AESKey256 = "AES_256_KEY_PLACEHOLDER";

        private RemotePCSuit owner;
        private IniFile ini = new IniFile("RPCSettings.ini");

        public ServerCommunicator()
        {
        }

        public ServerCommunicator(RemotePCSuit owner)
        {
            this.owner = owner;
        }

        #region Proxy

        /// <summary>
        /// True when enableProxy under LocalProxy is "1"; the name and port are read then, the
        /// credentials only when Authentication is "1".
        /// </summary>
        public bool CheckIfThereIsLocalProxy(ref string proxyName, ref int proxyPort, ref string proxyUsername, ref string proxyPwd)
        {
            bool result = false;
            try
            {
                if (ini.Read("enableProxy", "LocalProxy") == "1")
                {
                    proxyName = ini.Read("IPAddress", "LocalProxy");
                    proxyPort = int.Parse(ini.Read("ProxyPort", "LocalProxy"));
                    if (ini.Read("Authentication", "LocalProxy") == "1")
                    {
                        proxyUsername = ini.Read("ProxyUsername", "LocalProxy");
                        proxyPwd = ini.Read("ProxyPassword", "LocalProxy");
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ CheckIfThereIsLocalProxy : " + ex.Message);
            }
            return result;
        }

        public void PopulateLocalProxy(ref HttpWebRequest webRequest, string proxyIp, int proxyPort)
        {
            WebProxy proxy = new WebProxy(proxyIp, proxyPort);
            if (!string.IsNullOrEmpty(m_proxyUsername))
                proxy.Credentials = new NetworkCredential(m_proxyUsername, m_proxyPwd);
            webRequest.Proxy = proxy;
        }

        /// <summary>
        /// The system proxy with the user's proxy credentials, or the local proxy when one is set.
        /// </summary>
        public void CheckProxy(ref HttpWebRequest webRequest)
        {
            string userName = string.Empty;
            string password = string.Empty;
            Utilities.GetProxyCredentials(ref userName, ref password);
            IWebProxy proxy = webRequest.Proxy;
            if (proxy != null)
            {
                proxy.Credentials = new NetworkCredential(userName, password);
                webRequest.Proxy = proxy;
            }
            if (CheckIfThereIsLocalProxy(ref m_proxyName, ref m_proxyPort, ref m_proxyUsername, ref m_proxyPwd))
                PopulateLocalProxy(ref webRequest, m_proxyName, m_proxyPort);
        }

        #endregion

        /// <summary>
        /// Posts a form body; true with the answer in <paramref name="response"/>, or false with
        /// the error text (the server's body for an HTTP error) in <paramref name="error"/>.
        /// </summary>
        private bool Post(string url, string postData, ref string response, ref string error)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = HTTPTIMEOUT;
                request.Method = "POST";
                CheckProxy(ref request);
                byte[] buffer = Encoding.ASCII.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = buffer.Length;
                request.UserAgent = AGENT + App.Version;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(buffer, 0, buffer.Length);
                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                    response = reader.ReadToEnd();
                return true;
            }
            catch (WebException ex)
            {
                error = ex.Message;
                try
                {
                    if (ex.Response != null)
                        using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                            error = reader.ReadToEnd();
                }
                catch (Exception) { }
                RPCSuiteLog.WriteLogFile("E @ ServerCommunicator " + url + " : " + error);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                RPCSuiteLog.WriteLogFile("E @ ServerCommunicator " + url + " : " + ex.ToString());
            }
            return false;
        }

        private static string Field(string name, string value)
        {
            return HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(value ?? string.Empty);
        }

        /// <summary>The first 16 characters of the machine id, padded with "0".</summary>
        private static string GetAESIV256(string sMacID)
        {
            sMacID = sMacID ?? string.Empty;
            return sMacID.Length < 16 ? sMacID.PadRight(16, '0') : sMacID.Substring(0, 16);
        }

        /// <summary>
        /// The login / 2FA form body: the user name and password go AES-encrypted with the machine
        /// id as IV; the switch type adds the 2FA verify or resend fields, "GroupDetails" the
        /// account's tokens.
        /// </summary>
        public string GetAESGCMEncryption(string sMacID, string sUserName, string sPassword, string hashedPassword, string sSwitchType, string s2FAType, int iVerify, string sPasscode, string resendType)
        {
            return BuildPostData(sMacID, sUserName, sPassword, sSwitchType, s2FAType, iVerify, sPasscode, resendType, false);
        }

        /// <summary>As GetAESGCMEncryption, for an SSO account: the app password goes unencrypted.</summary>
        public string GetAESGCMEncryptionForSSO(string sMacID, string sUserName, string sPassword, string hashedPassword, string sSwitchType, string s2FAType, int iVerify, string sPasscode, string resendType)
        {
            return BuildPostData(sMacID, sUserName, sPassword, sSwitchType, s2FAType, iVerify, sPasscode, resendType, true);
        }

        private string BuildPostData(string sMacID, string sUserName, string sPassword, string sSwitchType, string s2FAType, int iVerify, string sPasscode, string resendType, bool ssoUser)
        {
            string iv = GetAESIV256(sMacID);
            CryptLib cryptLib = new CryptLib();
            string postData = Field("username", cryptLib.encrypt(sUserName, AESKey256, iv)) + "&" + Field("id", sMacID) + "&" + Field("os", "1");
            if (!string.IsNullOrEmpty(sPassword))
            {
                postData += "&" + (ssoUser ? Field("app_password", sPassword) : Field("password", cryptLib.encrypt(sPassword, AESKey256, iv)));
            }
            switch (sSwitchType)
            {
                case "2FA_VERIFY":
                case "TRUSTED_2FA":
                    postData += "&" + Field("verify_2fa", iVerify.ToString()) + "&" + Field("passcode", sPasscode) + "&" + Field("device_name", Environment.MachineName) + "&" + Field("2falogintype", s2FAType);
                    break;
                case "2FA_RESEND":
                    postData += "&" + Field("verify_2fa", iVerify.ToString()) + "&" + Field("passcode", sPasscode) + "&" + Field("resendType", resendType) + "&" + Field("device_name", Environment.MachineName) + "&" + Field("2falogintype", s2FAType);
                    break;
                case "GroupDetails":
                    string user = ini.Read("Username", "DesktopIconClick");
                    postData += "&" + Field("token", ini.Read("ViewerAT", "AT")) + "&" + Field("proxy_topic", ini.Read(user, "AT"));
                    break;
            }
            return postData;
        }

        /// <summary>
        /// Sends this host's description; true when the server answers code 200. The code (2 when
        /// the description is taken) and the description the server kept (message.host_description,
        /// which may differ from the one sent; empty when it gives none) come back through the refs:
        /// the callers show and store it.
        /// </summary>
        public bool UpdateHostInfoScript(bool isOnline, string token, string hostDesc, ref int code, ref string message)
        {
            string user = ini.Read("Username", "DesktopIconClick");
            string postData = Field("proxy_topic", ini.Read(user, "AT")) + "&" + Field("token", token) + "&"
                + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDesc, Encoding.UTF8) + "&"
                + Field("host_status", isOnline ? "0" : "1") + "&" + Field("machine_id", ini.Read("ID", "General Settings"));
            string response = string.Empty, error = string.Empty;
            bool sent = Post(UpdateHostInfoURL, postData, ref response, ref error);
            bool updated = ReadCode(sent ? response : error, ref code, ref message);
            // The callers take code 2 as "the name is taken", the server's "Host Description not available".
            if (!updated && (sent ? response : error).Contains("Host Description not available"))
                code = 2;
            message = string.Empty;
            try
            {
                if (updated)
                    message = (string)JObject.Parse(response).SelectToken("message.host_description") ?? string.Empty;
            }
            catch (Exception) { }
            return updated;
        }

        /// <summary>Reads "code" and "message" (text, or "message.message") of a JSON answer.</summary>
        private static bool ReadCode(string answer, ref int code, ref string message)
        {
            try
            {
                JObject json = JObject.Parse(answer);
                code = json["code"] != null ? (int)json["code"] : 0;
                JToken msg = json["message"];
                message = msg == null ? answer : (msg.Type == JTokenType.Object && msg["message"] != null ? (string)msg["message"] : msg.ToString());
            }
            catch (Exception)
            {
                message = answer;
            }
            return code == 200;
        }

        /// <summary>Removes the host <paramref name="hostDesc"/> from the account.</summary>
        public bool DeleteHostInfoJsp(string machineId, string userName, string password, string hostDesc, ref string responseText)
        {
            // The removed host goes by its description alone: machineId is this computer's own id.
            string postData = Field("token", ini.Read("ViewerAT", "AT")) + "&" + Field("proxy_topic", ini.Read(userName, "AT")) + "&" + Field("host_desc", hostDesc);
            string error = string.Empty;
            int code = 0;
            string message = string.Empty;
            bool sent = Post(RemoveHostURL, postData, ref responseText, ref error);
            return sent && ReadCode(responseText, ref code, ref message);
        }

        /// <summary>
        /// Enables this computer for remote access under the account, with the form and answer of
        /// the sibling client's host configuration (GalviRio ConfigureAlwaysON). 1 = enabled, and
        /// the host token and topic are kept under the user (HostAT, HostId, HostPT) for the host's
        /// later calls; 2 = the description is taken; 7 = the account is cancelled; 3 = the server
        /// refused it (host limit or plan); 0 = no answer from the server. The manual enable passes no token: the viewer's is sent.
        /// </summary>
        public int CheckIfThisHostCanBeEnabled(string machineId, string accessToken, string userName, string password, string hostDesc, ref string message, ref string hostGUID, ref bool isNewUser, ref bool isBillingDone)
        {
            if (string.IsNullOrEmpty(accessToken))
                accessToken = ini.Read("ViewerAT", "AT");
            string postData = Field("token", accessToken) + "&" + Field("topic_id", ini.Read(userName, "AT")) + "&" + Field("app_pwd", password) + "&" + Field("id", machineId) + "&"
                + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(hostDesc, Encoding.UTF8) + "&"
                + Field("os", Environment.OSVersion.ToString()) + "&" + Field("version", ini.Read("ProductVersion", "General Settings"));
            string response = string.Empty, error = string.Empty;
            if (!Post(ConfigureHostURL, postData, ref response, ref error))
                response = error;
            int code = 0;
            if (ReadCode(response, ref code, ref message))
            {
                // Enabled when the answer's message (a JSON text) carries error 0.
                JToken result = null;
                try
                {
                    result = JObject.Parse(response)["message"];
                    if (result != null && result.Type == JTokenType.String)
                        result = JToken.Parse(result.ToString());
                }
                catch (Exception) { }
                if (result != null && result.Type == JTokenType.Object && (int?)result["error"] == 0)
                {
                    ini.Write("HostAT", (string)result["access_token"], userName);
                    ini.Write("HostId", (string)result["access_token"], userName);
                    ini.Write("HostPT", (string)result["proxy_topic"], userName);
                    hostGUID = machineId;
                    return 1;
                }
                if (result != null && result.Type == JTokenType.Object)
                    message = result["message"]?.ToString() ?? message;
            }
            if (response.Contains("A host with this host_description already exists"))
                return 2;
            if (response.Contains("Error: Canceled User"))
                return 7;
            return code == 0 ? 0 : 3;
        }

        /// <summary>1 when the account may not add this computer (host limit reached), else 0.</summary>
        public int HasMaxHostReached(string accessToken, string userName, string hostDesc, ref string message)
        {
            string hostGUID = string.Empty;
            bool isNewUser = false, isBillingDone = false;
            int result = CheckIfThisHostCanBeEnabled(ini.Read("ID", "General Settings"), accessToken, userName, string.Empty, hostDesc, ref message, ref hostGUID, ref isNewUser, ref isBillingDone);
            return result == 3 ? 1 : 0;
        }

        /// <summary>
        /// Signs in and hands back the account's answer, which carries the host list; each of the
        /// three refs gets the whole answer, and the RPCViewer methods read their part from it. An SSO
        /// account signs in with the SSO form, as the two-step login does.
        /// </summary>
        public bool GetHostList(string accessToken, string userName, string password, ref string hostList, ref string changeList, ref string changeListRoomsAndRequests, bool sso = false)
        {
            string machineId = ini.Read("ID", "General Settings");
            string postData = (sso ? GetAESGCMEncryptionForSSO(machineId, userName, password, string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty)
                : GetAESGCMEncryption(machineId, userName, password, string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty)) + "&" + Field("token", accessToken);
            string answer = string.Empty, error = string.Empty;
            bool sent = Post(LoginURL, postData, ref answer, ref error);
            hostList = changeList = changeListRoomsAndRequests = sent ? answer : error;
            return sent;
        }

        /// <summary>Reports a viewer-side error code to the service's error log.</summary>
        public void UpdateErrorCodeIntoDB(string errorCode, string errorDesc)
        {
            string user = ini.Read("Username", "DesktopIconClick");
            string postData = Field("machine_type", "windows") + "&" + Field("error_code", errorCode) + "&" + Field("error_desc", errorDesc) + "&"
                + Field("token", ini.Read("ViewerAT", "AT")) + "&" + Field("proxy_topic", ini.Read(user, "AT")) + "&" + Field("viewer_ver", App.Version);
            string response = string.Empty, error = string.Empty;
            Post(CaptureAppErrorsURL, postData, ref response, ref error);
        }
    }
}
