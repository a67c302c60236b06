using System.Collections.Generic;

namespace ChatPointX.Models
{
    /// <summary>
    /// What a message search is limited to: groups, folders, files, files the messages comment on,
    /// senders, dates and kinds of message.
    /// </summary>
    public class SearchMessageCriteria
    {
        public List<long> group_ids { get; set; } = new List<long>();
        public List<long> folder_ids { get; set; } = new List<long>();
        public List<long> file_ids { get; set; } = new List<long>();
        public List<long> comment_file_ids { get; set; } = new List<long>();
        public List<long> sender_ids { get; set; } = new List<long>();
        public string comments { get; set; } = string.Empty;
        public string date_from { get; set; } = string.Empty;
        public string date_to { get; set; } = string.Empty;
        public bool documentChatOnly { get; set; }
        public bool replyMessageOnly { get; set; }
        public bool uploadFileOnly { get; set; }
    }
}
