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

    /// <summary>Host states as the host list carries them (RemoteHostModel.HostStatus); a
    /// scheduler pool host that is online is available.</summary>
    public enum RemoteHostStatus { Offline = 0, Available = 1 }

    /// <summary>Result of the Wake-on-LAN calls of CWolClient.</summary>
    public enum enumWOLRetVal { SUCCESSFULL = 0, FAILURE = 1 }

    /// <summary>Message codes sent to the performance viewer's transfer pipe.</summary>
    public enum TransferActions { SHOW_AUTH_POPUP = 1, CloseAuthPopupSwitchClassicAccordingly = 2 }

    /// <summary>Command codes of the access-details pipe of the performance service.</summary>
    public enum RPCAcessDetailsCommandCodes { SHOW_HOST_STATUS = 1 }

    /// <summary>Message codes the core viewer sends back to the suite over its pipe.</summary>
    public enum PipeMessageFromViewerToRemotePc { CancelPerformanceHostSession = 1 }

    public class CalvaBexSchedulerPerformance
    {
        /// <summary>Host OS codes as the host list carries them (RemoteHostModel.HostOS).</summary>
        public enum OSTypes { Windows = 1, Mac = 2 }
    }
}
