/*
 * Describes a host-removal reply: status, code, a message with a numeric result and description,
 * plus an error count and a list of error descriptions.
 */
using System.Collections.Generic;


    public class Error
    {
        public string description { get; set; }
    }

    public class RemoveHost
    {
        public string status { get; set; }
        public int code { get; set; }
        public RemoveHostMessage message { get; set; }
        public int errorsCount { get; set; }
        public List<Error> errors { get; set; }
    }

    public class RemoveHostMessage
    {
        public int message { get; set; }
        public string desc { get; set; }
    }
