/*
 * Tags which kind of connection a host reply is for, from Default 0 to SchedulerVideoChat 8.
 */
namespace GalviRio {
    public enum ResponseFromHostMessageTo {
        Default,
        PerformanceConnection,
        FileTransfer,
        WhiteBoard,
        Chat,
        SchedulerConnection,
        SchedulerFileTransfer,
        SchedulerCommandLine,
        SchedulerVideoChat
    }
}
