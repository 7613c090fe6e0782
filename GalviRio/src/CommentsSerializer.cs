/*
 * Plain property classes shaped to the JSON of comment responses, with Newtonsoft.Json imported
 * for deserializing them. Property names in the response classes match their JSON keys as written,
 * snake_case included. CommentsData is a separate display-side shape carrying a brush for the user
 * name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace GalviRio
{
    public class CommentsData
    {
        public string UserName { get; set; }
        public string DateTime { get; set; }
        public string Comment { get; set; }

        public string IsSuperAdmin { get; set; }
        public string NoteOwnerProxyTopic { get; set; }

        /// <summary>
        /// Each new instance parses the hex string into its own brush, and the setter can replace
        /// it.
        /// </summary>
        public SolidColorBrush UserNameForeGround { get; set; } = (SolidColorBrush)new BrushConverter().ConvertFromString("#3278D7");
    }

    public class CommentMessage
    {
        public string note_id { get; set; }
        public string note_desc { get; set; }
        public string note_date { get; set; }
        public string note_owner_firstName { get; set; }
        public string note_owner_lastName { get; set; }
        public string note_owner_proxy_topic { get; set; }
        public string isSuperAdmin { get; set; }

    }

    public class GetCommentsResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        /// <summary>
        /// Here message is a list of comments, while DescriptionResponse reads message as a plain
        /// string, so each reply shape needs its own class.
        /// </summary>
        public List<CommentMessage> message { get; set; }
    }

    public class CommentsError
    {
        public string description { get; set; }
    }
    public class CommentsErrorResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        /// <summary>
        /// errorsCount is read as its own field and is not computed from the errors list.
        /// </summary>
        public List<CommentsError> errors { get; set; }
    }

    public class DescriptionResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }
}
