/*
 * Models a chat target that is either a contact (local or remote) or a conference, built from a
 * server dictionary and bindable through Prism's BindableBase. The dictionary constructor reads
 * snake_case keys into typed properties according to target_type. PersistentDynamicObject flattens
 * a subset of them back into snake_case fields. Connection state lives in one field,
 * IsDisconnected, from which the four connected/disconnected flags are derived, so its setter
 * raises change notifications for all of them.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using ChatPointX.Helpers;

namespace ChatPointX.Models
{
    public class ContactTarget : BindableBase
    {
        public const string TARGETTYPE_CONTACT_LOCAL = "contact_in"; //本域联系
        public const string TARGETTYPE_CONTACT_REMOTE = "contact_out"; //跨域联系
        public const string TARGETTYPE_CONFERENCE = "conference"; //会议

        /// <summary>
        /// Status strings are compared with ordinary case-sensitive equality, so only an exact
        /// "Disconnected" marks a target as disconnected; any other or missing status counts as
        /// connected.
        /// </summary>
        public const string TARGET_CONTACT_STATUS_CONNECTED = "Connected";
        public const string TARGET_CONTACT_STATUS_DISCONNECTED = "Disconnected";
        public const string CONTACT_USER_STATUS_DELETED = "D";

        public string TargetType { get; set; } = string.Empty;
        public long ContactUserID { get; set; }
        public bool ContactIsExternalUser { get; set; }
        public long ContactCompanyID { get; set; }
        public string ContactLoginName { get; set; } = string.Empty;
        public string ContactUserName { get; set; } = string.Empty;
        public string ContactEmail { get; set; } = string.Empty;
        public string ContactIconFilename { get; set; } = string.Empty;
        public string ContactCompanyName { get; set; } = string.Empty;
        public string ContactDomain { get; set; } = string.Empty;
        public string ContactHost { get; set; } = string.Empty;

        public bool IsContactUserDeleted { get; set; }

        /// <summary>
        /// Combines the contact's user ID with Settings.UserID into one number that does not depend
        /// on which of the two is which.
        /// </summary>
        public long ContactID
        {
            get
            {
                long low = ContactUserID;
                long high = Convert.ToInt64(Settings.UserID);
                // Cantor-style pairing with the smaller ID added in place of the second one, which
                // makes the result symmetric: for IDs 3 and 5, (8 * 9) / 2 + 3 = 39 whichever side
                // is the contact. For non-negative IDs the sum and the minimum fix the pair, so
                // different pairs give different values.
                return ((low + high) * (low + high + 1) / 2) + Math.Min(low, high);
            }
        }

        public string ContactUID
        {
            // For example, domain "abc" and login name "user1" give "abc:user1".
            get { return ContactDomain + ":" + ContactLoginName; }
        }
        public bool IsContact
        {
            get { return TargetType == TARGETTYPE_CONTACT_LOCAL || TargetType == TARGETTYPE_CONTACT_REMOTE; }
        }
        public bool IsConnectedContact
        {
            get { return IsContact && !IsDisconnected; }
        }
        public bool IsDisconnectedContact
        {
            get { return IsContact && IsDisconnected; }
        }
        public bool IsSameDomainContact
        {
            // ToUpper on both sides makes the domain comparison case-insensitive.
            get { return ContactDomain.ToUpper() == Settings.CompanyCode.ToUpper(); }
        }

        public long ConferenceID { get; set; }
        public long ConferenceUserID { get; set; }
        public string ConferenceName { get; set; } = string.Empty;
        public string ConferenceDescription { get; set; } = string.Empty;
        public string ConferenceIconFilename { get; set; } = string.Empty;
        public bool IsConference
        {
            get { return TargetType == TARGETTYPE_CONFERENCE; }
        }
        public bool IsConnectedConference
        {
            get { return IsConference && !IsDisconnected; }
        }

        public bool IsDisconnectedConference
        {
            get { return IsConference && IsDisconnected; }
        }

        bool _isDisconnected;
        public bool IsDisconnected
        {
            get { return _isDisconnected; }
            set
            {
                // SetProperty notifies only IsDisconnected itself. The four derived flags have no
                // backing fields, so they are raised explicitly on every set, even when the value
                // is unchanged, so that bound views refresh.
                SetProperty(ref _isDisconnected, value);
                RaisePropertyChanged(nameof(this.IsConnectedContact));
                RaisePropertyChanged(nameof(this.IsDisconnectedContact));
                RaisePropertyChanged(nameof(this.IsConnectedConference));
                RaisePropertyChanged(nameof(this.IsDisconnectedConference));
            }
        }

        public ContactTarget()
        {
            //寫這個的原因是Model object可以當成公司定義的通道格式
            //若沒寫這個函數, JSON string convert to object時, 會產生error
        }

        //傳入字典取得聯絡人對象格式
        public ContactTarget(Dictionary<string, object> d)
        {
            // A missing target_type gives an empty type, which matches none of the branches below;
            // contact_out also fills nothing. Such objects keep every default.
            TargetType = d.ContainsKey("target_type") ? Convert.ToString(d["target_type"]) : string.Empty;

            if (TargetType == TARGETTYPE_CONTACT_LOCAL)
            {
                // A local contact without contact_user_id is left unfilled. When it is present,
                // login name, user name, domain and icon filename are read with the plain indexer,
                // so those keys must also exist, while the other keys fall back to 0, false or
                // empty.
                if (d.ContainsKey("contact_user_id"))
                {
                    ContactCompanyID = d.ContainsKey("contact_company_id") ? Convert.ToInt64(d["contact_company_id"]) : 0;
                    ContactUserID = Convert.ToInt64(d["contact_user_id"]);
                    ContactLoginName = Convert.ToString(d["contact_login_name"]);
                    ContactUserName = Convert.ToString(d["contact_user_name"]);
                    ContactDomain = Convert.ToString(d["contact_domain"]);
                    ContactEmail = d.ContainsKey("contact_email") ? Convert.ToString(d["contact_email"]) : string.Empty;
                    ContactCompanyName = d.ContainsKey("contact_company_name") ? Convert.ToString(d["contact_company_name"]) : string.Empty;
                    ContactIconFilename = Convert.ToString(d["contact_icon_filename"]);
                    ContactIsExternalUser = d.ContainsKey("contact_is_external_user") ? Convert.ToBoolean(d["contact_is_external_user"]) : false;
                    IsDisconnected = d.ContainsKey("target_contact_status") ? Convert.ToString(d["target_contact_status"]) == TARGET_CONTACT_STATUS_DISCONNECTED : false;

                    IsContactUserDeleted = d.ContainsKey("contact_user_status") ? Convert.ToString(d["contact_user_status"]) == CONTACT_USER_STATUS_DELETED : false;

                    // A deleted user is always treated as disconnected, even if
                    // target_contact_status said Connected.
                    IsDisconnected |= IsContactUserDeleted;
                }
            }
            else if (TargetType == TARGETTYPE_CONTACT_REMOTE)
            {
            }
            else if (TargetType == TARGETTYPE_CONFERENCE)
            {
                // The conference ID is read from target_contact_id, not from a conference-specific
                // key.
                ConferenceID = d.ContainsKey("target_contact_id") ? Convert.ToInt64(d["target_contact_id"]) : 0;
                ConferenceUserID = d.ContainsKey("conference_user_id") ? Convert.ToInt64(d["conference_user_id"]) : 0;
                ConferenceName = d.ContainsKey("conference_name") ? Convert.ToString(d["conference_name"]) : string.Empty;
                ConferenceDescription = d.ContainsKey("conference_description") ? Convert.ToString(d["conference_description"]) : string.Empty;
                ConferenceIconFilename = d.ContainsKey("conference_icon_filename") ? Convert.ToString(d["conference_icon_filename"]) : string.Empty;
                IsDisconnected = d.ContainsKey("target_contact_status") ? Convert.ToString(d["target_contact_status"]) == TARGET_CONTACT_STATUS_DISCONNECTED : false;
            }
        }

        /// <summary>
        /// Writes contact and conference fields regardless of TargetType, so fields unused by this
        /// kind of target go out as their defaults, 0 or empty strings. Email, icon, company name
        /// and status are not included.
        /// </summary>
        public dynamic PersistentDynamicObject()
        {
            dynamic dynamic = new System.Dynamic.ExpandoObject();
            dynamic.target_type = TargetType;
            dynamic.company_id = ContactCompanyID;
            dynamic.user_id = ContactUserID;
            dynamic.user_name = ContactUserName;
            dynamic.login_name = ContactLoginName;
            dynamic.domain = ContactDomain;
            dynamic.conference_id = ConferenceID;

            return dynamic;
        }
    }
}
