using System;
using System.Collections.Generic;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// A member's row on a document's details: how often the member downloaded the document and
    /// when last. statistics is the member's row of the document statistics (download_count,
    /// last_download_datetime), or null when the member has none.
    /// </summary>
    public class DocumentDownloadStatus
    {
        public GroupMember GroupMember { get; set; }
        public Document Document { get; set; }
        public long DownloadCount { get; set; }
        public DateTime? LastDownloadedTime { get; set; }

        public string DisplayDownloadCount => DownloadCount.ToString();
        public string DisplayLastDownloadedTime => LastDownloadedTime?.ToString("yyyy-MM-dd HH:mm") ?? "-";

        public DocumentDownloadStatus(GroupMember groupMember, Document document, Dictionary<string, object> statistics)
        {
            GroupMember = groupMember;
            Document = document;
            if (statistics != null)
            {
                DownloadCount = Convert.ToInt64(statistics["download_count"]);
                if (statistics.TryGetValue("last_download_datetime", out var last) && last != null && Convert.ToString(last) != string.Empty)
                {
                    LastDownloadedTime = Common.ConvertToLocalDateTime(Convert.ToDateTime(last));
                }
            }
        }
    }
}
