using System;
using System.IO;
using System.IO.Compression;

namespace GalviRio.AWSHelper
{
    /// <summary>
    /// Puts the performance viewer's or performance host's log folder into the error-report zip:
    /// the logs are copied to a folder of their own first (a running program keeps its log open),
    /// and that copy is deleted once the zip is uploaded.
    /// </summary>
    public class S3CompatibleLogUploader
    {
        private const string PerformanceHostFolderName = "RemotePC Performance Host";
        private const string PerformanceViewerFolderName = "RemotePC Performance Viewer";
        private const string LogFolderName = "Logs";
        private readonly string copyFolderPath;

        public S3CompatibleLogUploader(string randomNumber)
        {
            copyFolderPath = Path.Combine(Path.GetTempPath(), "PerformanceLogs" + randomNumber);
        }

        public void CopyandZipLogs(bool forViewer, ZipArchive zip)
        {
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string productFolder = forViewer ? PerformanceViewerFolderName : PerformanceHostFolderName;
            string logFolderPath = Path.Combine(programData, productFolder, LogFolderName);
            if (!Directory.Exists(logFolderPath))
            {
                Log.WriteLogFile("S3CompatibleLogUploader : no performance log folder [" + logFolderPath + "]");
                return;
            }
            Directory.CreateDirectory(copyFolderPath);
            foreach (string logFile in Directory.GetFiles(logFolderPath))
            {
                try
                {
                    string copyPath = Path.Combine(copyFolderPath, Path.GetFileName(logFile));
                    using (FileStream source = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (FileStream target = new FileStream(copyPath, FileMode.Create, FileAccess.Write))
                    {
                        source.CopyTo(target);
                    }
                    zip.CreateEntryFromFile(copyPath, productFolder + "/" + Path.GetFileName(logFile));
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("Exception @ CopyandZipLogs [" + logFile + "] : " + ex.Message);
                }
            }
        }

        public void DeletePerformanceLogDirectory()
        {
            if (Directory.Exists(copyFolderPath))
            {
                Directory.Delete(copyFolderPath, true);
            }
        }
    }
}
