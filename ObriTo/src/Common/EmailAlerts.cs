/*
 * Sends notices about computer events to a remote email-alert web service as form-encoded HTTP
 * POSTs: added, removed, renamed, disabled, uninstalled, restarted and moved. Each public send
 * method reads an access token and a per-user proxy topic from RPCSettings.ini and builds the
 * body, through EncodeData except in MoveComputer. It routes the request through a local HTTP
 * proxy when the same ini file turns one on, and returns true only when the server answers 200 OK.
 * The response text or the word "Error" comes back through the ref result argument, and failures
 * are logged rather than thrown. CheckIfThereIsLocalProxy fills the proxy fields that
 * PopulateLocalProxy then reads, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections;
using System.Web;

namespace ObriTo.Common
{
    public class EmailAlerts
    {
        /// <summary>
        /// Proxy settings shared by all send methods. CheckIfThereIsLocalProxy writes them through
        /// ref parameters only when the ini file turns the proxy on, so they otherwise keep their
        /// last values for the life of this instance.
        /// </summary>
        public int m_proxyport = 0;
        public string m_proxyname = "";
        public string m_proxyusername = "";
        public string m_proxypassword = "";
        /// <summary>
        /// Prefix for the User-Agent header; each request appends App.Version to it.
        /// </summary>
        public string AGENT = "CalvaBex Windows:";
        /// <summary>
        /// One endpoint per event. Every send method POSTs an application/x-www-form-urlencoded
        /// body to exactly one of these.
        /// </summary>
        public const string AddComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/added";
        public const string RemoveComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/removed";
        public const string RenameComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/renamed";
        public const string DisabledComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/disabled";
        public const string UninstallComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/uninstalled";
        public const string RestartComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/restarted";
        public const string MoveComputerURL = "https://web1.alerts.example/api/emailAlerts/computer/moved";
        /// <summary>
        /// Milliseconds applied to HttpWebRequest.Timeout, so 12000 gives each request 12 seconds.
        /// It is a public field, so callers may change it before sending.
        /// </summary>
        public int HTTPTIMEOUT = 12000;

        public EmailAlerts()
        {
            // This assigns the process-wide ServicePointManager setting rather than adding to it,
            // so it limits every HttpWebRequest in the process to TLS 1.2 from the first
            // construction on.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Posts the token, proxy topic and computer name to the added endpoint. It returns true
        /// with the response body in result on 200 OK. Any other outcome sets result to "Error" and
        /// returns false, so result is overwritten on every path.
        /// </summary>
        public bool AddComputer(string computerName, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                string proxyTopic = GetProxyTopic();

                // Turns a null token into an empty string, so the body still carries a "token="
                // field with no value.
                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = string.Empty;
                // The name is sent exactly as the caller gave it; compare UnistallComputer and
                // RestartComputer, which decode it first.
                strParams = EncodeData(fwdAT, proxyTopic, computerName);


                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(AddComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";

                // The ini file is read again on every call, so proxy changes take effect on the
                // next send without building a new instance.
                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                // ASCII is enough here because HttpUtility.UrlEncode turns every non-ASCII
                // character into %XX escapes, so no byte is lost.
                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be set before GetRequestStream and must equal the number of
                // bytes written, or the request fails.
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                // Closing the request stream finishes the body; GetResponse is called only after
                // that.
                Stream rsRequestStream = httpWebRequest.GetRequestStream();
                rsRequestStream.Write(BYTES, 0, BYTES.Length);
                rsRequestStream.Close();
                // HttpWebRequest throws WebException for error status codes and timeouts, and the
                // catch below handles them. So the else branch is reached only by a response that
                // is not an error but is not 200, such as 204.
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse.GetResponseStream());
                    result = stResponse.ReadToEnd();
                    pResponse.Close();
                    stResponse.Close();
                    status = true;
                }
                else
                {
                    // The caller tells failure apart from success through the return value;
                    // "Error" is only a marker in result.
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error While Sending add Computer email alert.");
                }
            }
            catch (Exception ex)
            {
                // Includes network failures, timeouts, error statuses and a bad proxy port from
                // CheckIfThereIsLocalProxy; all of them end the same way as a non-OK response.
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending addComputer request :  " + ex?.Message);
            }

            return status;
        }

        /// <summary>
        /// Same flow as AddComputer, sent to the removed endpoint with the name as given.
        /// </summary>
        public bool RemoveComputer(string computerName, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                string proxyTopic = GetProxyTopic();

                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = string.Empty;
                strParams = EncodeData(fwdAT, proxyTopic, computerName);

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(RemoveComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";

                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                Stream rsRequestStream = httpWebRequest.GetRequestStream();
                rsRequestStream.Write(BYTES, 0, BYTES.Length);
                rsRequestStream.Close();
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse.GetResponseStream());
                    result = stResponse.ReadToEnd();
                    pResponse.Close();
                    stResponse.Close();
                    status = true;
                }
                else
                {
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error while sending remove computer request");
                }
            }
            catch (Exception ex)
            {
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending remove computer request : " + ex?.Message);
            }

            return status;
        }

        /// <summary>
        /// Like AddComputer, but the body also carries new_computer_name, and the proxy topic comes
        /// from the RenamedHostPT section when that has a value. The status and both names are
        /// logged on success.
        /// </summary>
        public bool RenameComputer(string computerName, string newcomputername, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                // Reads the topic from RenamedHostPT first. Only a null or empty value falls back
                // to the ordinary AT-section topic, and both values are logged so the source can
                // be traced.
                string proxyTopic = GetRenamedViewerProxyTopic();
                RPCSuiteLog.WriteLogFile($"Viewer_pt from host [{proxyTopic}]");
                if (string.IsNullOrEmpty(proxyTopic))
                {
                    proxyTopic = GetProxyTopic();
                    RPCSuiteLog.WriteLogFile($"Viewer_pt from host null, taking viewer pt [{proxyTopic}]");
                }

                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = string.Empty;
                // Passing newcomputername makes EncodeData append the extra field; if it is null
                // or empty the field is left out and the body matches the AddComputer one.
                strParams = EncodeData(fwdAT, proxyTopic, computerName, newcomputername);

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(RenameComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";

                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                // The null-conditional operators here change nothing in practice, because
                // WebRequest.Create has already returned a request whose properties were set
                // above.
                Stream rsRequestStream = httpWebRequest?.GetRequestStream();
                rsRequestStream?.Write(BYTES, 0, BYTES.Length);
                rsRequestStream?.Close();
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest?.GetResponse();

                // Success needs a response with status 200; the response body then becomes result.
                if (pResponse != null && pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse != null ? pResponse.GetResponseStream() : null);
                    result = stResponse != null ? stResponse.ReadToEnd() : null;
                    RPCSuiteLog.WriteLogFile("Computer rename email send status: " + pResponse.StatusCode + " ,old name: " + computerName + ",New name : " + newcomputername);
                    pResponse?.Close();
                    stResponse?.Close();
                    status = true;
                }
                else
                {
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error while sending rename computer request : " + pResponse?.StatusCode);
                }
            }
            catch (WebException webex)
            {
                // WebException covers timeouts, connection failures and HTTP error statuses. This
                // handler and the general one below set the same result and differ only in the log
                // text.
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending rename computer request : Exception  :  " + webex?.Message);
            }
            catch (Exception ex)
            {
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending rename computer request :  " + ex?.Message);
            }

            return status;
        }

        private void HandleResponse(ref string result)
        {
            try
            {
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                javaScriptSerializer.MaxJsonLength = Int32.MaxValue;
                ICollection resultAsICollection = javaScriptSerializer.DeserializeObject(result) as ICollection;
                Object status = new object();
                string statusCode = string.Empty;
                string errorCode = string.Empty;
                if (((Dictionary<string, object>)resultAsICollection).TryGetValue("status", out status))
                {
                    string statusAsString = status.ToString();
                    List<Login2FAuthentication.Error> error = javaScriptSerializer.Deserialize<Login2FAuthentication.RootObject>(result).errors;
                    if (error != null)
                    {
                        string errorMessage = error.FirstOrDefault()?.description;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while parsing the email alert response. Exception : " + ex);
            }
        }

        private void PrintErrorMessage(string sError, string DisplayText)
        {                      
            RPCSuiteLog.WriteLogFile("2FA : RPCSuite : " + sError);
        }

        /// <summary>
        /// Same flow as AddComputer, sent to the disabled endpoint with the name as given.
        /// </summary>
        public bool DisableComputer(string computerName, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                string proxyTopic = GetProxyTopic();
                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = "";
                strParams = EncodeData(fwdAT, proxyTopic, computerName);

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(DisabledComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";

                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                Stream rsRequestStream = httpWebRequest.GetRequestStream();
                rsRequestStream.Write(BYTES, 0, BYTES.Length);
                rsRequestStream.Close();
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse.GetResponseStream());
                    result = stResponse.ReadToEnd();
                    pResponse.Close();
                    stResponse.Close();
                    status = true;
                }
                else
                {
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error while sending diable computer request.");
                }
            }
            catch (Exception ex)
            {
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending disable computer request , Error messgae : " + ex?.Message);
            }
            return status;
        }

        /// <summary>
        /// Same flow as AddComputer, sent to the uninstalled endpoint. The caller's name arrives
        /// Base64-encoded and is decoded before it goes into the body.
        /// </summary>
        public bool UnistallComputer(string computerName, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                string proxyTopic = GetProxyTopic();
                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = string.Empty;
                // Decoding happens inside the try, so a name that fails to decode ends in the
                // catch with result "Error".
                strParams = EncodeData(fwdAT, proxyTopic, Utilities.ConvertFromBase64(computerName,"0"));

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(UninstallComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";
                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                Stream rsRequestStream = httpWebRequest.GetRequestStream();
                rsRequestStream.Write(BYTES, 0, BYTES.Length);
                rsRequestStream.Close();
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse.GetResponseStream());
                    result = stResponse.ReadToEnd();
                    pResponse.Close();
                    stResponse.Close();
                    status = true;
                }
                else
                {
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error while sending unistall computer request.");
                }
            }
            catch (Exception ex)
            {
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending unistall computer request ,Error :  " + ex?.Message);
            }

            return status;
        }

        /// <summary>
        /// Same flow as UnistallComputer, including the Base64 decoding of the name, but sent to
        /// the restarted endpoint.
        /// </summary>
        public bool RestartComputer(string computerName, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                string proxyTopic = GetProxyTopic();
                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = string.Empty;
                // The decoded name, not the encoded one, is what gets URL-encoded into
                // computer_name.
                strParams = EncodeData(fwdAT, proxyTopic, Utilities.ConvertFromBase64(computerName, "0"));

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(RestartComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";
                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                Stream rsRequestStream = httpWebRequest.GetRequestStream();
                rsRequestStream.Write(BYTES, 0, BYTES.Length);
                rsRequestStream.Close();
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse.GetResponseStream());
                    result = stResponse.ReadToEnd();
                    pResponse.Close();
                    stResponse.Close();
                    status = true;
                }
                else
                {
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error while sending restart computer request.");
                }
            }
            catch (Exception ex)
            {
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending restart computer request ,Error :  " + ex?.Message);
            }

            return status;
        }

        /// <summary>
        /// Same request flow as AddComputer, but the body is built here rather than by EncodeData
        /// so it can carry the destination group.
        /// </summary>
        public bool MoveComputer(string computerName, string strDestinationGroup, ref string result)
        {
            bool status = false;
            try
            {
                string accessToken = GetAccessToken();
                string proxyTopic = GetProxyTopic();

                string fwdAT = string.IsNullOrEmpty(accessToken) ? string.Empty : accessToken;
                string strParams = string.Empty;
                // Field order is token, proxy_topic, viewer_pt, moved_to_group, computer_name. For
                // example, group "Sales Team" and name "PC1" end the body with
                // "moved_to_group=Sales+Team&computer_name=PC1".
                strParams = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(fwdAT) + "&" +
                    HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" +
                    HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" + //This is currently same as proxy_topic
                    HttpUtility.UrlEncode("moved_to_group") + "=" + HttpUtility.UrlEncode(strDestinationGroup) + "&" +
                                   HttpUtility.UrlEncode("computer_name") + "=" + HttpUtility.UrlEncode(computerName);

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(MoveComputerURL);
                httpWebRequest.Timeout = HTTPTIMEOUT;
                httpWebRequest.Method = "POST";

                var hasLocalProxy = CheckIfThereIsLocalProxy(ref m_proxyname, ref m_proxyport, ref m_proxyusername, ref m_proxypassword);
                if (hasLocalProxy)
                {
                    PopulateLocalProxy(ref httpWebRequest, m_proxyname, m_proxyport);
                }

                Byte[] BYTES = System.Text.Encoding.ASCII.GetBytes(strParams);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.ContentLength = BYTES.Length;
                httpWebRequest.UserAgent = AGENT + App.Version;
                Stream rsRequestStream = httpWebRequest.GetRequestStream();
                rsRequestStream.Write(BYTES, 0, BYTES.Length);
                rsRequestStream.Close();
                HttpWebResponse pResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (pResponse != null && pResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader stResponse = new StreamReader(pResponse.GetResponseStream());
                    result = stResponse.ReadToEnd();
                    pResponse.Close();
                    stResponse.Close();
                    status = true;
                }
                else
                {
                    result = "Error";
                    RPCSuiteLog.WriteLogFile("Error sending move computer request");
                }
            }
            catch (Exception ex)
            {
                result = "Error";
                RPCSuiteLog.WriteLogFile("Error while sending move computer request :  " + ex?.Message);
            }

            return status;
        }

        /// <summary>
        /// Points the request at the given host and port. It attaches credentials only when the
        /// username field has a value, taking both username and password from the instance fields
        /// rather than from parameters.
        /// </summary>
        private void PopulateLocalProxy(ref HttpWebRequest webRequest, string proxyIp, int poxyPort)
        {
            webRequest.Proxy = new WebProxy(proxyIp, poxyPort);
            // A null or empty username means the proxy is used without authentication.
            if (!string.IsNullOrEmpty(m_proxyusername))
            {
                webRequest.Proxy.Credentials = new NetworkCredential(m_proxyusername, m_proxypassword);
            }
        }

        /// <summary>
        /// Returns true when the LocalProxy section has enableProxy set to "1", and then writes the
        /// proxy host and port into the ref arguments. It writes username and password as well only
        /// when Authentication is "1". When the proxy is off, nothing is written.
        /// </summary>
        private bool CheckIfThereIsLocalProxy(ref string proxyName, ref int proxyPort, ref string proxyUsername, ref string proxyPwd)
        {
            var result = false;
            IniFile myIni = new IniFile("RPCSettings.ini");
            if (myIni != null)
            {
                // Only the exact string "1" counts as on; any other value, such as "true", leaves
                // the proxy off.
                if (myIni.Read("enableProxy", "LocalProxy").Equals("1"))
                {
                    proxyName = myIni.Read("IPAddress", "LocalProxy");
                    string strPort = myIni.Read("ProxyPort", "LocalProxy");
                    // int.Parse throws on an empty or non-numeric port. This method does not catch
                    // that, so the exception reaches the calling send method's catch, and the send
                    // fails with result "Error".
                    proxyPort = int.Parse(strPort);
                    // When Authentication is not "1", the username and password fields keep
                    // whatever they held before, and PopulateLocalProxy uses that username to
                    // decide on credentials.
                    if (myIni.Read("Authentication", "LocalProxy").Equals("1"))
                    {
                        proxyUsername = myIni.Read("ProxyUsername", "LocalProxy");
                        proxyPwd = myIni.Read("ProxyPassword", "LocalProxy");
                    }
                    // Host and port are taken as read; an empty IPAddress value is still reported
                    // as a proxy being present.
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the ViewerAT key from the AT section of RPCSettings.ini. If reading throws, it
        /// logs the error and returns the empty string it started with.
        /// </summary>
        private string GetAccessToken()
        {
            string accessToken = string.Empty;
            try
            {
                IniFile myIni = new IniFile("RPCSettings.ini");
                accessToken = myIni.Read("ViewerAT", "AT");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while getting access token ,Error : " + ex);
            }
            return accessToken;
        }

        /// <summary>
        /// Finds the topic for the current user in two steps: it first reads the user name from the
        /// DesktopIconClick section, then uses that name as the key in the AT section.
        /// </summary>
        private string GetProxyTopic()
        {
            string yrProxyTopic = string.Empty;
            try
            {
                IniFile myIni = new IniFile("RPCSettings.ini");

                string strUser = myIni?.Read("Username", "DesktopIconClick");
                // The user name becomes a key name, so each user listed in the AT section has a
                // topic of their own.
                yrProxyTopic = myIni?.Read(strUser, "AT");
            }
            catch (Exception ex)
            {
                // Any failure while reading is logged, and the empty string is returned so the
                // send still goes ahead.
                RPCSuiteLog.WriteLogFile("Error while getting the proxy topic ,Error : " + ex?.Message);
            }
            return yrProxyTopic;
        }

        /// <summary>
        /// Same two-step lookup as GetProxyTopic, but against the RenamedHostPT section.
        /// RenameComputer uses it and falls back to the AT-section topic when it yields nothing.
        /// </summary>
        private string GetRenamedViewerProxyTopic()
        {
            string renamedYrProxyTopic = string.Empty;
            try
            {
                IniFile myIni = new IniFile("RPCSettings.ini");
                string strUser = myIni?.Read("Username", "DesktopIconClick");
                renamedYrProxyTopic = myIni?.Read(strUser, "RenamedHostPT");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Error while getting the RenamedHostPT  ,Error : " + ex?.Message);
            }

            return renamedYrProxyTopic;
        }

        /// <summary>
        /// Builds the form body shared by all send methods except MoveComputer. proxyTopic fills
        /// both proxy_topic and viewer_pt. For example, token "ab c", topic "t1" and name "PC#1"
        /// give "token=ab+c&amp;proxy_topic=t1&amp;viewer_pt=t1&amp;computer_name=PC%231".
        /// </summary>
        private string EncodeData(string accessToken, string proxyTopic, string computerName, string newcomputername = null)
        {
            string strParams = string.Empty;
            try
            {
                // HttpUtility.UrlEncode returns null for a null input, and concatenating null adds
                // nothing, so a missing value becomes an empty field such as "proxy_topic=".
                strParams = strParams +
                               HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(accessToken) + "&" +
                               HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" +
                               HttpUtility.UrlEncode("viewer_pt") + "=" + HttpUtility.UrlEncode(proxyTopic) + "&" + //This is currently same as proxy_topic
                               HttpUtility.UrlEncode("computer_name") + "=" + HttpUtility.UrlEncode(computerName);

                // With "New PC" as the new name, "&new_computer_name=New+PC" is appended; a null
                // or empty new name adds nothing.
                if (!string.IsNullOrEmpty(newcomputername))
                {
                    strParams = strParams + "&" + HttpUtility.UrlEncode("new_computer_name") + "=" + HttpUtility.UrlEncode(newcomputername);
                }
            }
            catch (Exception ex)
            {
                // On failure, whatever was built so far, possibly an empty string, is returned and
                // sent as the body.
                RPCSuiteLog.WriteLogFile("Error while formating the encode data , Error : " + ex?.Message);
            }

            return strParams;
        }
    }
}
