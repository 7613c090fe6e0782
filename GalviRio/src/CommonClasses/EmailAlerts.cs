/*
 * Sends an email-alert notice to a web endpoint when a computer is added, removed, renamed,
 * disabled or moved. SendEmailAlertsAPICall fills the token and proxy topic of an EmailAlertData
 * from ConfigurationIniFile. It then asks GetGetEmailAlertsPostData for a URL-encoded form body
 * and GetEmailAlertsUrl for the endpoint matching the command, and posts the body through WEBAPI.
 * Every failure path, including exceptions, ends in a log line rather than a thrown error, and the
 * caller gets no result back.
 */
using System;

namespace GalviRio.CommonClasses
{
    public class EmailAlerts
    {
        /// <summary>
        /// Overwrites Token and ProxyTopic on the passed object before building the body, so any
        /// values the caller put in those two fields are replaced.
        /// </summary>
        public void SendEmailAlertsAPICall(EmailAlertData emailAlertData)
        {
            try
            {
                if (emailAlertData != null)
                {
                    emailAlertData.Token = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    // The username read here is the key used for the proxy topic on the next line,
                    // so these two reads must stay in this order.
                    string username = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    emailAlertData.ProxyTopic = ConfigurationIniFile.GetInstance.Read(username, "AT");

                    string postData = GetGetEmailAlertsPostData(emailAlertData.command, emailAlertData);

                    bool isSuccess = false;
                    string result = "", headerString = "";

                    string getUrl = GetEmailAlertsUrl(emailAlertData.command);
                    // The post is made only when both the URL and the body are non-empty. When
                    // both are empty, only the URL message is logged, because the else-if stops at
                    // the first match.
                    if (!string.IsNullOrEmpty(getUrl) && !string.IsNullOrEmpty(postData))
                    {
                        using (WEBAPI webApi = new WEBAPI(12000))
                        {
                            isSuccess = webApi.ExecutePostURL(getUrl, postData, ref result, ref headerString, true, RemotePCMainUI.SubscribeBy.Deafult);
                        }
                    } 
                    else
                    {
                        if (string.IsNullOrEmpty(getUrl))
                        {
                            Log.WriteLogFile("SendEmailAlerts Url is Empty");
                        }
                        else if (string.IsNullOrEmpty(postData))
                        {
                            Log.WriteLogFile("SendEmailAlerts PostData is Empty");
                        }
                    }
                    // Runs whether or not a post was attempted, so a skipped post is logged with
                    // status False and an empty result.
                    Log.WriteLogFile("SendEmailAlerts : " + emailAlertData.command.ToString() + ", status : " + isSuccess.ToString() + " , result : " + result);
                }
                else
                {
                    Log.WriteLogFile("SendEmailAlerts emailAlertData is Null");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ EmailAlerts - SendEmailAlerts : " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the token, proxy_topic, viewer_pt and computer_name pairs, with viewer_pt given
        /// the same ProxyTopic value as proxy_topic. It then adds one extra pair for rename or
        /// move, and finally the product-code suffix. If an exception occurs midway, the partly
        /// built string is returned and may still be non-empty.
        /// </summary>
        private string GetGetEmailAlertsPostData(EmailAlertsCommand command, EmailAlertData emailAlertData)
        {
            string postData = string.Empty;
            try
            {
                postData += System.Web.HttpUtility.UrlEncode("token") + "=" + System.Web.HttpUtility.UrlEncode(emailAlertData.Token) +
                        "&" + System.Web.HttpUtility.UrlEncode("proxy_topic") + "=" +
                        System.Web.HttpUtility.UrlEncode(emailAlertData.ProxyTopic) + "&" + System.Web.HttpUtility.UrlEncode("viewer_pt") + "=" +
                        System.Web.HttpUtility.UrlEncode(emailAlertData.ProxyTopic) + "&" + System.Web.HttpUtility.UrlEncode("computer_name") + "=" +
                        System.Web.HttpUtility.UrlEncode(emailAlertData.ComputerName);

                if (command == EmailAlertsCommand.RenameComputer)
                {
                    postData += "&" + System.Web.HttpUtility.UrlEncode("new_computer_name") + "=" +
                        System.Web.HttpUtility.UrlEncode(emailAlertData.NewComputerName);
                }
                else if (command == EmailAlertsCommand.MoveComputer)
                {
                    postData += "&" + System.Web.HttpUtility.UrlEncode("moved_to_group") + "=" +
                        System.Web.HttpUtility.UrlEncode(emailAlertData.DestinationGroup);
                }
                // Whatever AppendProductCode returns is concatenated directly, with no separator
                // added here.
                postData += SetupProductTypeMapping.GetInstance.AppendProductCode();

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ EmailAlerts - GetGetEmailAlertsPostData : " + ex.ToString());
            }
            return postData;
        }

        /// <summary>
        /// Maps each of the five commands to its WebUrlEnum entry. Any other value, or an
        /// exception, yields the empty string, which the caller logs as an empty URL and does not
        /// post.
        /// </summary>
        private string GetEmailAlertsUrl(EmailAlertsCommand command)
        {
            string url = string.Empty;
            try
            {
                switch (command)
                {
                    case EmailAlertsCommand.AddComputer:
                        return SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.AddComputerEmailAlerts);                        
                    case EmailAlertsCommand.RemoveComputer:
                        return SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RemoveComputerEmailAlerts);
                    case EmailAlertsCommand.RenameComputer:
                        return SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.RenameComputerEmailAlerts);
                    case EmailAlertsCommand.DisabledComputer:
                        return SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.DisabledComputerEmailAlerts);
                    case EmailAlertsCommand.MoveComputer:
                        return SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.MoveComputerEmailAlerts);
                    default: break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ EmailAlerts - GetEmailAlertsUrl : " + ex.ToString());
            }
            return url;
        }
    }

    /// <summary>
    /// Carries the input for one alert. The caller sets command and ComputerName, plus
    /// NewComputerName for a rename or DestinationGroup for a move; Token and ProxyTopic are filled
    /// in by SendEmailAlertsAPICall.
    /// </summary>
    public class EmailAlertData
    {
        public EmailAlertsCommand command;
        public string ComputerName;
        public string Token;
        public string ProxyTopic;
        public string NewComputerName;
        public string DestinationGroup;
    }
}
