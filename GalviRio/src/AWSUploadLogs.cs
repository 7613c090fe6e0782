/*
 * Gathers diagnostic files from a log folder into a zip archive and uploads it to an S3-compatible
 * bucket under a "windows/" date prefix. UploadZipLogsToDrive drives the flow. It builds a client
 * from endpoint and credential values kept in an encrypted file in the log folder, makes sure the
 * target prefix exists, filters the folder's files, zips them with performance settings and logs,
 * uploads the zip, then deletes the local copy. LOG_FOLDER_PATH must be set before CreateAWSClient
 * runs, and DirToUpload before the directory and upload calls, because these fields carry state
 * between the steps. WebException failures restart the loop after a proxy credential prompt or
 * after long sleeps. CreateErrorReportFile and DeleteErrorReportFile write and later remove a
 * timestamped text report, sharing its path through a field.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Transfer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace GalviRio
{
    public class AWSUploadLogs : IDisposable
    {
        #region Variables/Constants
        /// <summary>
        /// Set once by Dispose; the class holds no other disposal state.
        /// </summary>
        private bool disposedValue;
        private string E2BucketName = "remotepc-winunattended-logs";
        /// <summary>
        /// Key prefix inside the bucket. It is set only when UploadZipLogsToDrive gets a non-empty
        /// date folder, so an empty date folder reuses the value from an earlier call on the same
        /// instance, or stays empty.
        /// </summary>
        private string DirToUpload = string.Empty;
        /// <summary>
        /// Log folder passed to UploadZipLogsToDrive. GetAWSDetails and the zip path append names
        /// to it directly, so it must end with a directory separator to point inside the folder.
        /// </summary>
        private string LOG_FOLDER_PATH = string.Empty;
        /// <summary>
        /// Path of the most recent report from CreateErrorReportFile; DeleteErrorReportFile removes
        /// only this one.
        /// </summary>
        private string strReportFilePath = string.Empty;
        private AmazonS3Client AWSClient;
        /// <summary>
        /// Source of the two-digit suffixes CopyFile adds to temporary copies.
        /// </summary>
        private Random RandomNumberGen = new Random();
        #endregion

        #region IDisposable Support
        ~AWSUploadLogs()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only marks the instance disposed. The S3 client is disposed inside UploadZipLogsToDrive
        /// instead.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again after explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Public Methods
        public void CreateErrorReportFile(string sbNewLogData)
        {
            try
            {
                string BasePath = RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath();
                // Millisecond precision keeps reports written within the same second under
                // distinct file names.
                string uniqueTime = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                string reportFileName = "Reportfile_" + uniqueTime + ".txt";
                strReportFilePath = Path.Combine(BasePath, reportFileName);
                // Overwrites any file at that path. If writing throws, the field still holds the
                // new path, so a later delete finds no file and only logs it.
                File.WriteAllText(strReportFilePath, sbNewLogData);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ExWhile creating report file [" + ex.ToString() + "]");
            }
        }
        public void DeleteErrorReportFile()
        {
            // With no report created by this instance, the path is empty and the call only logs.
            if (!string.IsNullOrWhiteSpace(strReportFilePath))
            {
                if (File.Exists(strReportFilePath))
                {
                    Log.WriteLogFile("Start Delete Report File : " + strReportFilePath);
                    DeleteFile(strReportFilePath);
                    Log.WriteLogFile("End Delete Report File : " + strReportFilePath);
                }
                else
                {
                    Log.WriteLogFile("File not exist : " + strReportFilePath);
                }
            }
            else
            {
                Log.WriteLogFile("File not exist - outer : " + strReportFilePath);
            }
        }

        /// <summary>
        /// uniqueID becomes the object key in the bucket. randomNumber only names the local zip and
        /// the performance uploader. dateFolder selects the "windows/" prefix.
        /// </summary>
        public void UploadZipLogsToDrive(string uniqueID, string logFolderPath, string dateFolder, string randomNumber)
        {
            // retrycount counts every WebException caught below. retries counts proxy credential
            // prompts and is capped at one.
            int retrycount = 0;
            int retries = 0;
            while (true)
            {
                try
                {
                    // Must be assigned before CreateAWSClient, because GetAWSDetails reads the
                    // credential file from this folder.
                    LOG_FOLDER_PATH = logFolderPath;
                    // A new client is built on every pass of the loop and disposed at the end of
                    // that pass.
                    CreateAWSClient();
                    if (AWSClient != null)
                    {
                        if (!string.IsNullOrEmpty(dateFolder))
                        {
                            string datefolderName = "windows/" + dateFolder;
                            DirToUpload = datefolderName;
                        }
                        // With no date folder now or earlier, nothing is uploaded and the loop
                        // ends after disposing the client.
                        if (!string.IsNullOrEmpty(DirToUpload))
                        {
                            CreateAwsDirectory();
                            try
                            {
                                // Any exception in this block, a WebException from the upload
                                // included, is logged by the inner catch and never reaches the
                                // retry logic below. Only failures from client or directory
                                // creation are retried.
                                List<string> logFilesList = GetAllLogFiles(logFolderPath);

                                //Zip Logs folder
                                string zipFilePath = logFolderPath + uniqueID + randomNumber + ".zip";
                                //Upload zip files
                                string zipFileName = uniqueID + ".zip";
                                if (logFilesList != null && logFilesList.Count > 0)
                                {
                                    // Example: uniqueID "abc" and randomNumber "42" give a local
                                    // file named logFolderPath + "abc42.zip", uploaded under the
                                    // key "abc.zip".
                                    Log.WriteLogFile("Start Create Zip : " + zipFilePath);
                                    // Creat s3 compatible logs uploader object
                                    AWSHelper.S3CompatibleLogUploader performanceS3Uploader = new AWSHelper.S3CompatibleLogUploader(randomNumber);
                                    // CreateZip first deletes any existing file at zipFilePath, so
                                    // a leftover zip from an earlier run is replaced.
                                    CreateZip(logFilesList, zipFilePath, performanceS3Uploader);
                                    Log.WriteLogFile("End Create Zip : " + zipFilePath);
                                    Log.WriteLogFile("Start Upload Zip : " + zipFilePath);
                                    UploadFileToBucket(zipFileName, zipFilePath);
                                    Log.WriteLogFile("End Upload Zip : " + zipFilePath);
                                    Log.WriteLogFile("Start Delete Zip : " + zipFilePath);
                                    // Runs only when the upload returns normally. A throwing
                                    // upload jumps to the inner catch and leaves the zip on disk.
                                    DeleteFile(zipFilePath);

                                    try
                                    {
                                        // Cleanup of the uploader's own working directory. A
                                        // failure here is logged and does not undo the finished
                                        // upload.
                                        performanceS3Uploader.DeletePerformanceLogDirectory();
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLogFile("Exception @ AWSUploadLogs : DeletePerformanceLogDirectory " + ex.ToString());
                                    }

                                    Log.WriteLogFile("End Delete Zip");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLogFile("E @ UploadZipLogsToDrive log files : " + ex.ToString());
                            }
                        }

                        // Disposed only when the pass ends without an escaping exception.
                        AWSClient.Dispose();
                    }
                }
                catch (WebException wex)
                {
                    retrycount++;
                    Log.WriteLogFile("E @ UploadZipLogsToDrive : " + wex.ToString());
                    Log.WriteLogFile("retrycount : " + retrycount.ToString());
                    string isLocalProxyAutomated = ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings");
                    var httpResponse = wex.Response as HttpWebResponse;
                    // A 407 proxy response gets one credential prompt, and only when the automated
                    // local proxy setting is "1". The saved username and password are cleared
                    // first. If the dialog returns true the loop retries at once; otherwise the
                    // method exits.
                    if (httpResponse != null && httpResponse.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        if (isLocalProxyAutomated == "1" && retries < 1)
                        {
                            ConfigurationIniFile.GetInstance.Write("username", "", "Proxy Settings");
                            ConfigurationIniFile.GetInstance.Write("password", "", "Proxy Settings");

                            if (CommonMethods.GetInstance.LaunchProxyAuthDialogWindow())
                            {
                                retries++;
                                continue;    // Goes back to the 'while' loop
                            }

                            Log.WriteLogFile("User system behind local proxy, user not ready to give credentials, so log files upload failed");
                        }
                    }
                    else if (retrycount == 1)
                    {
                        // 1800000 ms is a 30-minute wait before the second attempt after the first
                        // non-proxy WebException.
                        Thread.Sleep(1800000);
                        continue;
                    }
                    else if (retrycount == 2)
                    {
                        // 3600000 ms is a 60-minute wait before the third attempt.
                        Thread.Sleep(3600000);
                        continue;
                    }
                    else
                    {
                        // A third non-proxy WebException records the failure flag in the
                        // configuration and ends the loop. A 407 that is not retried does not set
                        // this flag.
                        ConfigurationIniFile.GetInstance.Write("Fbfailed", "1", "General Settings");
                    }
                }

                // Exit loop under normal conditions
                break;
            }
        }
        #endregion

        #region AWS Helper
        /// <summary>
        /// If the credential file is missing or unreadable, the three values stay empty strings and
        /// are passed to the client as they are. ForcePathStyle puts the bucket name in the URL
        /// path instead of the host name, as some S3-compatible endpoints require.
        /// </summary>
        private void CreateAWSClient()
        {
            string ka = string.Empty;
            string ks = string.Empty;
            string pe = string.Empty;

            GetAWSDetails(ref ka, ref ks, ref pe);

            // ka and ks become the access key pair, and pe becomes the service endpoint URL.
            AmazonS3Config s3Config = new AmazonS3Config
            {
                ServiceURL = pe,
                ForcePathStyle = true
            };

            AWSCredentials awsCreds = new BasicAWSCredentials(ka, ks);

            AWSClient = new AmazonS3Client(awsCreds, s3Config);
        }
        private void CreateAwsDirectory()
        {
            // Creates the prefix only when it is missing, so repeated uploads with the same date
            // folder reuse it.
            S3DirectoryInfo objS3DirectoryInfo = new S3DirectoryInfo(AWSClient, E2BucketName, DirToUpload);
            if (!objS3DirectoryInfo.Exists)
            {
                objS3DirectoryInfo.Create();
            }
        }

        private void UploadFileToBucket(string FileNameInS3, string LocalPath)
        {
            TransferUtility utility = new TransferUtility(AWSClient);
            TransferUtilityUploadRequest request = new TransferUtilityUploadRequest();
            // The prefix is carried in BucketName, not in Key, so the key is just the zip file
            // name.
            request.BucketName = E2BucketName + "/" + DirToUpload;
            request.Key = FileNameInS3;
            request.FilePath = LocalPath;
            utility.Upload(request);
        }
        #endregion
        /// <summary>
        /// Lists only files directly inside logFolderPath, without subfolders, and then narrows the
        /// list by path length and extension.
        /// </summary>
        private List<string> GetAllLogFiles(string logFolderPath)
        {
            List<string> logFilesList = Directory.EnumerateFiles(logFolderPath).ToList();

            // Drops full paths of 260 characters or more, the classic Windows path limit.
            logFilesList = logFilesList.Where(x => x.Length < 260).ToList();

            List<string> Exts = new List<string>() { ".txt", ".log", ".ini", ".xml", ".rpc", ".rpc_inc", ".uirpc", ".uirpc_inc", ".uird", ".uird_inc" };
            // List.Contains compares case-sensitively, so "app.LOG" is excluded while "app.log" is
            // kept.
            logFilesList = logFilesList.Where(x => Exts.Contains(new FileInfo(x).Extension)).ToList();

            //to get RPC file path
            try
            {
                // The printer test file from the temp folder is added if present, bypassing the
                // length and extension filters. Any error here is ignored.
                string printTestFilepath = Path.GetTempPath().TrimEnd('\\') + "\\Print_log\\RpcPrinter_test.txt";
                if (File.Exists(printTestFilepath))
                {
                    logFilesList.Add(printTestFilepath);
                }
            }
            catch (Exception) { }


            return logFilesList;
        }

        private void CreateZip(List<string> logFilesList, string zipFilePath, AWSHelper.S3CompatibleLogUploader performanceS3Uploader)
        {
            // ZipFile.Open in Create mode fails if the file already exists, so any old zip is
            // removed first.
            DeleteFile(zipFilePath);
            // Exact-name matches in either listed casing; a name like "rpcsettings.ini" is not in
            // the list and keeps its own name.
            List<string> INIFiles = new List<string>() { "RPCSettings.ini", "HostDesc.ini", "RPCConfig.ini", "RPCSettings.INI", "HostDesc.INI", "RPCConfig.INI" };
            
            // Disposing the archive writes it out. Each of the three steps catches its own
            // exceptions, so one failing step does not stop the others or lose the archive.
            using (ZipArchive zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                // Update Log Files
                UpdateLogFilesIntoZip(logFilesList, INIFiles, zip);
                // Update Performance Settings Json Files
                UpdatePerformanceJsonFilesIntoZip(zip);
                // Update Performance Logs
                UpdatePerformanceLogFilesIntoZip(zip, performanceS3Uploader);
            }
        }

        // Update Log Files
        private void UpdateLogFilesIntoZip(List<string> logFilesList, List<string> INIFiles, ZipArchive zip)
        {
            // An exception outside the per-file try ends the loop, and the remaining files are not
            // added.
            try
            {
                foreach (var logFilePath in logFilesList)
                {
                    string fileName = Path.GetFileName(logFilePath);

                    // Listed settings files are stored under different entry names; every other
                    // file keeps its own file name.
                    if (INIFiles.Contains(fileName))
                    {
                        if (fileName == "RPCSettings.ini" || fileName == "RPCSettings.INI")
                        {
                            fileName = "gtntsei.dat";
                        }
                        else if (fileName == "HostDesc.ini" || fileName == "HostDesc.INI")
                        {
                            fileName = "escdohts.dat";
                        }
                        else if (fileName == "RPCConfig.ini" || fileName == "RPCConfig.INI")
                        {
                            fileName = "nigfoc.dat";
                        }
                    }
                    try
                    {

                        // When adding the file directly throws, a copy is made next to it and the
                        // copy is zipped instead. A failure on the copy is ignored, so that file
                        // is simply left out.
                        zip.CreateEntryFromFile(logFilePath, fileName, CompressionLevel.Optimal);
                    }
                    catch (Exception ex)
                    {
                        // CopyFile returns the destination path even when copying failed.
                        // DeleteFile then finds nothing to remove.
                        string copiedLocalPath = CopyFile(logFilePath);
                        try
                        {
                            zip.CreateEntryFromFile(copiedLocalPath, fileName, CompressionLevel.Optimal);
                        }
                        catch (Exception) { }
                        DeleteFile(copiedLocalPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateLogFilesIntoZip : " + ex.ToString());
            }
        }

        // Update performance files
        private void UpdatePerformanceJsonFilesIntoZip(ZipArchive zip)
        {
            // local helper to add a JSON (or any simple) file
            void AddFileToZip(string sourcePath, string entryName)
            {
                // Missing settings files are skipped without logging.
                if (!File.Exists(sourcePath))
                    return;

                try
                {
                    zip.CreateEntryFromFile(
                        sourcePath,
                        entryName,
                        CompressionLevel.Optimal);
                }
                catch (Exception)
                {
                    // Stays null if CopyFile throws, so the finally block deletes only a copy that
                    // was actually named.
                    string tempCopy = null;
                    try
                    {
                        // fallback: copy & then zip the temp
                        tempCopy = CopyFile(sourcePath);
                        zip.CreateEntryFromFile(
                            tempCopy,
                            entryName,
                            CompressionLevel.Optimal);
                    }
                    catch (Exception ex2)
                    {
                        Log.WriteLogFile($"E @ AddFileToZip({entryName}): {ex2}");
                    }
                    finally
                    {
                        // ensure we clean up the temp if it was created
                        if (!string.IsNullOrEmpty(tempCopy))
                            DeleteFile(tempCopy);
                    }
                }
            }

            // The Host and Viewer sources are both named settings.json, so the entries get
            // prefixes to stay distinct. A full suite adds all three entries.
            try
            {
                // only for Host-type products
                if (ProductInfo.ProductType != ProductTypeEnum.Host)
                    return;

                // 1) Host settings
                if (RemotePCMainUI.GetInstance.IsFullSuite()
                    || RemotePCMainUI.GetInstance.IsRegularHost())
                {
                    string hostFolder = Path.Combine(
                        RemotePCMainUI.GetInstance.strApplicationDataFolderPath,
                        "RemotePC Performance Host");

                    AddFileToZip(
                        Path.Combine(hostFolder, "settings.json"),
                        "Hostsettings.json");

                    AddFileToZip(
                        Path.Combine(hostFolder, "proxySettings.json"),
                        "HostproxySettings.json");
                }

                // 2) Viewer settings
                if (RemotePCMainUI.GetInstance.IsViewerOnly()
                    || RemotePCMainUI.GetInstance.IsFullSuite())
                {
                    string viewerFolder = Path.Combine(
                        RemotePCMainUI.GetInstance.strApplicationDataFolderPath,
                        "RemotePC Performance Viewer");

                    AddFileToZip(
                        Path.Combine(viewerFolder, "settings.json"),
                        "Viewersettings.json");

                    // no proxySettings.json for viewer
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdatePerformanceJsonFilesIntoZip : " + ex.ToString());
            }
        }
        //Update performance log files
        private void UpdatePerformanceLogFilesIntoZip(ZipArchive zip, AWSHelper.S3CompatibleLogUploader performanceS3Uploader)
        {

            try
            {
                Log.WriteLogFile("Start Create Perf Zip");

                // Every installation that is not a regular host, full suite included, collects the
                // viewer-side performance logs.
                bool forViewer = !RemotePCMainUI.GetInstance.IsRegularHost();
                performanceS3Uploader.CopyandZipLogs(forViewer, zip);

                Log.WriteLogFile("End Create Perf Zip");

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdatePerformanceLogFilesIntoZip : " + ex.ToString());
            }
        }
        /// <summary>
        /// Copies the file beside itself with a random suffix and overwrites any file of that name.
        /// Example: "C:\logs\app.log" becomes "C:\logs\app_57.log". A copy failure is logged, and
        /// the path is still returned.
        /// </summary>
        private string CopyFile(string localFilePath)
        {

            FileInfo fileinfo = new FileInfo(localFilePath);

            string directory = fileinfo.DirectoryName;
            string filenamewithoutext = Path.GetFileNameWithoutExtension(localFilePath);
            string ext = fileinfo.Extension;
            string randomnumber = Get2DigitRandomNumber();

            string sourcePath = localFilePath;
            string destPath = directory + "\\" + filenamewithoutext + "_" + randomnumber + ext;
            try
            {
                File.Copy(sourcePath, destPath, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ AWSUploadLogs : CopyFile " + ex.ToString());
            }
            return destPath;
        }
        private void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ AWSUploadLogs : DeleteFile " + ex.ToString());
            }
        }
        private string Get2DigitRandomNumber()
        {
            // The upper bound of Next is exclusive, so suffixes range from 10 to 98.
            return RandomNumberGen.Next(10, 99).ToString();
        }

        #region AWS Credentials Helpers
        /// <summary>
        /// Reads the whole credential file, AES-decrypts it, Base64-decodes the result to UTF-8
        /// JSON and deserializes it. The three fields are copied into the refs. At any empty stage
        /// it logs and leaves the refs untouched.
        /// </summary>
        private void GetAWSDetails(ref string ka, ref string ks, ref string pe)
        {
            string filename = LOG_FOLDER_PATH + "rpcdattemp.dat";
            if (File.Exists(filename))
            {
                using (var sr = new StreamReader(filename))
                {
                    string encRPCJson = sr.ReadToEnd();
                    string rpcJson = string.Empty;

                    if (!string.IsNullOrEmpty(encRPCJson))
                    {
                        rpcJson = GetValues(encRPCJson);

                        if (!string.IsNullOrEmpty(rpcJson))
                        {
                            AWSRPCClass awsobj = new AWSRPCClass();
                            try
                            {
                                // If deserialization throws, the pre-built empty instance remains,
                                // so the refs receive empty strings. Null results only from JSON
                                // that is literally null.
                                awsobj = JsonConvert.DeserializeObject<AWSRPCClass>(rpcJson);
                            }
                            catch (Exception) { }

                            if (awsobj != null)
                            {
                                ka = awsobj.ka;
                                ks = awsobj.ks;
                                pe = awsobj.pe;
                            }
                            else
                            {
                                Log.WriteLogFile("AWS AwsObj is null");
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("AWS Json is Empty");
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("AWS EncJson is Empty");
                    }
                }
            }
            else
            {
                Log.WriteLogFile("AWS File doesn't Exists");
            }
        }
        /// <summary>
        /// Two-stage decode, AES first and then Base64. Any failure gives an empty string, which
        /// GetAWSDetails treats as empty JSON.
        /// </summary>
        private string GetValues(string encPwd)
        {
            string value = string.Empty;
            if (!string.IsNullOrEmpty(encPwd))
            {
                try
                {
                    string aesDecrypted = AesDecrypt(encPwd);
                    value = Base64DataToPlain(aesDecrypted);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ GetValues : " + ex.ToString());
                }
            }
            return value;
        }
        /// <summary>
        /// Exceptions from the key decryption are logged, and the empty string is returned.
        /// </summary>
        private string AesDecrypt(string value)
        {
            string returnStr = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        return CommonMethods.AesHostKeyDecrypt(value);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ TESTSEACED : " + ex.ToString());
                }
            }
            return returnStr;
        }
        /// <summary>
        /// Invalid Base64 input is logged and yields an empty string.
        /// </summary>
        private string Base64DataToPlain(string base64Pwd)
        {
            string objPwd = string.Empty;
            if (!string.IsNullOrEmpty(base64Pwd))
            {
                try
                {
                    byte[] pwdData = Convert.FromBase64String(base64Pwd);
                    objPwd = Encoding.UTF8.GetString(pwdData);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Base64DataToPlain : " + ex.ToString());
                }
            }
            return objPwd;
        }
        #endregion

        /// <summary>
        /// Json.NET binds the JSON properties to these public fields by name.
        /// </summary>
        private class AWSRPCClass
        {
            #region Variables/Constants
            public string ka = string.Empty;
            public string ks = string.Empty;
            public string pe = string.Empty;
            #endregion
        }
    }
}
