using System;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace GalviRio
{
    /// <summary>
    /// Whiteboard message addressed to one machine and user; the string fields default to empty so
    /// serialization never emits null for them.
    /// </summary>
    public class PerformanceWhiteBoardDataMessageTO
    {
        public string message_type { get; set; } = String.Empty;
        public string to_machine_id { get; set; } = String.Empty;
        public string to_username { get; set; } = String.Empty;
        /// <summary>
        /// No default, so this is null until it is assigned.
        /// </summary>
        public PerformanceWhiteBoardDataMessageToDetails message_details { get; set; }
    }

    public class PerformanceWhiteBoardDataMessageToDetails
    {
        public string type { get; set; } = String.Empty;
        public string whiteboard_data { get; set; } = String.Empty;
    }
}
