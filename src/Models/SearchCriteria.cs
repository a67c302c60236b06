/*
 * Plain data holders for the document, link and photo searches. Each starts with empty lists and
 * text, and the document and link ones also start with a very wide upload-time range, so a fresh
 * object narrows nothing until fields are set.
 */
using System;
using System.Collections.Generic;

using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    /// <summary>
    /// What a document search (SearchFilesJson) is limited to: groups or folders, the uploader,
    /// file types (the translated names the search page lists), upload time and the text of the
    /// file's name.
    /// </summary>
    public class SearchCriteria
    {
        public List<long> group_ids { get; set; } = new List<long>();
        public List<long> folder_ids { get; set; } = new List<long>();
        /// <summary>
        /// Left at 0 unless a specific uploader is chosen.
        /// </summary>
        public long uploadby_id { get; set; }
        public List<string> file_types { get; set; } = new List<string>();
        /// <summary>
        /// Both range ends are turned into the WCF date form by Common.ConvertToWCFDate when the
        /// object is created.
        /// </summary>
        public string date_from { get; set; } = Common.ConvertToWCFDate(Convert.ToDateTime("1970-01-01 00:00:00"));
        public string date_to { get; set; } = Common.ConvertToWCFDate(Convert.ToDateTime("2099-12-31 23:59:59"));
        public string search_text { get; set; } = string.Empty;
    }

    /// <summary>
    /// The same limits as SearchCriteria without uploader or file types.
    /// </summary>
    public class SearchLinkCriteria
    {
        public List<long> group_ids { get; set; } = new List<long>();
        public List<long> folder_ids { get; set; } = new List<long>();
        public string date_from { get; set; } = Common.ConvertToWCFDate(Convert.ToDateTime("1970-01-01 00:00:00"));
        public string date_to { get; set; } = Common.ConvertToWCFDate(Convert.ToDateTime("2099-12-31 23:59:59"));
        public string search_text { get; set; } = string.Empty;
    }

    /// <summary>
    /// Photo search limits, covering groups, folders and files, class name lists, face attributes
    /// and text, plus sort and mode fields.
    /// </summary>
    public class SearchPhotoCriteria
    {
        public int f_sort = 0;
        public bool f_sort_desc = false;
        public int search_mode = 0;
        /// <summary>
        /// Starts at 0, which no face record created from server data is assumed to use here.
        /// </summary>
        public long face_id = 0;
        public List<long> group_ids { get; set; } = new List<long>();
        public List<long> folder_ids { get; set; } = new List<long>();
        public List<long> file_ids { get; set; } = new List<long>();
        public List<string> class_name_list { get; set; } = new List<string>();
        public List<string> class_name_list_2 { get; set; } = new List<string>();
        public List<string> class_name_list_3 { get; set; } = new List<string>();
        public string gender { get; set; } = string.Empty;
        public int age { get; set; }
        public int beauty { get; set; }
        public int charisma { get; set; }
        public string class_name { get; set; } = string.Empty;
        /// <summary>
        /// False by default, leaving the text match to the search side's non-exact rule.
        /// </summary>
        public bool search_text_exact_match { get; set; } = false;
        public string search_text { get; set; } = string.Empty;
    }
}
