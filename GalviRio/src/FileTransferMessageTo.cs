namespace GalviRio
{
    /// <summary>
    /// Tells the host that a file transfer to it is being launched (a MESSAGE_TO on the suite's
    /// websocket, the form the host answers for file transfer).
    /// </summary>
    public class FileTransferMessageTo
    {
        public void SendMessageToHost(RemoteHostModel hostItem, bool isLanConnection)
        {
            Log.WriteLogFile("File Transfer : MsgTo to " + hostItem.HostName + " LAN [" + isLanConnection.ToString() + "]");
            RemotePCMainUI.GetInstance.SendFileTransferStartMessageToRPCHost(hostItem.MachineID, hostItem.UserName, hostItem.HostOS, hostItem.iHostVersion, false);
        }
    }
}
