/*
 * Plain data holders made only of string auto-properties, one of which nests another holder. The
 * snake-case property names match JSON keys one-to-one when a serializer maps by name.
 */
namespace GalviRio
{
    public class OTPErrorReportClass
    {
        public string from_machine_id { get; set; }
        public string hostdesc { get; set; }
        public string from_username { get; set; }
        public string type { get; set; }
        public string username { get; set; }
        public string sub_folder_path { get; set; }
        public string comments { get; set; }
    }

    /// <summary>
    /// A message wrapper whose message_details repeats three of the report's fields: type, hostdesc
    /// and sub_folder_path.
    /// </summary>
    public class OTPErrorReportClassMsgToClass
    {
        public string message_type { get; set; }
        public string to_machine_id { get; set; }
        public string to_username { get; set; }
        public OTPErrorReportMessageDetails message_details { get; set; }
    }

    public class OTPErrorReportMessageDetails
    {
        public string type { get; set; }
        public string hostdesc { get; set; }
        public string sub_folder_path { get; set; }
    }
}
