/*
 * Status codes for sending an error report, numbered 1000 through 1006, with
 * SendErrorReportUploadStarted last at 1006.
 */
namespace GalviRio.AWSHelper {
    public enum S3ProgressStatus {
        SendErrorReportStartedProcessing = 1000,
        SendErrorReportInProgress = 1001,
        SendErrorReportNoLog = 1002,
        SendErrorReportFailed = 1003,
        SendErrorReportProgress = 1004,
        SendErrorReportSuccess = 1005,
        SendErrorReportUploadStarted = 1006
    }
}
