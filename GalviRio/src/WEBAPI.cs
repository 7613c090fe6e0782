/*
 * Sends HTTP POST and GET requests built from settings in the INI configuration singleton, and
 * turns failed calls into user-facing message strings. ExecutePostURL and ExecuteGetUrl set
 * process-wide TLS and certificate-callback options, while all three Execute methods attach proxy
 * credentials from GetProxyCredentials, return the body through a ref string and report success as
 * a bool. A WebException goes to ParseWebException, which reads the server's JSON status and first
 * error description and passes them to the Forbidden, Unauthorized, BadRequest or
 * InternalServerError mapper, whose wording depends on the caller's SubscribeBy value. When
 * automated local-proxy mode is on and a proxy answers 407, the Execute methods clear the stored
 * proxy credentials, show the proxy dialog and retry once. GetPostData builds the form-encoded
 * login and registration body, encrypting the username, and the password unless the caller is an
 * SSO user, with an IV from GetAESIV256.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Web;
using System.Net.Security;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;
using GalviRio.Properties;

namespace GalviRio
{
    /// <summary>
    /// Include all web api execution methods
    /// </summary>  
    public class WEBAPI : IDisposable
    {
        /// <summary>
        /// Prefix of the User-Agent header; each request joins it directly to the ProductVersion
        /// config value with no separator, so a missing version leaves only the prefix.
        /// </summary>
        string AGENT = "RemotePC Windows:";

        /// <summary>
        /// Set http get/post request time out 
        /// </summary>
        public int HTTPTimeOut = 12000;
        /// <summary>
        /// The constructor always assigns the timeout, so the 12000 initializer above is replaced
        /// on every construction; new WEBAPI() gives 30000 ms, which HttpWebRequest.Timeout reads
        /// as milliseconds.
        /// </summary>
        public WEBAPI(int timeout = 30000)
        {
            HTTPTimeOut = timeout;
        }

        /// <summary>
        /// Records whether Dispose has already run, so repeated calls from Dispose() and the
        /// finalizer do nothing after the first.
        /// </summary>
        bool disposedValue = false;
        /// <summary>
        /// The finalizer runs only if Dispose() was never called, because Dispose() suppresses
        /// finalization.
        /// </summary>
        ~WEBAPI()
        {
            Dispose(false);
        }

        /// <summary>
        /// Standard dispose pattern: disposing is true from Dispose() and false from the finalizer,
        /// and the body only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        /// <summary>
        /// Public entry of the dispose pattern, meant for use with a using block or an explicit
        /// call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Prevent GC Collect since we have already disposed of these objects
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Perform POST web request
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public bool ExecutePostURL(string url, string postData, ref string response, ref string webAPIException, bool bchecklocalproxy = false, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            // Counts proxy-authentication retries; the dialog is offered only while this is 0, so
            // a call makes at most two attempts.
            int iRetryGetAPI = 0;
            bool bWebRequestSuccessful = false;
            // The loop repeats only through the continue in the 407 handler; every other path
            // returns or reaches the break after a successful read.
            while (true)
            {
                // Reset at the start of each attempt so a retried request does not inherit a
                // result from the one before it.
                bWebRequestSuccessful = false;
                try
                {
                    // ServicePointManager is static, so this restricts the whole process to TLS
                    // 1.2, not just this request, and it must be set before the request is
                    // created.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    // Requests made for SendErrorReport always clear the callback, so .NET's
                    // default certificate validation applies to them whatever the "cv" setting
                    // says.
                    if (subscribeBy != RemotePCMainUI.SubscribeBy.SendErrorReport)
                    {
                        var ignoreCert = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
                        // An empty or "1" value of "cv" installs
                        // CommonMethods.ValidateServerCertificate; any other value, for example
                        // "0", clears the callback and leaves default validation.
                        if (string.IsNullOrEmpty(ignoreCert) || ignoreCert == "1")
                        {
                            ServicePointManager.ServerCertificateValidationCallback = CommonMethods.ValidateServerCertificate;
                        }
                        else
                        {
                            ServicePointManager.ServerCertificateValidationCallback = null;
                        }
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    }

                    // A malformed url makes Create throw a non-WebException, which the general
                    // catch below logs before returning false.
                    HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);
                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "POST";

                    // The system's proxy object is kept and only its credentials are replaced, so
                    // the proxy address still comes from the system settings.
                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty, Proxy_password = string.Empty;
                        // When neither automated mode nor proxy type 1 or 2 applies, both strings
                        // stay empty and an empty NetworkCredential is attached.
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        var proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }


                    // Only the URL is logged, not the post data, which can hold encrypted login
                    // fields.
                    Log.WriteLogFile("url [" + url + "]");
                    // ContentLength must be the UTF-8 byte count, not the character count; for
                    // example "a=é" has 3 characters but 4 bytes.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                    // Read on every attempt, so a version change in the config takes effect on the
                    // next request.
                    string strProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");

                    urlRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
                    urlRequest.ContentLength = bytes.Length;
                    urlRequest.UserAgent = AGENT + strProductVersion;

                    // One CancellationTokenSource on the main UI singleton is shared by all
                    // requests; it is created lazily if it does not exist yet.
                    if (RemotePCMainUI.GetInstance.cancellationTokenSource == null)
                    {
                        RemotePCMainUI.GetInstance.cancellationTokenSource = new CancellationTokenSource();
                    }

                    // Cancelling the shared source aborts this request, and the pending stream or
                    // response call then throws a WebException handled below; if the token is
                    // already cancelled, Register runs the abort at once.
                    RemotePCMainUI.GetInstance.cancellationTokenSource.Token.Register(() =>
                    {
                        urlRequest.Abort();
                    });

                    // Headers, including ContentLength, are fixed once the request stream is
                    // opened, so they are all set above before the body is written.
                    Stream dataStream = urlRequest.GetRequestStream();
                    dataStream.Write(bytes, 0, bytes.Length);
                    dataStream.Close();

                    // GetResponse throws a WebException for 4xx and 5xx statuses, so the else
                    // branch below covers other non-200 answers such as 204 No Content.
                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null && urlResponse.StatusCode == HttpStatusCode.OK)
                        {
                            bWebRequestSuccessful = true;
                            // The whole body is read into the ref response; success is flagged
                            // before the read, so a failure while reading returns true from the
                            // general catch.
                            StreamReader sReader = new StreamReader(urlResponse.GetResponseStream());
                            response = sReader.ReadToEnd();
                            urlResponse.Close();
                            sReader.Close();
                        }
                        else
                        {
                            // A non-200 answer that did not throw puts the generic connection
                            // message into response, not into webAPIException, and returns false.
                            response = strings.String_UnableConnectRemotePCServerTry;
                            return false;
                        }
                    }
                }
                catch (WebException wex)
                {
                    if (wex != null)
                    {
                        // Read before the status check because the 407 handling below depends on
                        // whether automated local-proxy mode is on.
                        var is_LocalProxy_Automated = ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings");
                        HttpWebResponse response1 = wex.Response as HttpWebResponse;
                        // Only a 407 from a proxy gets this special handling; any other
                        // WebException is mapped by ParseWebException in the else branch.
                        if (response1 != null && response1.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            if (is_LocalProxy_Automated == "1")
                            {
                                // First 407 of this call: stored credentials are cleared and the
                                // user is asked for new ones.
                                if (iRetryGetAPI < 1)
                                {
                                    //get proxy username and password from user as we earlier store wrong values
                                    ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                    ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                    // A true result retries through continue, and the next attempt
                                    // reads the proxy credentials again through
                                    // GetProxyCredentials.
                                    if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                    {
                                        iRetryGetAPI++;
                                        //We need to set this again since above function sets the mouse cursor to default after launching proxyauthorizationdialog window 
                                        Application.Current?.Dispatcher.Invoke(new Action(() => { Mouse.OverrideCursor = Cursors.Wait; }));
                                        continue;
                                    }
                                    else
                                    {
                                        // When the user declines, the proxy type is cleared and
                                        // webAPIException keeps whatever value the caller passed
                                        // in.
                                        ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                        Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so post api failed");
                                    }
                                }
                                else
                                {
                                    // A second 407 after a retry means the newly entered
                                    // credentials were also rejected, so the loop stops with this
                                    // message.
                                    webAPIException = strings.Strings_WrongProxyCredentials;
                                }
                            }
                            else
                            {
                                // This branch is reached only after the outer check matched a 407,
                                // so the literal proxy text becomes the result when automated mode
                                // is off.
                                HttpWebResponse response2 = wex.Response as HttpWebResponse;
                                if (response2 != null && response2.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                                {
                                    webAPIException = "Proxy Authentication Required";
                                }
                                else
                                {
                                    webAPIException = ParseWebException(wex, subscribeBy);
                                }
                            }
                        }
                        else
                        {
                            webAPIException = ParseWebException(wex, subscribeBy);
                        }
                        // For example, a connection failure whose message ParseWebException
                        // returns unchanged matches here; the whole Proxy Settings section is then
                        // deleted and the text is replaced with the product-named message.
                        if (!string.IsNullOrEmpty(webAPIException) && webAPIException.Contains("Unable to connect to the remote server"))
                        {
                            //This is to handle the very rare case of the ISP blocking the server and instead connecting to some other server. In this case we will delete the proxy section and ask the user to change to 
                            //different network and try again.
                            ConfigurationIniFile.GetInstance.DeleteSection("Proxy Settings");
                            webAPIException = string.Format(strings.String_UnableToConnectRPCServer, ProductInfo.Name);
                        }
                        Log.WriteLogFile("webAPIException @ ExecutePostURL " + webAPIException);
                    }
                    // Every WebException path returns false after logging, including the
                    // declined-dialog path.
                    return false;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ ExecutePostURL " + ex.ToString());
                    // True only if the exception came after the 200 check, for example while
                    // reading the body; response may then be unchanged.
                    return bWebRequestSuccessful;
                }
                // Reached only after a 200 response has been read, which ends the retry loop.
                break;
            }

            return bWebRequestSuccessful;
        }

        /// <summary>
        /// Perform GET web request
        /// </summary>
        /// <param name="sUrl"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public bool ExecuteGetUrl(string sUrl, string postData, ref string response, ref string webAPIExecption, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            // Same retry budget as the POST method: at most one proxy dialog and one extra
            // attempt.
            int iRetryGetAPI = 0;
            bool bWebRequestSuccessful = false;
            while (true)
            {
                bWebRequestSuccessful = false;
                try
                {
                    // Same process-wide TLS and certificate-callback setup as ExecutePostURL,
                    // keyed on the same "cv" value and SendErrorReport rule.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    if (subscribeBy != RemotePCMainUI.SubscribeBy.SendErrorReport)
                    {
                        var ignoreCert = ConfigurationIniFile.GetInstance.Read("cv", "General Settings");
                        if (string.IsNullOrEmpty(ignoreCert) || ignoreCert == "1")
                        {
                            ServicePointManager.ServerCertificateValidationCallback = CommonMethods.ValidateServerCertificate;
                        }
                        else
                        {
                            ServicePointManager.ServerCertificateValidationCallback = null;
                        }
                    }
                    else
                    {
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    }

                    HttpWebRequest urlRequest = null;
                    // postData is appended as a query string as is, so the caller must have
                    // encoded it already; an empty value sends sUrl unchanged.
                    if (!string.IsNullOrEmpty(postData))
                    {
                        urlRequest = (HttpWebRequest)WebRequest.Create(sUrl + "?" + postData);
                    }
                    else
                    {
                        urlRequest = (HttpWebRequest)WebRequest.Create(sUrl);
                    }
                    // The version is read before the request options are set; as in POST, an empty
                    // value leaves the User-Agent as only the prefix.
                    string strProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "GET";
                    urlRequest.ContentType = "application/x-www-form-urlencoded";

                    urlRequest.UserAgent = AGENT + strProductVersion;

                    // Proxy credentials are attached the same way as in ExecutePostURL, with the
                    // address still taken from the system proxy.
                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty, Proxy_password = string.Empty;
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        var proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }

                    // Holds the raw body so it can be matched against known server texts before it
                    // is copied into response.
                    string sResponse = string.Empty;

                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null || urlResponse.StatusCode == HttpStatusCode.OK)
                        {
                            StreamReader sReader = new StreamReader(urlResponse.GetResponseStream());
                            sResponse = sReader.ReadToEnd();

                            // An empty body sets neither response nor the flag, so the method
                            // returns false with response unchanged.
                            if (!string.IsNullOrEmpty(sResponse))
                            {
                                // Some server text answers are turned into fixed values and return
                                // false even on HTTP 200, so callers must check response as well
                                // as the bool, for example "SUCCESS" with a false result.
                                if (sResponse.Contains("Error: No such Active Token Found")
                                    || sResponse.Contains(strings.Strings_NoTokenFound))
                                {
                                    response = strings.Strings_NoTokenFound;
                                    return false;
                                }
                                else if (sResponse == "Success: Token Authenticated")
                                {
                                    response = "SUCCESS";
                                    return false;
                                }
                                else if (sResponse == "Error: Canceled User")
                                {
                                    // A cancelled account comes back as the lowercase text
                                    // "canceled user" with a false result.
                                    response = "canceled user";
                                    return false;
                                }
                                else
                                {
                                    // Any other non-empty body is passed through as is and counts
                                    // as success.
                                    response = sResponse;
                                    bWebRequestSuccessful = true;
                                }
                            }
                        }
                        else
                        {
                            response = strings.String_UnableConnectRemotePCServerTry;
                            return false;
                        }
                    }
                }
                catch (WebException wex)
                {
                    if (wex != null)
                    {
                        // Unlike POST, the automated-mode flag is checked before the status, so in
                        // automated mode any non-407 error goes to ParseWebException.
                        if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
                        {
                            HttpWebResponse response1 = wex.Response as HttpWebResponse;
                            if (response1 != null && response1.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                // First 407 in automated mode: clear the stored credentials, show
                                // the dialog and retry once, as in ExecutePostURL.
                                if (iRetryGetAPI < 1)
                                {
                                    //get proxy username and password from user as we earlier store wrong values
                                    ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                    ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                    if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                    {
                                        iRetryGetAPI++;
                                        //We need to set this again since above function sets the mouse cursor to default after launching proxyauthorizationdialog window 
                                        Application.Current?.Dispatcher.Invoke(new Action(() => { Mouse.OverrideCursor = Cursors.Wait; }));
                                        continue;
                                    }
                                    else
                                    {
                                        // When the user declines, the proxy type is cleared and
                                        // webAPIExecption keeps the caller's value.
                                        ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                        Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so get api failed");
                                    }
                                }
                                else
                                {
                                    webAPIExecption = strings.Strings_WrongProxyCredentials;
                                }

                            }
                            else
                            {
                                webAPIExecption = ParseWebException(wex, subscribeBy);
                            }
                        }
                        else
                        {
                            // Outside automated mode a 407 gives the literal text and is not
                            // parsed, since no dialog or retry is offered.
                            HttpWebResponse response2 = wex.Response as HttpWebResponse;
                            if (response2 != null && response2.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                webAPIExecption = "Proxy Authentication Required";
                            }
                            else
                            {
                                webAPIExecption = ParseWebException(wex, subscribeBy);
                            }
                        }
                    }
                    // The success flag is set only after the body has been read, so a WebException
                    // leaves it false here.
                    return bWebRequestSuccessful;
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ ExecuteGetUrl " + ex.ToString());
                    return bWebRequestSuccessful;
                }
                break;
            }

            return bWebRequestSuccessful;
        }

        /// <summary>
        /// Perform GET web request without url encoded
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool ExecuteGetURLWithoutURLEncoded(string url, ref string result, ref string webAPIExecption, RemotePCMainUI.SubscribeBy subscribeBy = RemotePCMainUI.SubscribeBy.Deafult)
        {
            // One retry is allowed here as well; bResult starts true and is set false on every
            // failure path.
            int iRetryGetAPI = 0;
            bool bResult = true;
            while (true)
            {
                bResult = true;

                try
                {
                    // This method sets neither TLS nor the certificate callback, so it uses
                    // whatever process-wide ServicePointManager values the last call to the other
                    // two methods left.
                    string strProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");

                    HttpWebRequest urlRequest = (HttpWebRequest)WebRequest.Create(url);
                    urlRequest.Timeout = HTTPTimeOut;
                    urlRequest.Method = "GET";
                    urlRequest.UserAgent = AGENT + strProductVersion;

                    // Proxy credentials are attached exactly as in the other Execute methods.
                    if (CommonMethods.GetInstance.IsProxyEnabled())
                    {
                        string Proxy_Uname = string.Empty, Proxy_password = string.Empty;
                        GetProxyCredentials(ref Proxy_Uname, ref Proxy_password);
                        var proxy = urlRequest.Proxy;
                        proxy.Credentials = new NetworkCredential(Proxy_Uname, Proxy_password);
                        urlRequest.Proxy = proxy;
                    }

                    using (HttpWebResponse urlResponse = (HttpWebResponse)urlRequest.GetResponse())
                    {
                        if (urlResponse != null)
                        {
                            // Success needs a JSON body, so the content type is checked before
                            // anything is read.
                            var responsetype = urlResponse.ContentType.ToString();
                            bool isJson = false;
                            // Both spellings are accepted, so "application/json; charset=utf-8"
                            // and a value written with spaces around the slash both count as JSON.
                            if ((responsetype.Contains("application / json")) || (responsetype.Contains("application/json")))
                            {
                                isJson = true;
                            }

                            // Both conditions must hold; for example a 200 answer with text/html
                            // logs its status description and returns false without touching
                            // result.
                            if (urlResponse.StatusCode == HttpStatusCode.OK && isJson)
                            {
                                StreamReader sReader = new StreamReader(urlResponse.GetResponseStream());
                                result = sReader.ReadToEnd();
                                urlResponse.Close();
                                sReader.Close();
                                bResult = true;
                            }
                            else
                            {
                                Log.WriteLogFile(" urlResponse.StatusDescription [" + urlResponse.StatusDescription + "]");
                                bResult = false;
                            }
                        }
                        else
                        {
                            Log.WriteLogFile(url + " urlResponse is Empty urlResponse= [" + urlResponse + "]");
                            bResult = false;
                        }
                    }
                }
                catch (WebException wex)
                {
                    // In this method the 407 retry exists only in automated mode; otherwise every
                    // WebException, 407 included, is mapped by ParseWebException.
                    if (wex != null)
                    {
                        if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1")
                        {
                            HttpWebResponse response = wex.Response as HttpWebResponse;
                            if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                // First 407 in automated mode: clear the stored credentials, show
                                // the dialog and retry once, as in the other Execute methods.
                                if (iRetryGetAPI < 1)
                                {
                                    //get proxy username and password from user as we earlier store wrong values
                                    ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                                    ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");
                                    if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                                    {
                                        iRetryGetAPI++;
                                        //We need to set this again since above function sets the mouse cursor to default after launching proxyauthorizationdialog window 
                                        Application.Current?.Dispatcher.Invoke(new Action(() => { Mouse.OverrideCursor = Cursors.Wait; }));
                                        continue;
                                    }
                                    else
                                    {
                                        // Declining clears the proxy type, and the method then
                                        // returns false with webAPIExecption unchanged.
                                        ConfigurationIniFile.GetInstance.Write("proxytype", "", "Proxy Settings");
                                        Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so get api without encode failed");
                                    }
                                }
                                else
                                {
                                    webAPIExecption = strings.Strings_WrongProxyCredentials;
                                }

                            }
                            else
                            {
                                webAPIExecption = ParseWebException(wex, subscribeBy);
                            }
                        }
                        else
                        {
                            webAPIExecption = ParseWebException(wex, subscribeBy);
                        }
                    }
                    // All WebException paths return false; only the dialog path above loops again.
                    return false;
                }
                catch (Exception ex)
                {
                    // Unlike the other Execute methods, only the message is logged, and control
                    // leaves through the break with a false result.
                    bResult = false;
                    Log.WriteLogFile("Execption @ ExecuteGetURL " + ex.Message);
                }
                break;
            }
            return bResult;
        }
        /// <summary>
        /// Setting proxy credentials prior to web api call.
        /// </summary>
        /// <param name="Proxy_Uname"></param>
        /// <param name="Proxy_password"></param>
        private void GetProxyCredentials(ref string Proxy_Uname, ref string Proxy_password)
        {
            // In automated local-proxy mode the stored username and password are always used.
            var is_LocalProxy_Automated = ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings");
            if (is_LocalProxy_Automated == "1")
            {
                Proxy_Uname = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                Proxy_password = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
            }
            else
            {
                // Otherwise credentials are read only for proxy type "1" or "2"; any other value
                // leaves the caller's strings as they were, usually empty.
                var proxy_type = ConfigurationIniFile.GetInstance.Read("proxytype", "Proxy Settings");
                if (proxy_type == "1" || proxy_type == "2")
                {
                    Proxy_Uname = ConfigurationIniFile.GetInstance.Read("username", "Proxy Settings");
                    Proxy_password = ConfigurationIniFile.GetInstance.Read("password", "Proxy Settings");
                }
            }
        }
        /// <summary>
        ///  To Parse the error msg returned from remotepc server
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="subscribeBy"></param>
        /// <returns></returns>
        public string ParseWebException(WebException ex, RemotePCMainUI.SubscribeBy subscribeBy)
        {
            // Returns an empty string when nothing matches or when a mapper throws; any exception
            // is logged by the outer catch.
            string webAPIException = string.Empty;
            try
            {
                string errorKey = string.Empty, sErrorType = string.Empty;
                Stream dataStream = null;
                StreamReader reader = null;
                const string sOperationTimedOut = "The operation has timed out";
                const string sRemoteServerReturned404NotFound = "The remote server returned an error: (404) Not Found.";

                // Timeouts are found by status first, then by the exact message text, and both map
                // to the same key.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    errorKey = sOperationTimedOut;
                }
                else if (ex.Message.ToString().Equals(sOperationTimedOut, StringComparison.OrdinalIgnoreCase))
                {
                    errorKey = sOperationTimedOut;
                }
                else if (ex.Message.ToString().Equals(sRemoteServerReturned404NotFound, StringComparison.OrdinalIgnoreCase))
                {
                    errorKey = sRemoteServerReturned404NotFound;
                }
                else
                {
                    // Only exceptions that carry an HTTP response reach the JSON parsing; others
                    // use the message, or the whole exception text when there is no message.
                    if (ex.Response != null)
                    {
                        // Returns the empty string at once when the response's text is blank.
                        if (string.IsNullOrWhiteSpace(ex.Response.ToString()))
                        {
                            return webAPIException;
                        }
                        using (dataStream = ex.Response.GetResponseStream())
                        {
                            using (reader = new StreamReader(dataStream))
                            {
                                // The raw error body is logged before parsing so that failed
                                // parses can still be diagnosed.
                                var s = reader.ReadToEnd();
                                Log.WriteLogFile("PWE [" + s + "]");

                                try
                                {
                                    // MaxJsonLength is raised to int.MaxValue so that large error
                                    // bodies do not fail the deserializer's default size limit.
                                    JavaScriptSerializer js = new JavaScriptSerializer();
                                    js.MaxJsonLength = int.MaxValue;
                                    // A JSON object comes back as a Dictionary; a top-level array
                                    // comes back as an object array, the cast below then throws,
                                    // and the raw body is returned, as it is for non-JSON text.
                                    var objText = js.DeserializeObject(s) as System.Collections.ICollection;
                                    object val = new object();
                                    // Without a "status" key errorKey stays empty and the switch
                                    // returns an empty string.
                                    if (objText != null && ((Dictionary<string, object>)objText).TryGetValue("status", out val))
                                    {
                                        if (val != null)
                                        {
                                            errorKey = val.ToString();
                                            // Example:
                                            // {"status":"FORBIDDEN","errors":[{"description":"IP
                                            // Blocked"}]} gives errorKey "FORBIDDEN" and
                                            // sErrorType "IP Blocked"; an empty errors list gives
                                            // a null description, and a missing list throws into
                                            // the catch below.
                                            WebExceptionResponse exceptionResponse = js.Deserialize<WebExceptionResponse>(s);
                                            sErrorType = exceptionResponse.errors.FirstOrDefault()?.description;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any parse failure returns the raw body as the message,
                                    // skipping the status switch.
                                    webAPIException = s;
                                    return webAPIException;
                                }
                            }
                        }
                    }
                    else if (ex.Message != null)
                    {
                        // Used for exceptions without a response, such as connection failures, so
                        // their .NET message becomes both key and result.
                        errorKey = ex.Message.ToString();
                    }
                    else
                    {
                        errorKey = ex.ToString();
                    }
                }
                // Lowercased with the invariant culture, so a status such as "BAD_REQUEST" matches
                // "bad_request" in every locale.
                switch (errorKey.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "forbidden":
                        // The mapper gets the caller's SubscribeBy value, so the same server error
                        // can give different text to different screens.
                        webAPIException = ParseForbiddenException(subscribeBy, sErrorType);
                        break;
                    case "unauthorized":
                        webAPIException = ParseUnAuthorizedException(subscribeBy, sErrorType);
                        break;
                    case "bad_request":
                        webAPIException = ParseBadRequestException(subscribeBy, sErrorType);
                        break;
                    case "internal_server_error":
                        webAPIException = ParseInternalServerErrorException(subscribeBy, sErrorType);
                        break;
                    // Matches the lowercased timeout constant and replaces it with the localized
                    // timeout message.
                    case "the operation has timed out":
                        webAPIException = strings.String_OperationTimedOut;
                        break;
                    default:
                        // Unknown keys are returned as they are, for example a 404 message or
                        // another server status string.
                        webAPIException = errorKey;
                        break;
                }
            }
            catch (Exception ex1)
            {
                // Exceptions from the mappers, such as a null description, end here and leave the
                // result empty.
                Log.WriteLogFile("Exception at ParseWebException " + ex1.ToString());
            }
            return webAPIException;

        }
        /// <summary>
        ///   To parse 403 Forbidden exception
        /// </summary>
        /// <param name="subscribeBy"></param>
        /// <param name="sErrorType"></param>
        /// <returns></returns>
        public string ParseForbiddenException(RemotePCMainUI.SubscribeBy subscribeBy, string sErrorType)
        {
            // AttendedAccess and TwoFAGoogleAuthenticator callers always get an empty string for a
            // 403.
            string webAPIException = string.Empty;
            if (subscribeBy != RemotePCMainUI.SubscribeBy.AttendedAccess && subscribeBy != RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator)
            {
                // The IP-blocked check ignores case, but "Invalid login attempts" must match
                // exactly; a null description throws here and is caught by ParseWebException.
                if (sErrorType.ToLower() == "ip blocked")
                {
                    // On a configured machine an IP block is only logged and the result stays
                    // empty, so no logout is triggered.
                    if (RemotePCMainUI.GetInstance.IsMachineConfigured())
                    {
                        Log.WriteLogFile("Ignoring IP blocked, since Machine is in configured state - SC-DH");
                    }
                    else
                    {
                        webAPIException = "ip blocked";
                        // Both flags are written into a section named by the Username value read
                        // from the DesktopIconClick section.
                        ConfigurationIniFile.GetInstance.Write("LogoutRequired", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        ConfigurationIniFile.GetInstance.Write("ipblocked", "1", ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick"));
                        Log.WriteLogFile("Logoutforipblocked event set @ DHIJ");
                    }
                }
                else if (sErrorType == "Invalid login attempts")
                {
                    webAPIException = strings.String_TooManyFailedAttempt;
                }
                else
                {
                    webAPIException = sErrorType;
                }
            }
            return webAPIException;
        }
        /// <summary>
        ///    To parse 401 UnAuthorized exception
        /// </summary>
        /// <param name="calledBy"></param>
        /// <param name="sErrorType"></param>
        /// <returns></returns>
        public string ParseUnAuthorizedException(RemotePCMainUI.SubscribeBy calledBy, string sErrorType)
        {
            // The text for a 401 is chosen by the caller's SubscribeBy value; AttendedAccess and
            // TwoFAGoogleAuthenticator get an empty string.
            string webAPIException = string.Empty;

            switch (calledBy)
            {
                case RemotePCMainUI.SubscribeBy.Login:
                case RemotePCMainUI.SubscribeBy.DeleteHost:
                case RemotePCMainUI.SubscribeBy.GroupAPI:
                    // The token check uses Contains and the other checks use exact equality; a
                    // null description throws and is caught by ParseWebException.
                    if (sErrorType.Contains("Error: No such Active Token Found") || sErrorType.Contains(strings.Strings_NoTokenFound))
                    {
                        webAPIException = strings.Strings_NoTokenFound;
                    }
                    else if (sErrorType == "Success: Token Authenticated")
                    {
                        webAPIException = strings.String_SUCCESS;
                    }
                    else if (sErrorType == "Error: Canceled User")
                    {
                        webAPIException = strings.String_canceled_user;
                        // Besides returning the message, a cancelled account starts the
                        // cancel-notification handler on a new thread, stored in the
                        // CancelledAccountThread slot.
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.HandleAccountCancelNotification, ref RemotePCMainUI.GetInstance.objListOfThreads.CancelledAccountThread);
                    }
                    else if (sErrorType == "Invalid username or password")
                    {
                        webAPIException = strings.String_Entervalidusernameorpassword;
                    }
                    else
                    {
                        webAPIException = sErrorType;
                    }
                    break;
                case RemotePCMainUI.SubscribeBy.MoveOperation:
                    if (sErrorType.Contains("Error: No such Active Token Found") || sErrorType.Contains(strings.Strings_NoTokenFound))
                    {
                        webAPIException = strings.Strings_NoTokenFound;
                    }
                    else if (sErrorType == "Error: Valid token not found")
                    {
                        // An invalid token during a move asks the user to log in again instead of
                        // showing the server text.
                        webAPIException = strings.String_PleaseReloginTry;
                    }
                    else
                    {
                        webAPIException = sErrorType;
                    }
                    break;
                case RemotePCMainUI.SubscribeBy.HostConfigure:
                    // HostConfigure never passes server text through: a cancelled account gives
                    // its own message and anything else gives "UNAUTHORIZED".
                    if (sErrorType == "Error: Canceled User" || sErrorType.Contains("Canceled User"))
                    {
                        webAPIException = strings.String_canceled_user;
                    }
                    else
                    {
                        webAPIException = "UNAUTHORIZED";
                    }
                    break;
                case RemotePCMainUI.SubscribeBy.VideoChat:
                case RemotePCMainUI.SubscribeBy.Comments:
                    // The same as the Login group except that wrong credentials give the
                    // email-and-password message instead.
                    if (sErrorType.Contains("Error: No such Active Token Found") || sErrorType.Contains(strings.Strings_NoTokenFound))
                    {
                        webAPIException = strings.Strings_NoTokenFound;
                    }
                    else if (sErrorType == "Error: Canceled User")
                    {
                        webAPIException = strings.String_canceled_user;
                        ThreadFunctions.CreateThread(RemotePCMainUI.GetInstance.HandleAccountCancelNotification, ref RemotePCMainUI.GetInstance.objListOfThreads.CancelledAccountThread);
                    }
                    else if (sErrorType == "Invalid username or password")
                    {
                        webAPIException = strings.String_InvalidEmailAddressPassword;
                    }
                    else
                    {
                        webAPIException = sErrorType;
                    }
                    break;
                case RemotePCMainUI.SubscribeBy.AttendedAccess://do nothing
                case RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator:
                    break;
                default:
                    // Other callers get the server description unchanged.
                    webAPIException = sErrorType;
                    break;
            }
            return webAPIException;
        }
        /// <summary>
        /// To parse 400 BadRequest Exception
        /// </summary>
        /// <param name="calledBy"></param>
        /// <param name="sErrorType"></param>
        /// <returns></returns>
        public string ParseBadRequestException(RemotePCMainUI.SubscribeBy calledBy, string sErrorType)
        {
            // AttendedAccess only maps the missing-host text; any other 400 description gives an
            // empty string for that caller.
            string webAPIException = string.Empty;
            switch (calledBy)
            {
                case RemotePCMainUI.SubscribeBy.AttendedAccess:
                    if (sErrorType == "Error: Unable to find Host Machine")
                    {
                        webAPIException = strings.String_ErrorValidSessionCode;
                    }
                    break;
                case RemotePCMainUI.SubscribeBy.MoveOperation:
                    // Move operations show the server description unchanged.
                    webAPIException = sErrorType;
                    break;
                case RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator:
                    break;
                default:
                    webAPIException = sErrorType;
                    // Case-insensitive check; the "Could not login" server text is replaced with
                    // the localized login-not-completed message.
                    if (webAPIException.ContainsWithIgnoreCase("Could not login. Contact admin for assistance.", StringComparison.OrdinalIgnoreCase))
                    {
                        webAPIException = strings.LOGIN_NOT_COMPLETED;
                    }
                    break;
            }
            return webAPIException;
        }
        /// <summary>
        /// To parse 500 Internal Server Error Exception
        /// </summary>
        /// <param name="calledBy"></param>
        /// <param name="sErrorType"></param>
        /// <returns></returns>
        public string ParseInternalServerErrorException(RemotePCMainUI.SubscribeBy calledBy, string sErrorType)
        {
            // InternalServerError text depends only on the caller; only the default branch uses
            // the server description.
            string webAPIException = string.Empty;
            switch (calledBy)
            {
                case RemotePCMainUI.SubscribeBy.Login:
                    // Login always gets this fixed message, whatever the server sent.
                    webAPIException = "Unable to login. You can try again, contact your administrator/support team to ensure your IP is not blocked, or check your firewall settings";
                    break;
                case RemotePCMainUI.SubscribeBy.AttendedAccess://do nothing
                case RemotePCMainUI.SubscribeBy.TwoFAGoogleAuthenticator:
                    break;
                case RemotePCMainUI.SubscribeBy.MoveOperation:
                    // Move operations get a temporary-issue message instead of the server text.
                    webAPIException = strings.String_TemporaryIssueTry;
                    break;
                default:
                    webAPIException = sErrorType;
                    break;
            }
            return webAPIException;
        }
        /// <summary>
        /// To Re Check If There Is Any Local Proxy  
        /// </summary>
        /// <param name="proxyName"></param>
        /// <param name="proxyPort"></param>
        /// <param name="proxyUsername"></param>
        /// <param name="proxyPwd"></param>
        /// <returns></returns>
        public bool CheckIfThereIsLocalProxy(ref string proxyName, ref int proxyPort, ref string proxyUsername, ref string proxyPwd)
        {
            // Fills the ref arguments only when enableProxy in the LocalProxy section is "1";
            // otherwise they are untouched and the result is false.
            bool bret = false;
            try
            {
                if (ConfigurationIniFile.GetInstance.Read("enableProxy", "LocalProxy") == "1")
                {
                    proxyName = ConfigurationIniFile.GetInstance.Read("IPAddress", "LocalProxy");
                    var port = ConfigurationIniFile.GetInstance.Read("ProxyPort", "LocalProxy");
                    // A missing or non-numeric port makes int.Parse throw, so the method returns
                    // false with proxyName already overwritten.
                    proxyPort = int.Parse(port);

                    // The Authentication flag is read from Proxy Settings, but the credentials
                    // come from the LocalProxy section.
                    if (ConfigurationIniFile.GetInstance.Read("Authentication", "Proxy Settings") == "1")
                    {
                        proxyUsername = ConfigurationIniFile.GetInstance.Read("ProxyUsername", "LocalProxy");
                        proxyPwd = ConfigurationIniFile.GetInstance.Read("ProxyPassword", "LocalProxy");
                    }
                    // True means a proxy address and port were read; the credentials may still be
                    // the caller's values.
                    bret = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ CheckIfThereIsLocalProxy : " + ex.ToString());
            }
            return bret;
        }
        /// <summary>
        /// Builds the post data for login, 2FA and registration requests and appends the product code
        /// </summary>
        /// <param name="sMacID"></param>
        /// <param name="sUserName"></param>
        /// <param name="sPassword"></param>
        /// <param name="sSwitchType"></param>
        /// <param name="s2FAType"></param>
        /// <param name="iVerfiy"></param>
        /// <param name="sPasscode"></param>
        /// <param name="resend_Type"></param>
        /// <returns></returns>
        public string GetPostData(string sMacID, string sUserName, string sPassword, string sSwitchType, string s2FAType = "", int iVerfiy = 0, string sPasscode = "", string resend_Type = "", string sSSOUser = "")
        {
            // The body always starts with the username, id and os fields, the os value fixed at
            // "1", and ends with the product code.
            string sPostData = string.Empty;
            string strProductVersion = ConfigurationIniFile.GetInstance.Read("ProductVersion", "General Settings");
            string host_description = ConfigurationIniFile.GetInstance.Read("Host Description", "RegSettings");
            // With no stored host description the machine name is sent instead.
            if (string.IsNullOrEmpty(host_description))
            {
                host_description = Environment.MachineName;
            }
            // The same IV, derived from the MAC ID, is used for both username and password.
            string sAESIV256 = GetAESIV256(sMacID);

            //start encrypt username
            CryptLib _cryptLib = new CryptLib();
            sUserName = _cryptLib.encrypt(sUserName, "AES_256_KEY_PLACEHOLDER", sAESIV256);
            //end encrypt username


            sPostData = HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(sUserName) +
                "&" + HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(sMacID) +
                "&" + HttpUtility.UrlEncode("os") + "=" + HttpUtility.UrlEncode("1");

            // SSO users send the password unencrypted under app_password; all others send the
            // encrypted password under password.
            if (sSSOUser == "true")
            {
                sPostData = sPostData +
                "&" + HttpUtility.UrlEncode("app_password") + "=" + HttpUtility.UrlEncode(sPassword);
            }
            else //start encrypt password
            {
                // The password is encrypted with the same key and IV as the username.
                sPassword = _cryptLib.encrypt(sPassword, "AES_256_KEY_PLACEHOLDER", sAESIV256);

                sPostData = sPostData +
                "&" + HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(sPassword);
            }

            // sUserName already holds the encrypted username at this point, so that value is the
            // config key used to look up the OAuth2 token.
            string oauth2_token = ConfigurationIniFile.GetInstance.Read(sUserName, "General Settings");

            if (!string.IsNullOrEmpty(oauth2_token))
            {
                sPostData = sPostData + "&" + HttpUtility.UrlEncode("oauth2_token") + "=" + HttpUtility.UrlEncode(oauth2_token);
            }

            // An unknown or empty switch type adds no fields, giving only the base fields and the
            // product code.
            switch (sSwitchType)
            {
                // Trusted 2FA sends no 2falogintype field, unlike the other 2FA cases.
                case "TRUSTED_2FA":
                    sPostData = sPostData + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode(iVerfiy.ToString()) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode);
                    break;
                // Resend is the only case that sends resendType.
                case "2FA_RESEND":
                    sPostData = sPostData + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode(iVerfiy.ToString()) +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode) +
                        "&" + HttpUtility.UrlEncode("resendType") + "=" + HttpUtility.UrlEncode(resend_Type) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("2falogintype") + "=" + HttpUtility.UrlEncode(s2FAType);
                    break;
                case "2FA_VERIFY":
                    sPostData = sPostData + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode(iVerfiy.ToString()) +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("2falogintype") + "=" + HttpUtility.UrlEncode(s2FAType);
                    break;
                // GOOGLE ignores iVerfiy and s2FAType and always sends verify_2fa 1 and
                // 2falogintype google.
                case "GOOGLE":
                    sPostData = sPostData + "&" + HttpUtility.UrlEncode("verify_2fa") + "=" + HttpUtility.UrlEncode("1") +
                        "&" + HttpUtility.UrlEncode("passcode") + "=" + HttpUtility.UrlEncode(sPasscode) +
                        "&" + HttpUtility.UrlEncode("device_name") + "=" + HttpUtility.UrlEncode(Environment.MachineName) +
                        "&" + HttpUtility.UrlEncode("2falogintype") + "=" + HttpUtility.UrlEncode("google");
                    break;
                // Auto registration differs from REGISTER only in the extra op_type field.
                case "AUTOREGISTER":  //during auto register
                    sPostData = sPostData + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(host_description) +
                              "&" + HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(strProductVersion) +
                              "&" + HttpUtility.UrlEncode("op_type") + "=" + HttpUtility.UrlEncode("auto_configure");
                    break;
                case "REGISTER":
                    sPostData = sPostData + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(host_description) +
                               "&" + HttpUtility.UrlEncode("version") + "=" + HttpUtility.UrlEncode(strProductVersion);
                    break;
            }

            // The product code is appended after every switch case, so it always ends the body.
            sPostData += SetupProductTypeMapping.GetInstance.AppendProductCode();

            return sPostData;
        }
        /// <summary>
        /// Returns the AESEncodingKeyIV
        /// </summary>
        /// <param name="sMacID"></param>
        /// <returns></returns>
        public string GetAESIV256(string sMacID)
        {
            // Example: "ABC123" has 6 characters, so 10 "0" characters are appended to give
            // "ABC1230000000000"; a 20-character ID is cut to its first 16 characters.
            string sAESIVKey256 = string.Empty;
            // A null sMacID throws here, since Length is read before any check.
            if (sMacID.Length < 16)
            {
                int iCount = 16 - sMacID.Length;
                sAESIVKey256 = sMacID;
                for (int i = 0; i < iCount; i++)
                {
                    sAESIVKey256 = sAESIVKey256 + "0";
                }
            }
            else
            {
                sAESIVKey256 = sMacID.Substring(0, 16);
            }
            return sAESIVKey256;
        }
    }
}
