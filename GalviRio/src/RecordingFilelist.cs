/*
 * Holds one recorded file's name, last write time, location and size.
 */
using System;

public class RecordingFilelist
{
    public string name { get; set; }
    public DateTime LastWrittenTime { get; set; }
    public string location { get; set; }
    public long size { get; set; }
}
