#pragma warning disable 1591, 1573, 1572, 1570
using System;
using System.IO.Pipes;
using System.Diagnostics;

namespace GalviRio
{
    /// <summary>
    /// Per-connection state kept by the UI; it holds live pipe and process objects as well as
    /// entered credentials.
    /// </summary>
    public class CodeEngineConnectionDetails
    {
        public string MachineID { get; set; }
        public string UserTopic { get; set; }
        public bool IsConnected { get; set; }
        public int ProccessID { get; set; }
        public string ProxyServer { get; set; }
        /// <summary>
        /// The pipe and process are live handles owned by this connection, so copying this object
        /// shares them rather than duplicating them.
        /// </summary>
        public NamedPipeServerStream NamedPipeServer { get; set; }
        public Process ViewerProcess { get; set; }
        public PerformanceHostConnectionState ConnectionState { get; set; }
        public String PersonalKey { get; set; }
        public String PersonalKeyV2 { get; set; }
        public string WinUserName { get; set; }
        public string WinPassword { get; set; }
        public bool IsRememberTicked { get; set; }
        public bool IsCredentialsSaved { get; set; }
        public string PolicyUniqueId { get; set; }
        public Boolean EnableFT { get; set; }
        public int HostOS { get; set; }
        public int HostVersion { get; set; }
        public string Resource_Scheduler_Id { get; set; }
        public bool isHostServiceDeepIntegrated { get; set; }
        public string HostName { get; set; }
    }
}
