/*
 * Holds one saved or recent document search: its filters, a display name and a computed one-line
 * summary. Name, IsLoaded and IsRenaming raise change notifications through SetProperty, while the
 * filter properties are plain. JsonIgnore keeps the summary and the two state flags out of the
 * serialized form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Prism.Mvvm;

namespace ChatPointX.Models
{
    public class SearchDocumentHistory : BindableBase
    {
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                var description = GroupContactFilterDescription;
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    description += $" / {SearchText}";
                }
                // Shows only the first string of the first selector key, and only when that string
                // is not blank.
                if (SearchDocumentKeySelectorKeys.Count > 0 && !string.IsNullOrWhiteSpace(SearchDocumentKeySelectorKeys[0].Item1))
                {
                    description += $" / {SearchDocumentKeySelectorKeys[0].Item1}";
                }
                // File types and upload times are summarized by count, not by listing their
                // values.
                if (FileTypes.Count > 0)
                {
                    description += $" / {FileTypes.Count} {i18n.AppResources.FileType}";
                }
                if (UploadTimes.Count > 0)
                {
                    description += $" / {UploadTimes.Count} {i18n.AppResources.UploadTime}";
                }
                return description;
            }
        }
        public string SearchText { get; set; }
        public bool OwnByMe { get; set; }
        public List<string> FileTypes { get; set; }
        public List<string> UploadTimes { get; set; }
        public List<long> GroupContactFilterGroupIDs { get; set; }
        public string GroupContactFilterDescription { get; set; }
        public List<(string, long, string, string, string, string)> SearchDocumentKeySelectorKeys { get; set; }
        public int SearchDocumentKeySelectorKeyMatchingType { get; set; }
        public bool IsSavedSearch { get; set; }

        /// <summary>
        /// IsLoaded and IsRenaming are view state only and are not stored with the search.
        /// </summary>
        [JsonIgnore]
        public bool IsLoaded
        {
            get { return _is_loaded; }
            set { SetProperty(ref _is_loaded, value); }
        }

        [JsonIgnore]
        public bool IsRenaming
        {
            get { return _isRenaming; }
            set { SetProperty(ref _isRenaming, value); }
        }

        string _name = string.Empty;
        bool _is_loaded = false;
        bool _isRenaming = false;
    }
}
