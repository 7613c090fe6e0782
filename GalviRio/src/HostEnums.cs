namespace GalviRio
{
    /// <summary>Host OS codes as the host list carries them (RemoteHostModel.HostOS).</summary>
    public enum OsBits { WINDOWS = 1, MAC = 2, ANDROID = 4, LINUX = 5 }

    /// <summary>Host OS codes as the host list carries them (RemoteHostModel.HostOS).</summary>
    public enum OSType { Windows = 1, Mac = 2, Linux = 5 }

    /// <summary>Host OS codes as the host list carries them (RemoteHostModel.HostOS).</summary>
    public enum HostOS { WINDOWS = 1, Linux = 5 }

    /// <summary>Host states as the host list carries them (RemoteHostModel.HostStatus).</summary>
    public enum MachineStatus { OFFLINE = 0, ONLINE = 1, INSESSION = 2 }

    /// <summary>Host states as the host list carries them (RemoteHostModel.HostStatus).</summary>
    public enum Status { Offline = 0, Online = 1, Connecting = 2 }

    /// <summary>Host states as the host list carries them (RemoteHostModel.HostStatus); a row
    /// that stands for no host of the list is NotAdded.</summary>
    public enum HostStatus { NotAdded = -1, Offline = 0, Online = 1, InSession = 2 }

    /// <summary>Host states as the host list carries them (RemoteHostModel.HostStatus): an idle
    /// (offline) host has no connection in progress.</summary>
    public enum HostStatusValue { Idle = 0 }

    /// <summary>Host states as the host list carries them (RemoteHostModel.HostStatus); a
    /// scheduler pool host that is online is available.</summary>
    public enum RemoteHostStatus { Offline = 0, Available = 1 }

    /// <summary>Result of the Wake-on-LAN calls of CWolClient.</summary>
    public enum enumWOLRetVal { SUCCESSFULL = 0, FAILURE = 1 }

    /// <summary>Message codes the Performance connect hands to the suite's own viewer-message
    /// handler (OnPipeMessageReceivedFromPerfViewer). Assumed: no source gives these numbers.</summary>
    public enum TransferActions { SHOW_AUTH_POPUP = 1, CloseAuthPopupSwitchClassicAccordingly = 2 }

    /// <summary>Command codes of the access-details pipe of the performance service. Assumed: no
    /// source gives this number.</summary>
    public enum RPCAcessDetailsCommandCodes { SHOW_HOST_STATUS = 1 }

    /// <summary>Command codes written to the performance service's access-details pipe; ending the
    /// performance sessions of this host is command 7 ("7|&lt;viewer id&gt;|...").</summary>
    public enum PipeMessageFromViewerToRemotePc { CancelPerformanceHostSession = 7 }

    public class CalvaBexSchedulerPerformance
    {
        /// <summary>Host OS codes as the host list carries them (RemoteHostModel.HostOS).</summary>
        public enum OSTypes { Windows = 1, Mac = 2 }
    }
}
