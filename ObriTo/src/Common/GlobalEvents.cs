using System;
using System.Collections.Concurrent;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace ObriTo.Common
{
    /// <summary>
    /// The named events ("Global\..." names) the suite shares with the service, the desktop
    /// shortcut program and the viewers. An event is created when it does not exist yet, open to
    /// every user, manual-reset like the others the suite creates.
    /// </summary>
    public class GlobalEvents
    {
        private static readonly GlobalEvents instance = new GlobalEvents();
        private readonly ConcurrentDictionary<string, EventWaitHandle> setEvents = new ConcurrentDictionary<string, EventWaitHandle>();

        public static GlobalEvents GetInstance
        {
            get { return instance; }
        }

        public EventWaitHandle GetGlobalEventHandle(string name)
        {
            try
            {
                EventWaitHandleSecurity security = new EventWaitHandleSecurity();
                security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    EventWaitHandleRights.FullControl, AccessControlType.Allow));
                bool createdNew;
                return new EventWaitHandle(false, EventResetMode.ManualReset, name, out createdNew, security);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ GetGlobalEventHandle " + name + ": " + ex.Message);
                return new EventWaitHandle(false, EventResetMode.ManualReset, name);
            }
        }

        public void SetGlobalEvent(string name)
        {
            try
            {
                // The handle is kept, so the signalled event outlives this call until the
                // program that waits for it has seen it.
                EventWaitHandle handle = setEvents.GetOrAdd(name, GetGlobalEventHandle);
                handle.Set();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("E @ SetGlobalEvent " + name + ": " + ex.Message);
            }
        }
    }
}
