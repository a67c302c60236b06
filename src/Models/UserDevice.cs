/*
 * Holds one registered device from a dictionary row and tracks whether the user has edited it.
 * Description and Enabled are the only properties that raise change notifications. A real change
 * to either sets MarkChanged through the MarkChange callback. The constructor clears that flag
 * last, so values loaded from the row do not count as edits.
 */
using Prism.Mvvm;
using ChatPointX.Helpers;
using System;
using System.Collections.Generic;

namespace ChatPointX.Models
{
    public class UserDevice : BindableBase
    {
        public long ID { get; set; }
        public string DeviceID { get; set; }
        private string _description = String.Empty;
        public string Description {
            get => _description;
            // SetProperty runs MarkChange only when the new value differs from the stored one.
            // Assigning the same text leaves MarkChanged as it is.
            set => SetProperty(ref _description, value, MarkChange);
        }
        public string DeviceType { get; set; }
        public string MobileType { get; set; } // Android/iOS
        public string MobileOS { get; set; } // iOS/Android
        private bool _enabled;
        public bool Enabled {
            get => _enabled;
            set => SetProperty(ref _enabled, value, MarkChange);
        }
        public DateTime RequestedDate { get; set; }
        public string DisplayRequestedDate { get; set; }
        public long RequestedBy { get; set; }
        public string RequestedByUserName { get; set; }
        public string RequestedByLoginName { get; set; }
        public bool MarkChanged { get; set; }
        public UserDevice(Dictionary<string, object> d)
        {
            ID = Convert.ToInt64(d["id"]);
            DeviceID = Convert.ToString(d["device_id"]);
            Description = Convert.ToString(d["description"]);
            DeviceType = Convert.ToString(d["device_type"]);
            MobileType = Convert.ToString(d["mobile_type"]);
            // The checks are case-sensitive and iOS is tested first. For example, "Apple iOS 17"
            // gives "iOS", and "android 14" gives "Unknown".
            MobileOS = MobileType.Contains("iOS") ? "iOS" : MobileType.Contains("Android") ? "Android" : "Unknown";
            Enabled = Convert.ToBoolean(d["enabled"]);
            RequestedDate = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["requested_date"]));
            // This text is a snapshot taken at construction and does not follow later changes to
            // RequestedDate.
            DisplayRequestedDate = RequestedDate.ToString("yyyy-MM-dd HH:mm");
            RequestedBy = Convert.ToInt64(d["requested_by"]);
            RequestedByUserName = Convert.ToString(d["username"]);
            RequestedByLoginName = Convert.ToString(d["login_name"]);
            // This must stay after the Description and Enabled assignments. Those setters trigger
            // MarkChange whenever the loaded value differs from the default, such as any non-empty
            // description.
            MarkChanged = false;
        }
        /// <summary>
        /// It is virtual, so a subclass can change what counts as marking an edit.
        /// </summary>
        protected virtual void MarkChange() => MarkChanged = true;
    }
}
