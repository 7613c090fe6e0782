namespace GalviRio
{
    /// <summary>
    /// The suite's log under the name the GalviRio code calls it by: WriteLogFile and WriteIncLogFile
    /// of RPCSuiteLog.
    /// </summary>
    public class Log : ObriTo.RPCSuiteLog
    {
    }
}
