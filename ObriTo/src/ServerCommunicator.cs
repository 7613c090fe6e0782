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
    /// and the host paths the sibling client (GalviRio) calls, on this part's web1 host.
    /// </summary>
    public class ServerCommunicator
    {
        private const string LoginURL = "https://web1.service.example/app/api/login/v3/validateLogin";
        private const string UpdateHostInfoURL = "https://web1.service.example/rpcnew/api/v1/update_host_info";
        private const string RemoveHostURL = "https://web1.service.example/rpcnew/api/host/remove";
        private const string ConfigureHostURL = "https://web1.service.example/rpcnew/api/config/v1/configureClients";
        private const string CaptureAppErrorsURL = "https://web1.service.example/rpcnew/api/captureAppErrors?";
        // The address GetAllowedHostCout asks the allowed host count of (action 4).
        private const string AuthenticateURL = "https://auth.example/cgi-bin/rpc/v1/Authenticate_new.cgi";
        private const int HTTPTIMEOUT = 30000;

        public string m_proxyName = "";
        public int m_proxyPort = 0;
        public string m_proxyUsername = "";
        public string m_proxyPwd = "";
        /// <summary>Prefix of the User-Agent header; callers append App.Version.</summary>
        public string AGENT = "RemotePC Windows:";
        public string AESKey256 = "AES_256_KEY_PLACEHOLDER";

        private IniFile ini = new IniFile("RPCSettings.ini");

        public ServerCommunicator()
        {
        }

        /// <summary>The window's form of the constructor: every request here reads the settings, not the window.</summary>
        public ServerCommunicator(RemotePCSuit owner)
        {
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
        /// Sends a form body and returns the answer; a refusal or a lost connection comes out as
        /// the WebException (the server's status and error description in its response).
        /// </summary>
        private string Send(string url, string postData, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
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
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Posts a form body; true with the answer in <paramref name="response"/>, or false with
        /// the error text (the server's body for an HTTP error) in <paramref name="error"/>.
        /// </summary>
        private bool Post(string url, string postData, ref string response, ref string error)
        {
            try
            {
                response = Send(url, postData, HTTPTIMEOUT);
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
        /// later calls; 2 = the description is taken; 7 = the account is cancelled; 3 = refused while
        /// the account's host limit is reached (HasMaxHostReached); 0 = refused for any other reason
        /// or no answer. The manual enable passes no token: the viewer's is sent.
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
            string hostToken = string.Empty, proxyTopic = string.Empty, limitMessage = string.Empty;
            int result = ReadEnableAnswer(response, () => HasMaxHostReached(accessToken, userName, hostDesc, ref limitMessage) == 1, ref message, ref hostToken, ref proxyTopic);
            if (result == 1)
            {
                ini.Write("HostAT", hostToken, userName);
                ini.Write("HostId", hostToken, userName);
                ini.Write("HostPT", proxyTopic, userName);
                hostGUID = machineId;
            }
            return result;
        }

        /// <summary>
        /// The result of a host-configuration answer (see CheckIfThisHostCanBeEnabled). A refusal is
        /// the host limit (3) only when <paramref name="isHostLimitReached"/> says so; the paid plan's
        /// rule takes 3 as an enable, so no other refusal may give it.
        /// </summary>
        public static int ReadEnableAnswer(string response, Func<bool> isHostLimitReached, ref string message, ref string hostToken, ref string proxyTopic)
        {
            response = response ?? string.Empty;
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
                    hostToken = (string)result["access_token"];
                    proxyTopic = (string)result["proxy_topic"];
                    return 1;
                }
                if (result != null && result.Type == JTokenType.Object)
                    message = result["message"]?.ToString() ?? message;
            }
            if (response.Contains("A host with this host_description already exists"))
                return 2;
            if (response.Contains("Error: Canceled User"))
                return 7;
            return code != 0 && isHostLimitReached() ? 3 : 0;
        }

        /// <summary>
        /// 1 when the account may not bring another computer online (its host limit is reached),
        /// else 0. It asks what the suite's own checks ask, and enables nothing: the allowed
        /// count comes from the authenticate address (action 4, as GetAllowedHostCout asks it), the
        /// computers counted are the account's others online or in session in the last host list
        /// (GetHostList), and only a "Free User" with account type "1" is limited
        /// (HasMaxHostCountReached).
        /// </summary>
        public int HasMaxHostReached(string accessToken, string userName, string hostDesc, ref string message)
        {
            string hostList = string.Empty, unused1 = string.Empty, unused2 = string.Empty;
            GetHostList(accessToken, userName, string.Empty, ref unused1, ref unused2, ref hostList);
            bool noNetworkFlag = false;
            if (string.IsNullOrEmpty(hostDesc))
                hostDesc = Environment.MachineName;
            string postData = Field("token", accessToken) + "&" + Field("action", "4") + "&" + HttpUtility.UrlEncode("host_description") + "=" + Utilities.ConvertToBase64(hostDesc, ref noNetworkFlag);
            string allowedAnswer = string.Empty;
            Post(AuthenticateURL, postData, ref allowedAnswer, ref message);
            bool reached = IsMaxHostCountReached(ini.Read("PlanType", "General Settings"), ini.Read("Account_type", userName).Trim(), allowedAnswer, hostList, ini.Read("ID", "General Settings").Trim());
            RPCSuiteLog.WriteLogFile("HasMaxHostReached [" + reached + "] allowed answer [" + allowedAnswer + "]");
            return reached ? 1 : 0;
        }

        /// <summary>
        /// The free plan's host limit: a "Free User" with account type "1" has reached it when the
        /// account's other computers online or in session in <paramref name="hostList"/> (status 1
        /// or 2, as GetAllowedHostCout counts them) are as many as it is allowed. The allowed count
        /// is the answer's &amp;NUMHOSTSALLOWED=; an answer that refuses or carries no count leaves
        /// the one computer HasMaxHostCountReached allows such an account.
        /// </summary>
        public static bool IsMaxHostCountReached(string planType, string accountType, string allowedAnswer, string hostList, string selfMachineId)
        {
            if (planType != "Free User" || accountType != "1")
                return false;
            int allowed = 1, count;
            allowedAnswer = allowedAnswer ?? string.Empty;
            int index = allowedAnswer.IndexOf("&NUMHOSTSALLOWED=");
            if (index != -1 && (!allowedAnswer.Contains("ERROR") || allowedAnswer.Contains("ERROR=NO_HOSTS_FOUND"))
                && int.TryParse(allowedAnswer.Substring(index + 17).Trim(), out count))
                allowed = count;
            int active = 0;
            try
            {
                JToken hosts = string.IsNullOrEmpty(hostList) ? null : JObject.Parse(hostList)["host_details"];
                if (hosts != null && hosts.Type == JTokenType.Array)
                    foreach (JToken host in hosts)
                    {
                        string status = ((string)host["host_status"] ?? string.Empty).Trim();
                        if ((status == "1" || status == "2") && ((string)host["machine_id"] ?? string.Empty).Trim() != selfMachineId)
                            active++;
                    }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ IsMaxHostCountReached : " + ex.Message);
            }
            return active >= allowed;
        }

        /// <summary>
        /// The account's last host list, as the broker refresh that follows sign-in wrote it for the
        /// user (the window's websocket refresh or the service, &lt;Base64 of the user name&gt;.rpc in
        /// the data folder); each of the three refs gets it, and the RPCViewer methods read their part.
        /// No login is posted: false when no list has been written yet, and the refresh brings it.
        /// </summary>
        public bool GetHostList(string accessToken, string userName, string password, ref string hostList, ref string changeList, ref string changeListRoomsAndRequests)
        {
            string answer = string.Empty;
            try
            {
                string file = App.dataPath + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName ?? string.Empty)) + ".rpc";
                lock (ObriTo.Common.CommonUtilityFunctions._lockObjectForRPCFileReadAndWrite)
                {
                    if (File.Exists(file))
                        answer = File.ReadAllText(file).Trim();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetHostList : " + ex.Message);
            }
            hostList = changeList = changeListRoomsAndRequests = answer;
            return !string.IsNullOrEmpty(answer);
        }

        /// <summary>
        /// Signs in with the user's credentials and returns the account's answer (its tokens and
        /// host list). A refusal comes out as the WebException, which the login thread reads
        /// (StartLoginThread: parent trial expired or suspended, ip blocked, ...).
        /// </summary>
        public string Login(string accessToken, string userName, string password)
        {
            string machineId = ini.Read("ID", "General Settings");
            string postData = GetAESGCMEncryption(machineId, userName, password, string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty) + "&" + Field("token", accessToken);
            return Send(LoginURL, postData, HTTPTIMEOUT);
        }

        /// <summary>
        /// Single sign-on, in the steps of GalviRio's SingleSignON.StartLogin through GalviRio's
        /// web API: the SSO token for the e-mail (GetSSOToken), the identity provider opened in the
        /// browser with it (SSOIDP), then the sign-in posted with the token (SSOLogin), which waits
        /// up to 120 s while the user signs in there. 1 with the account's answer in
        /// <paramref name="answer"/>; else the login thread's code: -6 trusted device, -8 two-step
        /// set-up, -10 cancelled account, -14 parent trial expired, -12 not an SSO account, -1 no
        /// answer, -4 refused. A
        /// refused sign-in comes out as the WebException, as for the password login.
        /// </summary>
        public int SSOLogin(string machineId, string userName, ref string answer)
        {
            SetupProductTypeMapping urls = SetupProductTypeMapping.GetInstance;
            string encryptedUser;
            string result = string.Empty, httpError = string.Empty;
            bool found;
            using (WEBAPI webApi = new WEBAPI(HTTPTIMEOUT))
            {
                encryptedUser = new CryptLib().encrypt(userName, AESKey256, webApi.GetAESIV256(machineId));
                string query = HttpUtility.UrlEncode(encryptedUser) + "&" + Field("id", machineId) + "&" + Field("os", "1") + "&" + Field("device_name", Environment.MachineName) + urls.AppendProductCode();
                found = webApi.ExecuteGetUrl(urls.GetWebUrl(WebUrlEnum.GetSSOToken), query, ref result, ref httpError, RemotePCMainUI.SubscribeBy.GetSSOToken);
            }
            RPCSuiteLog.WriteLogFile("SSO token [" + found + "][" + httpError + "]");
            if (result.Contains("DISPLAY_TRUSTED_DEVICE_INFO"))
                return -6;
            if (result.Contains("2FA Pref Enabled"))
                return -8;
            if (result == "canceled user")
                return -10;
            if (string.IsNullOrWhiteSpace(result))
            {
                if (string.IsNullOrEmpty(httpError))
                    return -1;
                if (httpError.Contains("Parent account free trail expired"))
                    return -14;
                if (httpError.Contains("NON_SSO_USER"))
                    return -12;
                return -4;
            }
            string token = null;
            try
            {
                JObject json = JObject.Parse(result);
                if (((string)json["status"] ?? string.Empty).ToLower() == "ok" && (int?)json["code"] == 200)
                    token = (string)json.SelectToken("message.ssoToken");
            }
            catch (Exception) { }
            if (!found || string.IsNullOrWhiteSpace(token))
                return -4;
            System.Diagnostics.Process.Start(urls.GetWebUrl(WebUrlEnum.SSOIDP) + token);
            string postData = Field("username", encryptedUser) + "&" + Field("verify_2fa", "0") + "&" + Field("passcode", string.Empty) + "&" + Field("id", machineId) + "&"
                + Field("device_name", Environment.MachineName) + "&" + Field("os", "1") + urls.AppendProductCode();
            answer = Send(urls.GetWebUrl(WebUrlEnum.SSOLogin) + token, postData, 120000);
            return 1;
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
