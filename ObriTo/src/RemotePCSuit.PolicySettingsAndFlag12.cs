/*
 * Keeps this computer's remote-access policy in step with a server and with signals from other
 * processes. A policy arrives either from a single HTTP GET keyed by this computer's MAC address,
 * or from two named global events whose JSON payload is left in RPCSettings.ini under the current
 * user's section. SavePolicySettings applies a policy, and removal blocks blank the same keys.
 * Both then rebuild the flag12 message through FetchFlag12JsonValue and CreateAndGetFlag12Json.
 * The message is sent over webSockForHostList, through the Global RPCUpdateDeployPackageEvent, or
 * both, depending on ServiceType and ServiceStarted. The per-user ini keys are the shared state
 * and must be written before FetchFlag12JsonValue runs, because it reads them back instead of
 * taking them as parameters; every UpdateComputerSettings call is made on a newly started STA
 * thread.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using GalviRio;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using WebSocketClient;
using static ObriTo.RemotePCSuit;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Forms.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using DataObject = System.Windows.DataObject;
using DateTime = System.DateTime;
using DragEventArgs = System.Windows.DragEventArgs;
using Form = System.Windows.Forms.Form;
using ListView = System.Windows.Controls.ListView;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;
using UserControl = System.Windows.Controls.UserControl;
using System.Timers;
using System.Configuration;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {
        /* Policy Console here we are changing it to non static so that we can call this method any time like when we remove the policy so that we can set all the value to default. */
        private void ExecutePolicyGetURL()
        {
            // Blocks the calling thread for eight seconds before the first request. The retry path
            // below does not wait again, so a timed-out request is re-issued immediately.
            Thread.Sleep(8000);
            string result = string.Empty;
            // Counts timed-out attempts only. A timeout while the count is 0 through 4 increments
            // it and loops, so at most six requests are made before the method logs and stops.
            // Every other outcome leaves through the break at the bottom of the loop.
            int API_Tried_count = 0;
            // Names the per-user ini section that every policy key in this method is read from and
            // written to.
            string strUsername = ini.Read("Username", "DesktopIconClick");
            while (true)
            {
                try
                {
                    string strTokenValue = string.Empty;
                    string strProxyPublishTopic = string.Empty;
                    // MACID is appended as the last path segment, and the token and topic are
                    // added as a query string below. The ini is read again on each pass of the
                    // retry loop, so a change between attempts is picked up.
                    string url = "https://web1.calvabex.com/rpcnew/api/policy/comp/get/" + MACID;

                    // Credentials depend on the mode. ServiceType 2 or 3 with ServiceStarted "1"
                    // reads HostAT and HostPT from the user's section. Every other combination
                    // reads the topic stored under the user name in the AT section and ViewerAT
                    // from the same section.
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            strTokenValue = ini?.Read("HostAT", strUsername);
                            strProxyPublishTopic = ini?.Read("HostPT", strUsername);
                        }
                        else
                        {
                            strProxyPublishTopic = ini.Read(strUsername, "AT");
                            strTokenValue = ini.Read("ViewerAT", "AT");
                        }
                    }
                    else
                    {
                        strProxyPublishTopic = ini.Read(strUsername, "AT");
                        strTokenValue = ini.Read("ViewerAT", "AT");
                    }

                    // Both values are URL-encoded, so characters such as & or = inside a token
                    // cannot split the query string. An empty value still produces
                    // "token=&proxy_topic=".
                    string parameters = "token=" + HttpUtility.UrlEncode(strTokenValue) + "&proxy_topic=" + HttpUtility.UrlEncode(strProxyPublishTopic);

                    url = url + "?" + parameters;

                    try
                    {
                        // The ServicePointManager callback is process-wide, so assigning it here
                        // affects every later HttpWebRequest in the process, not only this one.
                        // Any exception while assigning it is ignored.
                        System.Net.ServicePointManager.ServerCertificateValidationCallback =
                            new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    }
                    catch (Exception ex)
                    { }
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    // HttpWebRequest.Timeout is in milliseconds. Exceeding it raises a
                    // WebException whose message text is matched in the catch below.
                    request.Timeout = HTTPTIMEOUT;
                    request.Method = "GET";

                    // For an HTTP error status, GetResponse throws WebException instead of
                    // returning. The catch therefore handles server rejections as well as network
                    // failures.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    // Only status 200 is processed. Any other status that does not throw falls
                    // through to the final break without touching the ini.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader sr = new StreamReader(response.GetResponseStream());
                        result = sr.ReadToEnd();
                        RPCSuiteLog.WriteLogFile("Policy API Result [" + result + "]");
                        response.Close();
                        sr.Close();

                        // This deserialization is outside the inner try, and the outer catch only
                        // handles WebException. Malformed JSON here therefore propagates out of
                        // the method instead of being logged.
                        RootPolicy myDeserializedClass = JsonConvert.DeserializeObject<RootPolicy>(result);
                        try
                        {
                            // A response without a message object writes nothing, and the loop
                            // ends at the final break.
                            if (myDeserializedClass.message != null)
                            {
                                string strPolicy_unique_id = string.Empty;
                                // The policy identity is stored first so that strPolicy_unique_id
                                // is available to SavePolicySettings. If policyInfo is missing,
                                // the id stays empty.
                                if (myDeserializedClass.message.policyInfo != null)
                                {
                                    // The first three fields fall back to an empty string when
                                    // null, but policy_name and policy_unique_id call ToString
                                    // directly. If either is null, the exception is swallowed
                                    // here, the remaining writes in this block are skipped and
                                    // strPolicy_unique_id stays empty.
                                    try
                                    {
                                        ini.Write("policy_created_date", myDeserializedClass.message.policyInfo.created_date ?? string.Empty, strUsername);
                                        ini.Write("policy_modified_date", myDeserializedClass.message.policyInfo.modified_date ?? string.Empty, strUsername);
                                        ini.Write("policy_description", myDeserializedClass.message.policyInfo.policy_description ?? string.Empty, strUsername);
                                        ini.Write("policy_name", myDeserializedClass.message.policyInfo.policy_name.ToString(), strUsername);
                                        ini.Write("policy_unique_id", myDeserializedClass.message.policyInfo.policy_unique_id.ToString(), strUsername);
                                        strPolicy_unique_id = myDeserializedClass.message.policyInfo.policy_unique_id.ToString();
                                    }
                                    catch (Exception ex)
                                    { }
                                }

                                // With no policySettings, only the identity keys above are stored.
                                // No settings are applied and no flag12 message is sent.
                                if (myDeserializedClass.message.policySettings != null)
                                {
                                    // Arguments follow SavePolicySettings' parameter order, where
                                    // remote_sound comes after the idle values. In the
                                    // UpdateComputerSettings call below, remote_sound comes before
                                    // them.
                                    SavePolicySettings(myDeserializedClass.message.policySettings.blank_host_screen_insession, myDeserializedClass.message.policySettings.idle_timeout_status,
                                        myDeserializedClass.message.policySettings.idle_timeout_minutes, myDeserializedClass.message.policySettings.remote_sound, myDeserializedClass.message.policySettings.hide_tray,
                                    myDeserializedClass.message.policySettings.file_transfer, myDeserializedClass.message.policySettings.lock_host_screen_onsession_end, myDeserializedClass.message.policySettings.block_remote_input, strPolicy_unique_id);

                                    // The lambda captures myDeserializedClass and reads it on the
                                    // new thread. The thread is not joined, so this method moves
                                    // on while those settings may still be applying.
                                    // SavePolicySettings has already started its own such thread
                                    // with the same values.
                                    Thread t = new Thread(() =>
                                    /// Using this since webview2 is requiring the thread to be a STA thread
                                    {
                                        CodecJson.Instance.UpdateComputerSettings(myDeserializedClass.message.policySettings.blank_host_screen_insession, myDeserializedClass.message.policySettings.remote_sound,
                                            myDeserializedClass.message.policySettings.idle_timeout_status,
                                            myDeserializedClass.message.policySettings.idle_timeout_minutes, myDeserializedClass.message.policySettings.lock_host_screen_onsession_end,
                                            myDeserializedClass.message.policySettings.block_remote_input, myDeserializedClass.message.policySettings.file_transfer,
                                            strPolicy_unique_id, string.Empty);
                                    });
                                    t.SetApartmentState(ApartmentState.STA);
                                    t.Start();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("E @ Deserialize message [" + ex.ToString() + "]");
                        }
                    }
                }
                catch (WebException ex)
                {
                    // Whether to retry is decided by the exact text of ex.Message, not by
                    // ex.Status. A WebException with any other message goes on to the removal path
                    // below.
                    if (ex.Message == "The operation has timed out")
                    {
                        if (API_Tried_count < 5)
                        {
                            API_Tried_count++;
                            continue;
                        }
                        RPCSuiteLog.WriteLogFile("Policy api call - The operation has timed out");
                        break;
                    }
                    {
                        // This block runs for every WebException that is not the matched timeout.
                        // It tries to read a description from the error body, then removes the
                        // policy locally.
                        try
                        {
                            // ex.Response is only set when the server answered. Without a response
                            // this line throws, the catch at the end logs it, and none of the
                            // removal steps run, so the ini keeps its previous policy values.
                            using (Stream stream = ex.Response.GetResponseStream())
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                string strErrorDescription = string.Empty;

                                try
                                {
                                    string response = sr.ReadToEnd();
                                    RPCSuiteLog.WriteLogFile("Exception result [" + response + "]");
                                    JavaScriptSerializer ser = new JavaScriptSerializer();
                                    ser.MaxJsonLength = Int32.MaxValue;
                                    // The body is parsed twice. The first, loose parse checks for
                                    // a "status" key, and the second reads
                                    // Login2FAuthentication.RootObject to take the first error
                                    // description. A body that is not a JSON object makes the
                                    // Dictionary cast throw; that is swallowed, the description
                                    // stays empty and the removal still goes ahead.
                                    var values = ser.DeserializeObject(response) as System.Collections.ICollection;
                                    object status = new object();
                                    bool bIsStatus = ((Dictionary<string, object>)values).TryGetValue("status", out status);
                                    if (bIsStatus)
                                    {
                                        string statusVal = status.ToString();
                                        var data = ser.Deserialize<Login2FAuthentication.RootObject>(response);
                                        if (data != null)
                                        {
                                            // An empty errors list leaves the description null. A
                                            // missing list throws inside FirstOrDefault and is
                                            // swallowed by the catch below.
                                            strErrorDescription = data.errors.FirstOrDefault()?.description;
                                        }
                                    }
                                }
                                catch (Exception ex1)
                                {
                                }

                                RPCSuiteLog.WriteLogFile("Exception Error type @ ExecutePolicyGetURL : [" + strErrorDescription + "][" + strErrorDescription + "]");
                                bNetWorkRestarted = true;
                                // The trigger time is written with DateTime.Now.ToString(), so its
                                // format follows the current culture.
                                ini.Write("PolicyTriggerTime", DateTime.Now.ToString(), strUsername);
                                // "nopolicy" makes FetchFlag12JsonValue take its no-policy branch.
                                // The keys blanked below then map to empty codes there.
                                ini.Write("policy_unique_id", "nopolicy", strUsername);
                                ini.Write("bhs_deploy_insession", "", strUsername);
                                ini.Write("bhs_deployment", "", strUsername);
                                ini.Write("Idle_timeout_status", "", strUsername);
                                ini.Write("idle_timeout_minutes", "", strUsername);
                                ini.Write("rs_deployment", "", strUsername);
                                // ShowTrayORHide runs right after hideTray is blanked, before the
                                // remaining keys are cleared.
                                ini.Write("hideTray", "", strUsername); ShowTrayORHide();
                                ini.Write("file_transfer", "", strUsername);
                                ini.Write("lock_on_session_end", "", strUsername);
                                ini.Write("block_remote_input", "", strUsername);

                                try
                                {
                                    ini.Write("flag12_set ", "1", strUsername);
                                    // Passing true forces details.flag12 to an empty string
                                    // whatever the codes are. Because file_transfer was just
                                    // blanked, the file-transfer value that FetchFlag12JsonValue
                                    // passes to UpdateComputerSettings comes out true, since only
                                    // "0" turns it off there.
                                    string strJsonString = FetchFlag12JsonValue(true);
                                    ini.Write("flag12_value ", strJsonString, strUsername);

                                    /// if it is not usermode inform service else set event
                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    {
                                        // In service mode (ServiceType 2 or 3 with ServiceStarted
                                        // "1"), only the event is signalled and no websocket
                                        // message is sent from here. In every other mode, the JSON
                                        // is sent over webSockForHostList when the socket exists,
                                        // and the event is set as well.
                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                        {
                                            ////Send message to service if the mode is server mode and the service is started (service mode)
                                            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                            // The named manual-reset event is opened by name, or
                                            // created if it does not exist yet. It stays signalled
                                            // until the waiting side resets it, because nothing
                                            // here calls Reset.
                                            waitHandle.Set();
                                        }
                                        else
                                        {
                                            /// Send the msg to devices event is set because of user input and it is a user mode
                                            if (webSockForHostList != null)
                                            {
                                                // SendData receives the whole HOST_DETAILS_UPDATE
                                                // JSON returned by FetchFlag12JsonValue, not just
                                                // the inner flag12 string.
                                                webSockForHostList.SendData(strJsonString);

                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Unable to send flga12 msg, Socket was null - EPC catch");
                                            }
                                            // Since in usermode it  can change in RPCSettings.ini and read it from there we are setting the event
                                            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                            waitHandle.Set();
                                        }
                                    }
                                    else
                                    {
                                        // Applies when ServiceType is anything other than 2 or 3.
                                        // The message is sent if the socket exists, and the event
                                        // is set either way.
                                        if (webSockForHostList != null)
                                        {
                                            webSockForHostList.SendData(strJsonString);
                                        }
                                        else
                                        {
                                            RPCSuiteLog.WriteLogFile("Unable to send flga12 msg, Socket was null - EPC catch");
                                        }
                                        EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                        waitHandle.Set();
                                    }
                                    // Since in service it can change the value in RPCSettings.ini and read it from there we are setting the event
                                    RPCSuiteLog.WriteLogFile("set RPCUpdateDeployPackageEvent in catch block @ EPG");
                                }
                                catch (Exception innerex)
                                {
                                    // A failure while building or sending the flag12 message is
                                    // only logged. The settings reset below still runs.
                                    RPCSuiteLog.WriteLogFile("E @ EPG [" + innerex.ToString() + "]");
                                }
                                // Using this since webview2 is requiring the thread to be a STA thread - We are setting everything to null since we reset it as we have deleted the policy so when it is in this thread
                                Thread t = new Thread(() =>
                                {
                                    // By position in UpdateComputerSettings' parameter order,
                                    // these values are: blank host screen on, remote sound on,
                                    // idle timeout off with 0 minutes, lock on session end off,
                                    // block remote input off, file transfer on, and an empty
                                    // policy id.
                                    CodecJson.Instance.UpdateComputerSettings(true, true, false, 0, false, false, true, "", "");
                                });
                                t.SetApartmentState(ApartmentState.STA);
                                t.Start();
                            }
                        }
                        catch (Exception innerex)
                        {
                            // Reached when the error body cannot be read, including when
                            // ex.Response is null. In that case none of the removal writes have
                            // happened.
                            RPCSuiteLog.WriteLogFile("E @ ExecutePolicyGetURL : [" + innerex.ToString() + "]");
                        }
                    }
                }
                // Reached after a 200 response, a non-200 response or a handled WebException. Only
                // the timeout retry uses continue, so otherwise the loop body runs once.
                break;
            }
        }

        /// <summary>
        /// Rebuilds the HOST_DETAILS_UPDATE message only from the per-user ini keys, so callers
        /// must write those keys first. Each of five settings becomes a code string. With a real
        /// policy id, "1" becomes "3" and "0" becomes "2"; without one, "1" stays "1" and "0" stays
        /// "0"; any other value gives "". The method also pushes the read values to
        /// UpdateComputerSettings and waits for that call to finish.
        /// </summary>
        public string FetchFlag12JsonValue(bool bDeletePolicy = false)
        {
            string jsonValue = string.Empty;
            try
            {
                string bhs_deployment = string.Empty;
                string rs_deployment = string.Empty;
                string ft_deployment = string.Empty;
                string ls_deployment = string.Empty;
                string bri_deployement = string.Empty;
                string policy_unique_id = string.Empty;
                string strUsername = ini.Read("Username", "DesktopIconClick");

                // An empty id and the literal "nopolicy" both select the else branch below.
                // SavePolicySettings does not write this key, so the branch depends on what its
                // caller stored beforehand.
                policy_unique_id = ini.Read("policy_unique_id", strUsername);

                bool bhs_insession = false;
                bool bRemote_sound = false;
                bool Idle_timeout_status = false;
                int Idle_timeout_minute = 0;
                bool bLock_on_session_end = false;
                bool bBlock_remote_input = false;
                bool bfile_transfer = false;

                RPCSuiteLog.WriteLogFile("FetchFlag12JsonValue - policy_unique_id [" + policy_unique_id + "]");
                // Example with a policy id present, bhs_deploy_insession "1", rs_deployment "0",
                // file_transfer "1", lock_on_session_end unset and block_remote_input "0": the
                // codes become "3", "2", "3", "", "2". The same ini without a policy id gives "1",
                // "0", "1", "", "0".
                if (!string.IsNullOrEmpty(policy_unique_id) && policy_unique_id != "nopolicy")
                {

                    // The blank host screen code comes from bhs_deploy_insession. The
                    // bhs_deployment key, which SavePolicySettings writes alongside it, is not
                    // read in this method.
                    if (ini.Read("bhs_deploy_insession", strUsername) == "1")
                    {
                        bhs_deployment = "3";
                        bhs_insession = true;
                    }
                    else if (ini.Read("bhs_deploy_insession", strUsername) == "0")
                    {
                        bhs_deployment = "2";
                        bhs_insession = false;
                    }
                    else
                    {
                        bhs_deployment = "";
                        bhs_insession = false;
                    }

                    if (ini.Read("rs_deployment", strUsername) == "1")
                    {
                        rs_deployment = "3";
                        bRemote_sound = true;
                    }
                    else if (ini.Read("rs_deployment", strUsername) == "0")
                    {
                        rs_deployment = "2";
                        bRemote_sound = false;
                    }
                    else
                    {
                        rs_deployment = "";
                        bRemote_sound = false;
                    }

                    if (ini.Read("file_transfer", strUsername) == "1")
                    {
                        ft_deployment = "3";
                        bfile_transfer = true;
                    }
                    else if (ini.Read("file_transfer", strUsername) == "0")
                    {
                        ft_deployment = "2";
                        bfile_transfer = false;
                    }
                    else
                    {
                        ft_deployment = "";
                        bfile_transfer = false;
                    }

                    if (ini.Read("lock_on_session_end", strUsername) == "1")
                    {
                        ls_deployment = "3";
                        bLock_on_session_end = true;
                    }
                    else if (ini.Read("lock_on_session_end", strUsername) == "0")
                    {
                        ls_deployment = "2";
                        bLock_on_session_end = false;
                    }
                    else
                    {
                        ls_deployment = "";
                        bLock_on_session_end = false;
                    }

                    if (ini.Read("block_remote_input", strUsername) == "1")
                    {
                        bri_deployement = "3";
                        bBlock_remote_input = true;
                    }
                    else if (ini.Read("block_remote_input", strUsername) == "0")
                    {
                        bri_deployement = "2";
                        bBlock_remote_input = false;
                    }
                    else
                    {
                        bri_deployement = "";
                        bBlock_remote_input = false;
                    }
                }
                else
                {
                    // Without a policy, the stored "1" or "0" is passed through as the code
                    // unchanged.
                    if (ini.Read("bhs_deploy_insession", strUsername) == "1")
                    {
                        bhs_deployment = "1";
                        bhs_insession = true;
                    }
                    else if (ini.Read("bhs_deploy_insession", strUsername) == "0")
                    {
                        bhs_deployment = "0";
                        bhs_insession = false;
                    }
                    else
                    {
                        bhs_deployment = "";
                        bhs_insession = false;
                    }

                    if (ini.Read("rs_deployment", strUsername) == "1")
                    {
                        rs_deployment = "1";
                        bRemote_sound = true;
                    }
                    else if (ini.Read("rs_deployment", strUsername) == "0")
                    {
                        rs_deployment = "0";
                        bRemote_sound = false;
                    }
                    else
                    {
                        // For an unset value without a policy, the other four settings leave their
                        // boolean false. Remote sound instead becomes true, so the
                        // UpdateComputerSettings call below enables it.
                        rs_deployment = "";
                        bRemote_sound = true;
                    }

                    if (ini.Read("file_transfer", strUsername) == "1")
                    {
                        ft_deployment = "1";
                        bfile_transfer = true;
                    }
                    else if (ini.Read("file_transfer", strUsername) == "0")
                    {
                        ft_deployment = "0";
                        bfile_transfer = false;
                    }
                    else
                    {
                        ft_deployment = "";
                        bfile_transfer = false;
                    }

                    if (ini.Read("lock_on_session_end", strUsername) == "1")
                    {
                        ls_deployment = "1";
                        bLock_on_session_end = true;
                    }
                    else if (ini.Read("lock_on_session_end", strUsername) == "0")
                    {
                        ls_deployment = "0";
                        bLock_on_session_end = false;
                    }
                    else
                    {
                        ls_deployment = "";
                        bLock_on_session_end = false;
                    }

                    if (ini.Read("block_remote_input", strUsername) == "1")
                    {
                        bri_deployement = "1";
                        bBlock_remote_input = true;
                    }
                    else if (ini.Read("block_remote_input", strUsername) == "0")
                    {
                        bri_deployement = "0";
                        bBlock_remote_input = false;
                    }
                    else
                    {
                        bri_deployement = "";
                        bBlock_remote_input = false;
                    }
                }

                // The five codes are serialized into the inner JSON here. That result is only used
                // if bDeletePolicy stays false.
                string strFinalFlag12Value = CreateAndGetFlag12Json(bhs_deployment, rs_deployment, ft_deployment, ls_deployment, bri_deployement);


                Flag12updateclass flag12msg = new Flag12updateclass();
                Flag12msgdetails flag12details = new Flag12msgdetails();
                flag12msg.message_type = "HOST_DETAILS_UPDATE";
                // When every code is empty, the message is treated as a removal even if the caller
                // passed false. details.flag12 then goes out as an empty string rather than as
                // JSON with five empty fields.
                if (bhs_deployment == "" && rs_deployment == "" && ft_deployment == "" && ls_deployment == "" && bri_deployement == "")
                {
                    bDeletePolicy = true;
                    RPCSuiteLog.WriteLogFile("Since all values are null, making flag12 value null");
                }

                if (!bDeletePolicy)
                {
                    flag12details.flag12 = strFinalFlag12Value;
                }
                else
                {
                    flag12details.flag12 = "";
                }
                flag12msg.details = flag12details;
                // The inner JSON is a string value inside the outer message, so it is escaped as
                // text rather than nested as an object.
                jsonValue = JsonConvert.SerializeObject(flag12msg);

                RPCSuiteLog.WriteLogFile("Flag12 JsonString [" + jsonValue + "]");



                // Idle timeout is read after the message is built. It never affects the flag12
                // codes, only the UpdateComputerSettings call.
                if (ini.Read("Idle_timeout_status", strUsername) == "1")
                {
                    Idle_timeout_status = true;
                }
                else
                {
                    Idle_timeout_status = false;
                }

                if (Idle_timeout_status)
                {
                    // Convert.ToInt32 throws FormatException for an empty or non-numeric value,
                    // for example status "1" with minutes "". The catch then returns the JSON
                    // already built, but the UpdateComputerSettings thread below is never started.
                    Idle_timeout_minute = Convert.ToInt32(ini.Read("idle_timeout_minutes", strUsername));
                }
                // Recomputes file transfer whichever branch ran above, and only "0" disables it. A
                // blanked key, as left by the removal in ExecutePolicyGetURL, therefore yields
                // true. The unassigned path in WaitForUpdatePolicySettingComputerEvent writes "0"
                // and yields false.
                if (ini.Read("file_transfer", strUsername) == "0")
                {
                    bfile_transfer = false;
                }
                else
                {
                    bfile_transfer = true;
                }
                ///Using this because webview2 .
                Thread t = new Thread(() =>
                {


                    CodecJson.Instance.UpdateComputerSettings(bhs_insession, bRemote_sound, Idle_timeout_status, Idle_timeout_minute
                ,
                 bLock_on_session_end, bBlock_remote_input, bfile_transfer,
                policy_unique_id, string.Empty);
                });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                // Join blocks the caller until UpdateComputerSettings returns. SavePolicySettings
                // and the removal paths therefore send their notifications only after these
                // settings have been applied.
                t.Join();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E@FF12 [" + ex.ToString() + "]");
            }
            // An empty string comes back if serialization failed. If only the later idle-timeout
            // parsing failed, the built JSON is still returned.
            return jsonValue;
        }
        /// <summary>
        /// Copies the five code strings unchanged into a Flag12JsonClass under bhs, rs, ft, ls and
        /// bri, and returns its JSON text. An empty code stays an empty string field. If
        /// serialization throws, the failure is logged and an empty string is returned.
        /// </summary>
        public string CreateAndGetFlag12Json(string bhs_deployement, string rs_deployement, string ft_deployement, string ls_deployement, string bri_deployement)
        {
            string jsonValue = string.Empty;
            try
            {
                Flag12JsonClass flag12value = new Flag12JsonClass();
                flag12value.bhs = bhs_deployement;
                flag12value.rs = rs_deployement;
                flag12value.ft = ft_deployement;
                flag12value.ls = ls_deployement;
                flag12value.bri = bri_deployement;
                jsonValue = JsonConvert.SerializeObject(flag12value);
                RPCSuiteLog.WriteLogFile("Flag12 JsonString after serialize [" + jsonValue + "]");

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E@CGF12 [" + ex.ToString() + "]");
            }
            return jsonValue;

        }




        /// <summary>
        /// Stores one policy's settings as "1" or "0" strings in the current user's ini section,
        /// then builds and distributes the flag12 message and applies the settings locally. The
        /// writes must come before FetchFlag12JsonValue, which reads them back. strPolicy_id only
        /// reaches UpdateComputerSettings. The policy_unique_id key, which decides the code
        /// mapping, has to be written by the caller beforehand.
        /// </summary>
        private void SavePolicySettings(bool blank_host_screen_insession,
                    bool idle_timeout_status, int idle_timeout_minutes,
                    bool remote_sound,

                    bool hide_tray,
                   bool file_transfer,
                   bool lock_on_session_end,
                   bool block_remote_input, string strPolicy_id)
        {

            string strUsername = ini.Read("Username", "DesktopIconClick");
            if (blank_host_screen_insession)
            {
                // The display driver install is requested only when InstallDisplayDriver is "0" or
                // empty. Any other value skips the request, but blank host screen is still
                // recorded as deployed.
                string install_display_driver = ini.Read("InstallDisplayDriver", "General Settings");

                if (install_display_driver == "0" || string.IsNullOrEmpty(install_display_driver))
                {
                    App.bBHSDriverInstallFromDeployementID = true;
                    // App.bBHSDriverInstallFromDeployementID is set before the named global event
                    // RPCBlankHostScreenInstall is signalled, so the flag is already true when the
                    // event goes off.
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCBlankHostScreenInstall");
                    waitHandle.Set();
                    RPCSuiteLog.WriteLogFile("RPCBlankHostScreenInstall event set to service to install bhs driver");
                }

                ini.Write("bhs_deploy_insession", "1", strUsername);
                ini.Write("bhs_deployment", "1", strUsername);

            }
            else
            {
                ini.Write("bhs_deploy_insession", "0", strUsername);
                ini.Write("bhs_deployment", "0", strUsername);
            }
            if (idle_timeout_status)
            {
                ini.Write("Idle_timeout_status", "1", strUsername);
                // The minutes value is stored even when idle timeout is off. FetchFlag12JsonValue
                // only parses it when the status key is "1".
                ini.Write("idle_timeout_minutes", idle_timeout_minutes.ToString(), strUsername);
            }
            else
            {
                ini.Write("Idle_timeout_status", "0", strUsername);
                ini.Write("idle_timeout_minutes", idle_timeout_minutes.ToString(), strUsername);
            }
            if (remote_sound)
            {
                ini.Write("rs_deployment", "1", strUsername);
            }
            else
            {
                ini.Write("rs_deployment", "0", strUsername);
            }
            if (hide_tray == true)
            {
                RPCSuiteLog.WriteLogFile("hide tray is true from policy, so hiding the tray");
                ini.Write("hideTray", "1", strUsername);
                // MinimizeTray goes to the General Settings section, while hideTray goes to the
                // user's section.
                ini.Write("MinimizeTray", "1", "General Settings");
                // bool.ToString never returns an empty string, so this test always passes.
                // ShowHideNotifyIcon therefore runs after both the hide and the show writes.
                if (String.IsNullOrEmpty(hide_tray.ToString()) == false)
                {
                    ShowHideNotifyIcon();
                    RPCSuiteLog.WriteLogFile("Hide tray received from policy computer settings");

                }
            }
            else
            {
                // Showing the tray blanks hideTray rather than writing "0", while MinimizeTray is
                // set to "0".
                ini.Write("hideTray", "", strUsername);
                ini.Write("MinimizeTray", "0", "General Settings");
                ShowHideNotifyIcon();
            }
            if (file_transfer == false)
            {
                ini.Write("file_transfer", "0", strUsername);
            }
            else
            {
                ini.Write("file_transfer", "1", strUsername);
            }
            if (lock_on_session_end)
            {
                ini.Write("lock_on_session_end", "1", strUsername);
            }
            else
            {
                ini.Write("lock_on_session_end", "0", strUsername);
            }
            if (block_remote_input)
            {
                ini.Write("block_remote_input", "1", strUsername);
            }
            else
            {
                ini.Write("block_remote_input", "0", strUsername);
            }
            ini.Write("flag12_set ", "1", strUsername);
            // Rebuilt from the values just written. Without bDeletePolicy, the message carries the
            // five codes, unless the policy id key is such that all of them come out empty.
            string strJsonString = FetchFlag12JsonValue();
            ini.Write("flag12_value ", strJsonString, strUsername);

            /// if it is not usermode inform service else set event
            if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                // In service mode, only the deploy-package event is set and no websocket message
                // is sent. This try/catch covers just this branch, so a failure opening the event
                // in the other branches propagates to the caller.
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    try
                    {
                        EventWaitHandle RPCUpdateDeployPackageEventwaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                        RPCUpdateDeployPackageEventwaitHandle.Set();
                        RPCSuiteLog.WriteLogFile("RPCUpdateDeployPackageEvent  @ SPC " );
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString() + "]");
                    }
                }
                else
                {
                    /// Send the msg to devices event is set because of user input and it is a user mode
                    if (webSockForHostList != null)
                    {
                        webSockForHostList.SendData(strJsonString);

                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Unable to send flga12 msg, Socket was null - SPS");
                    }
                    // In user mode, the event is set after the socket send whether or not the
                    // socket existed.
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                    waitHandle.Set();
                }
            }
            else
            {
                if (webSockForHostList != null)
                {
                    webSockForHostList.SendData(strJsonString);
                }
                else
                {
                    RPCSuiteLog.WriteLogFile("Unable to send flga12 msg, Socket was null - SPS");
                }
                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                waitHandle.Set();
            }

            // This second UpdateComputerSettings call uses the parameters directly and includes
            // strPolicy_id. The call inside FetchFlag12JsonValue used values read back from the
            // ini. This thread is not joined, so SavePolicySettings returns before the call
            // completes.
            Thread t = new Thread(() =>
            {
                /// Using this since webview2 is requiring the thread to be a STA thread.)
                CodecJson.Instance.UpdateComputerSettings(blank_host_screen_insession, remote_sound, idle_timeout_status,
                   idle_timeout_minutes, lock_on_session_end,  block_remote_input, file_transfer, strPolicy_id, string.Empty);
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }
        
        /** Added for Policy Console to listen to the policy event in UI */
        private void WaitForUpdatePolicySettingComputerEvent()
        {
            // Listener for the Global RPCPolicySettingComputer event, which applies or removes the
            // policy depending on which list in the payload holds this computer's ID. The count
            // covers only failures to create the handle and is never reset, so the fifth such
            // failure ends the listener for good.
            int ErrorCount = 0;
            while (true)
            {
                try
                {
                    // Opens the event by name, or creates it if it does not exist. It is
                    // manual-reset, so it has to be reset after each wake-up.
                    EventWaitHandle PolicySettingComputerwaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPolicySettingComputer");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent: Waiting");
                            PolicySettingComputerwaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent Received");
                            // Without this Reset, the manual-reset event would stay signalled and
                            // WaitOne would return at once on every pass, reprocessing the same
                            // payload. A Set that arrives after this Reset leaves the event
                            // signalled for the next wait.
                            PolicySettingComputerwaitHandle.Reset();
                            // A new IniFile is built on every wake-up. The user name is read again
                            // inside the polling loop, so a user change between the signal and the
                            // payload is followed.
                            IniFile RPCSettingsini = new IniFile("RPCSettings.ini");
                            string strUsername = RPCSettingsini.Read("Username", "DesktopIconClick");
                            string strPolicySettingComputerJson = String.Empty;
                            int iCounter = 0;
                            // Polls for the payload, reading up to four times with a one-second
                            // sleep after each empty read. If the key stays empty, iCounter goes
                            // 0, 1, 2, 3 and the loop exits after about four seconds with an empty
                            // string.
                            while (true)
                            {
                                strUsername = RPCSettingsini.Read("Username", "DesktopIconClick");
                                strPolicySettingComputerJson = RPCSettingsini.Read("PolicySettingComputer", strUsername);
                                if (!string.IsNullOrEmpty(strPolicySettingComputerJson))
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                                if (iCounter >= 3)
                                {
                                    RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent - PolicySettingComputer value came null from service");
                                    break; // Exit the loop if the interval has elapsed
                                }
                                iCounter++;
                            }
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingComputerEvent - PolicySettingComputer [" + strPolicySettingComputerJson + "]");

                            // An empty payload is still passed to deserialization. The steps below
                            // only run if an object comes back.
                            var deserializedClass = JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGCOMPUTERS>(strPolicySettingComputerJson);
                            if (deserializedClass != null)
                            {
                                var assignedComputers = deserializedClass.assigned_computers;
                                var unassignedComputers = deserializedClass.unassigned_computers;
                                // The ID from General Settings is the value matched against both
                                // lists. If it is empty, GetMACAddress is called with that same
                                // trimmed empty value.
                                string SystemMACID = RPCSettingsini.Read("ID", "General Settings");
                                if (string.IsNullOrEmpty(SystemMACID))
                                {
                                    SystemMACID = GetMACAddress(RPCSettingsini.Read("ID", "General Settings").Trim());
                                }
                                string strPrivateTopic = String.Empty;
                                // Matching is an exact, case-sensitive string comparison. If
                                // assigned_computers or unassigned_computers is null,
                                // FirstOrDefault throws; the inner catch logs it and the listener
                                // goes back to waiting.
                                var assignedComputerfoundItem = assignedComputers.FirstOrDefault(s => s == SystemMACID);
                                string strunAssignedComputerfoundItem= string.Empty;
                                strunAssignedComputerfoundItem = unassignedComputers.FirstOrDefault(s => s == SystemMACID);



                                if (!string.IsNullOrEmpty(assignedComputerfoundItem))
                                {
                                    // The id is written before SavePolicySettings, so
                                    // FetchFlag12JsonValue inside it uses the policy mapping ("3"
                                    // and "2"). If settings is null, only the id is recorded.
                                    RPCSettingsini?.Write("policy_unique_id", deserializedClass.policy_id, strUsername);
                                    if (deserializedClass.settings != null)
                                    {
                                        SavePolicySettings(deserializedClass.settings.blank_host_screen_insession, deserializedClass.settings.idle_timeout_status,
                                         deserializedClass.settings.idle_timeout_minutes, deserializedClass.settings.remote_sound, deserializedClass.settings.hide_tray,
                                         deserializedClass.settings.file_transfer, deserializedClass.settings.lock_host_screen_onsession_end, deserializedClass.settings.block_remote_input, deserializedClass.policy_id);
                                    }
                                }
                                //If the CM is associating computers which are not assigned (deleted from the policy by admin) then we should take it as it was removing the policy from the device.

                                if (!string.IsNullOrEmpty(strunAssignedComputerfoundItem))
                                {
                                    // Both lists are checked independently, so an ID found in both
                                    // has its policy applied and then cleared. Removal writes an
                                    // empty policy_unique_id rather than "nopolicy";
                                    // FetchFlag12JsonValue treats both the same.
                                    RPCSettingsini?.Write("policy_unique_id", "", strUsername);
                                    RPCSettingsini?.Write("bhs_deploy_insession", "", strUsername);
                                    RPCSettingsini?.Write("bhs_deployment", "", strUsername);
                                    RPCSettingsini?.Write("Idle_timeout_status", "", strUsername);
                                    RPCSettingsini?.Write("idle_timeout_minutes", "", strUsername);
                                    RPCSettingsini?.Write("rs_deployment", "", strUsername);
                                    // MinimizeTray is reset to "0" in General Settings.
                                    // ShowTrayORHide runs after hideTray is blanked but before the
                                    // remaining keys are cleared.
                                    RPCSettingsini?.Write("hideTray", "", strUsername); RPCSettingsini?.Write("MinimizeTray", "0", "General Settings");
                                    ShowTrayORHide();
                                    // file_transfer is set to "0" here, not blanked, so
                                    // FetchFlag12JsonValue applies file transfer as off. The
                                    // unjoined thread below then passes file transfer as on.
                                    RPCSettingsini?.Write("file_transfer", "0", strUsername);
                                    RPCSettingsini?.Write("lock_on_session_end", "", strUsername);
                                    RPCSettingsini?.Write("block_remote_input", "", strUsername);

                                    RPCSettingsini?.Write("flag12_set ", "1", strUsername);
                                    // true forces an empty flag12 value. The method also runs and
                                    // joins its own UpdateComputerSettings call before the
                                    // notifications below.
                                    string strJsonString = FetchFlag12JsonValue(true);
                                    RPCSettingsini?.Write("flag12_value ", strJsonString, strUsername);
                                    try
                                    {
                                        /// if it is not usermode inform service else set event
                                        if (RPCSettingsini.Read("ServiceType", "General Settings").Trim() == "2" || RPCSettingsini.Read("ServiceType", "General Settings").Trim() == "3")
                                        {
                                            // Same mode split as in SavePolicySettings, but the
                                            // whole block is inside try. A failure opening the
                                            // event is logged, and the reset thread below still
                                            // starts.
                                            if (RPCSettingsini.Read("ServiceStarted", "General Settings").Trim() == "1")
                                            {
                                                ////Send message to service if the mode is server mode and the service is started (service mode)
                                                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                                waitHandle.Set();
                                            }
                                            else
                                            {
                                                /// Send the msg to devices event is set because of user input and it is a user mode
                                                if (webSockForHostList != null)
                                                {
                                                    webSockForHostList.SendData(strJsonString);

                                                }
                                                else
                                                {
                                                    RPCSuiteLog.WriteLogFile("Unable to send flga12 msg, Socket was null - WPC");
                                                }
                                                // Since in usermode it  can change in RPCSettings.ini and read it from there we are setting the event
                                                EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                                waitHandle.Set();
                                            }

                                        }
                                        else
                                        {
                                            if (webSockForHostList != null)
                                            {
                                                webSockForHostList.SendData(strJsonString);
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Unable to send flga12 msg, Socket was null - WPC");
                                            }
                                            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCUpdateDeployPackageEvent");
                                            waitHandle.Set();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        RPCSuiteLog.WriteLogFile("E @ Setting RPCUpdateDeployPackageEvent [" + ex.ToString() + "]");
                                    }

                                    Thread t = new Thread(() =>
                                    {


                                        /// Using this since webview2 is requiring the thread to be a STA thread.)
                                        CodecJson.Instance.UpdateComputerSettings(true, true, false, 0,
                                         false, false, true, "", string.Empty);
                                    });
                                    t.SetApartmentState(ApartmentState.STA);
                                    t.Start();


                                }

                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // On thread abort, the handle is closed and the method returns, so the
                            // outer catch never sees it.
                            PolicySettingComputerwaitHandle.Close();
                            PolicySettingComputerwaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Other failures while handling one signal are logged by message only,
                            // and the loop returns to WaitOne. If the failure came after Reset,
                            // that payload is not processed again until the event is set again.
                            RPCSuiteLog.WriteLogFile("Exception at WaitForUpdatePolicySettingComputerEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {

                    // An abort raised while creating the handle also ends the listener.
                    break;
                }
                catch (Exception ex)
                {
                    // Creating the handle failed: wait one second and try again, up to five
                    // failures in total.
                    Thread.Sleep(1000);
                    ErrorCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForUpdatePolicySettingComputerEvent  (" + ErrorCount + ") at WaitForUpdatePolicySettingComputerEvent: " + ex.Message);
                    if (ErrorCount >= 5)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Same listener pattern as WaitForUpdatePolicySettingComputerEvent, on the Global
        /// RPCPolicySetting event and the PolicySetting ini key. It only applies a policy when this
        /// computer's ID is in assigned_computers and has no removal path. An ID missing from the
        /// list leaves the current settings unchanged.
        /// </summary>
        private void WaitForUpdatePolicySettingsEvent()
        {
            // As in the other listener, this counts only failures to create the handle and is
            // never reset. The fifth failure ends the listener.
            int ErrorCount = 0;
            while (true)
            {
                try
                {
                    // A separate event name from the other listener, so a signal meant for one
                    // never wakes the other.
                    EventWaitHandle PolicySettingwaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCPolicySetting");
                    while (true)
                    {
                        try
                        {
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingEvent: Waiting");
                            PolicySettingwaitHandle.WaitOne();
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingEvent Received");
                            // Needed because the event is manual-reset. Without it, WaitOne would
                            // keep returning immediately with the same payload.
                            PolicySettingwaitHandle.Reset();
                            IniFile RPCSettingsini = new IniFile("RPCSettings.ini");
                            string strUsername = RPCSettingsini.Read("Username", "DesktopIconClick");
                            string strPolicySettingComputerResponse = String.Empty;
                            int iCounter = 0;
                            // Same polling as the other listener: up to four reads, one second
                            // apart, ending with an empty string if nothing appears.
                            while (true)
                            {
                                strUsername = RPCSettingsini.Read("Username", "DesktopIconClick");
                                strPolicySettingComputerResponse = RPCSettingsini.Read("PolicySetting", strUsername);
                                if (!string.IsNullOrEmpty(strPolicySettingComputerResponse))
                                {
                                    break;
                                }
                                Thread.Sleep(1000);
                                if (iCounter >= 3)
                                {
                                    RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingEvent - PolicySettingComputerResponse value null from service");
                                    break; // Exit the loop if the interval has elapsed
                                }
                                iCounter++;
                            }
                            RPCSuiteLog.WriteLogFile("WaitForUpdatePolicySettingsEvent - PolicySetting [" + strPolicySettingComputerResponse + "]");

                            // This payload type is read only for assigned_computers, settings and
                            // policy_id. No unassigned list is consulted.
                            var deserializedClass = JsonConvert.DeserializeObject<UPDATEPOLICYSETTINGS>(strPolicySettingComputerResponse);
                            if (deserializedClass != null)
                            {
                                var assignedComputers = deserializedClass.assigned_computers;
                                string SystemMACID = RPCSettingsini.Read("ID", "General Settings");
                                if (string.IsNullOrEmpty(SystemMACID))
                                {
                                    SystemMACID = GetMACAddress(RPCSettingsini.Read("ID", "General Settings").Trim());
                                }
                                string strPrivateTopic = String.Empty;
                                // A null assigned_computers makes FirstOrDefault throw. The inner
                                // catch logs it and the loop goes back to waiting.
                                var assignedComputerfoundItem = assignedComputers.FirstOrDefault(s => s == SystemMACID);
                                if (!string.IsNullOrEmpty(assignedComputerfoundItem))
                                {
                                    // The id is written before SavePolicySettings, so the flag12
                                    // codes use the policy mapping.
                                    RPCSettingsini?.Write("policy_unique_id", deserializedClass.policy_id, strUsername);
                                    if (deserializedClass.settings != null)
                                    {
                                        SavePolicySettings(deserializedClass.settings.blank_host_screen_insession, deserializedClass.settings.idle_timeout_status,
                                         deserializedClass.settings.idle_timeout_minutes, deserializedClass.settings.remote_sound, deserializedClass.settings.hide_tray,
                                         deserializedClass.settings.file_transfer, deserializedClass.settings.lock_host_screen_onsession_end,
                                         deserializedClass.settings.block_remote_input, deserializedClass.policy_id);
                                    }
                                }

                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // Abort handling mirrors the other listener: close the handle and
                            // return.
                            PolicySettingwaitHandle.Close();
                            PolicySettingwaitHandle = null;
                            return;
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception at WaitForUpdatePolicySettingEvent: " + ex.Message);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Handle creation failed: wait one second, count the failure and stop after
                    // five.
                    Thread.Sleep(1000);
                    ErrorCount++;
                    RPCSuiteLog.WriteLogFile("Exception while WaitForUpdatePolicySettingEvent  (" + ErrorCount + ") at WaitForUpdatePolicySettingEvent: " + ex.Message);
                    if (ErrorCount >= 5)
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }
    }
}
