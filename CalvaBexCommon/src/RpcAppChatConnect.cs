/*
 * Starts the chat tool in its two roles and checks whether one is running. The server role is
 * launched in the current user session and its process id is recorded under ReferenceID. The
 * client role is only described as a ProcessStartInfo and handed to the active process list under
 * that key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CalvaBex.Common
{
    public class RpcAppChatConnect : RpcAppToolsConnectBase
    {

        private const string RPCChatAppName = "Chat.exe";
        public void startChatAppServer(RpcAppChatFTUStartParam param)
        {
            try
            {
                string cmdArgs = param.GetAppChatCommandSever();

                // The tool path is quoted so spaces in the tools directory do not split it; the
                // arguments already arrive as one quoted token.
                var execPath = "\"" + Path.Combine(GetRpcAppToolsDir(), RPCChatAppName) + "\" " + cmdArgs;

                int procId = 0;

                // The process id is recorded only after a successful launch; a false result
                // records and logs nothing.
                if (ProcessAsUser.LaunchInUserSession(execPath, GetCurrentSessionId(), out procId, 5, false))
                {
                    AddtoActiveProcessList(param.ReferenceID, procId);
                    LogWriter.Debug("Chat Server started with args: " + cmdArgs + " ,ReferenceID : " + param.ReferenceID);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while starting chat server: " + ex.Message);
            }
        }

        public void startChatAppClient(RpcAppChatFTUStartParam param)
        {
            try
            {
                var psi = new ProcessStartInfo();
                psi.UseShellExecute = false;
                psi.FileName = "\"" + Path.Combine(GetRpcAppToolsDir(), RPCChatAppName) + "\"";

                var args = param.GetAppChatCommandClient();
                psi.Arguments = args;
                AddtoActiveProcessList(param.ReferenceID, psi);
                LogWriter.Debug("Starting chat client with arguments: " + args);
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception while starting chat client: " + ex.Message);
            }
        }

        public override bool IsAppRunning(string machineId)
        {
            LogWriter.Debug(ServerName + " Proces exists checking with machineId : " + machineId);
            bool running = false;
            try
            {
                Mutex mut;
                // True only when a named mutex called exactly machineId exists. The opened handle
                // is disposed at once so this check does not keep the mutex alive, and any
                // exception counts as not running.
                running = Mutex.TryOpenExisting(machineId, out mut);
                if (mut != null) mut.Dispose();
            }
            catch { }

            return running;
        }

        public override string ServerName
        {
            get
            {
                return "Chat";
            }
        }
    }
}
