using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviRio
{
    /// <summary>
    /// Fetches the account's groups from the broker and publishes them on RemotePCMainUI as
    /// GroupsList, in the order the broker gives; the default group ("-1") is placed before the
    /// user's groups.
    /// </summary>
    public class GroupsAPICall : IDisposable
    {
        /// <summary>
        /// Tries at most 5 times; it stops early on success, on an empty response or once the user
        /// is logged out.
        /// </summary>
        public void GetGroupListFromBroker(bool isFromInternetFluctuation)
        {
            Log.WriteLogFile("GetGroupListFromBroker Start");
            int noOfTries = 0;
            try
            {
                while (noOfTries < 5)
                {
                    if (ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") != "true")
                    {
                        Log.WriteLogFile("GetGroupListFromBroker User is Logged Out");
                        break;
                    }
                    string strUsername = ConfigurationIniFile.GetInstance.Read("Username", "DesktopIconClick");
                    string viewerAT = ConfigurationIniFile.GetInstance.Read("ViewerAT", "AT");
                    string topic = ConfigurationIniFile.GetInstance.Read(strUsername, "AT");
                    string postParameter = "token=" + viewerAT + "&proxy_topic=" + topic + SetupProductTypeMapping.GetInstance.AppendProductCode();
                    bool isSuccess = false;
                    string response = string.Empty;
                    string responseStatus = string.Empty;
                    using (WEBAPI objWINAPICall = new WEBAPI(12000))
                    {
                        isSuccess = objWINAPICall.ExecuteGetUrl(SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.Groups), postParameter, ref response, ref responseStatus, RemotePCMainUI.SubscribeBy.GroupAPI);
                    }
                    if (isSuccess)
                    {
                        Log.WriteLogFile("Groups Success");
                        if (!string.IsNullOrEmpty(response))
                        {
                            ProcessGroupsJson(JsonConvert.DeserializeObject<GroupsJsonData>(response));
                        }
                        break;
                    }
                    Log.WriteLogFile("GetGroupListFromBroker Failed : " + responseStatus);
                    noOfTries++;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ GetGroupListFromBroker [" + ex.ToString() + "]");
            }
            Log.WriteLogFile("GetGroupListFromBroker End");
        }

        private void ProcessGroupsJson(GroupsJsonData groupsJsonData)
        {
            if (groupsJsonData?.status == "OK" && groupsJsonData.message != null)
            {
                List<GroupModel> groups = groupsJsonData.message.Where(x => x != null).ToList();
                int index = 0;
                foreach (GroupModel group in groups)
                {
                    group.Index = group.TeamId == "-1" ? -1 : index++;
                }
                RemotePCMainUI.GetInstance.GroupsList = groups;
            }
        }

        public void Dispose()
        {
        }
    }
}
