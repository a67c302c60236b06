/*
 * Builds a bindable company-domain model from server dictionaries and turns its plan, license,
 * storage and download figures into display strings and ratios for binding. There are two ways in:
 * the public constructor reads a nested dictionary with "info" and "license" sections, while
 * Factory.Create either hands off to that constructor or, for the statistics type, fills a flat
 * string dictionary through the private constructor. Both paths call UpdateDisplayUsage, which
 * must be called again whenever counts, limits or usage change. Editable properties route into
 * MarkChange, which sets MarkChanged; the nested registration settings share that flag through
 * their Domain reference.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;
using ChatPointX.Helpers;
using ChatPointX.i18n;

namespace ChatPointX.Models
{
    public class Domain : BindableBase
    {
        private const Int32 BaseInternalUserNum_Free = 1;
        private const Int32 BaseExternalUserNum_Free = 1;
        /// <summary>
        /// Seat counts included in a paid plan; the constructor subtracts them from the license
        /// totals to get the add-on counts.
        /// </summary>
        private const Int32 BaseInternalUserNum_Standard = 2;
        private const Int32 BaseExternalUserNum_Standard = 2;

        public String Code { get; set; } = String.Empty;
        public String PlanCode { get; set; } = String.Empty;
        public String PlanName { get; set; } = String.Empty;

        private String _name = String.Empty;
        public String Name
        {
            get => _name;
            // Prism runs the callback only when the value actually differs, so assigning the same
            // name leaves MarkChanged untouched.
            set => SetProperty(ref _name, value, () => MarkChange());
        }

        public Boolean IsTrial { get; set; }
        public Boolean IsExpired { get; set; }

        public Int64 ID { get; set; }

        public Int32 ValueAddedExtraInternalUser { get; set; } // 额外用户数
        public Int32 ValueAddedExtraExternalUser { get; set; } // 额外用户数

        public Int64 ValueAddedExtraDiskStorage { get; set; } // 额外存储
        public String DisplayValueAddedExtraDiskStorage { get; set; } = String.Empty; // 额外存储
        public DateTime RegistrationDate { get; set; } = DateTime.MinValue;
        public DateTime ExpiryDate { get; set; } = DateTime.MinValue;

        public String DisplayRegistrationDate { get; set; } = String.Empty;
        public String DisplayExpiryDate { get; set; } = String.Empty;

        public String RegistrationEmail { get; set; } = String.Empty;

        private String _registration_contact_person = String.Empty;
        public String RegistrationContactPerson
        {
            get => _registration_contact_person;
            set => SetProperty(ref _registration_contact_person, value, () => MarkChange());
        }

        private String _registration_contact_phone = String.Empty;
        public String RegistrationContactPhone
        {
            get => _registration_contact_phone;
            set => SetProperty(ref _registration_contact_phone, value, () => MarkChange());
        }

        /// <summary>
        /// Sizes here are treated as megabytes by UpdateDisplayUsage, which divides by 1000 and
        /// appends "G".
        /// </summary>
        public Double MaxDiskQuota { get; set; }
        public Double AllocatedSpace { get; set; }
        public Double UsedSpace { get; set; }

        public Int32 InternalUserLimit { get; set; }
        public Int32 ExternalUserLimit { get; set; }
        public Int32 MobileUserLimit { get; set; }

        public Int32 InternalUserNum { get; set; }
        public Int32 ExternalUserNum { get; set; }
        public Int32 MobileUserNum { get; set; }
        public Int64 UploadFileSizeLimit { get; set; }
        public Int64 DownloadUsage30DaysLimit { get; set; }
        public Double DownloadUsage30Days { get; set; }

        public Boolean Extension_UserMonitoring_Enabled { get; set; }
        public Boolean PublicUserRegistration_Opened { get; set; }

        private String _display_internal_user_usage = String.Empty;
        public String DisplayInternalUserUsage
        {
            get => _display_internal_user_usage;
            // This overload only raises PropertyChanged and does not mark the domain as changed,
            // so the derived display values never count as user edits.
            set => SetProperty(ref _display_internal_user_usage, value, nameof(DisplayInternalUserUsage));
        }

        private String _display_external_user_usage = String.Empty;
        public String DisplayExternalUserUsage
        {
            get => _display_external_user_usage;
            set => SetProperty(ref _display_external_user_usage, value, nameof(DisplayExternalUserUsage));
        }

        private String _display_allocated_storage_usage = String.Empty;
        public String DisplayAllocatedStorageUsage
        {
            get => _display_allocated_storage_usage;
            set => SetProperty(ref _display_allocated_storage_usage, value, nameof(DisplayAllocatedStorageUsage));
        }

        private Double _allocatedStorageRatio;
        public Double AllocatedStorageRatio
        {
            get => _allocatedStorageRatio;
            set => SetProperty(ref _allocatedStorageRatio, value, nameof(AllocatedStorageRatio));
        }

        private String _display_used_storage_usage = String.Empty;
        public String DisplayUsedStorageUsage
        {
            get => _display_used_storage_usage;
            set => SetProperty(ref _display_used_storage_usage, value, nameof(DisplayUsedStorageUsage));
        }

        private Double _usedStorageRatio;
        public Double UsedStorageRatio
        {
            get => _usedStorageRatio;
            set => SetProperty(ref _usedStorageRatio, value, nameof(UsedStorageRatio));
        }

        private String _display_download_usage = String.Empty;
        public String DisplayDownloadUsage
        {
            get => _display_download_usage;
            set => SetProperty(ref _display_download_usage, value, nameof(DisplayDownloadUsage));
        }

        private Double _download_usage_ratio;
        public Double DownloadUsageRatio
        {
            get => _download_usage_ratio;
            set => SetProperty(ref _download_usage_ratio, value, nameof(DownloadUsageRatio));
        }

        private String _display_upload_filesize_limit = String.Empty;
        public String DisplayUploadFileSizeLimit
        {
            get => _display_upload_filesize_limit;
            set => SetProperty(ref _display_upload_filesize_limit, value, nameof(DisplayUploadFileSizeLimit));
        }

        public class UserPublicRegistrationSetting : BindableBase
        {
            /// <summary>
            /// Back reference used to raise the owning domain's change flag and to read its Code
            /// when building the link.
            /// </summary>
            Domain _domain;

            /// <summary>
            /// Reads optional keys from the "info" section; each missing key falls back to false, 0
            /// or an empty string instead of throwing. The "info" entry itself must exist.
            /// </summary>
            public UserPublicRegistrationSetting(Dictionary<String, dynamic> d, Domain domain)
            {
                // https://docs.microsoft.com/en-us/dotnet/api/system.collections.generic.dictionary-2.containskey?view=netframework-4.8
                _domain = domain;
                Opened = d["info"].ContainsKey("public_user_registration_opened") ? Convert.ToBoolean(d["info"]["public_user_registration_opened"]) : false;
                PIC = d["info"].ContainsKey("public_user_registration_pic_user_id") ? Convert.ToInt64(d["info"]["public_user_registration_pic_user_id"]) : 0;
                DefaultMessage = d["info"].ContainsKey("public_user_registration_default_message") ? Convert.ToString(d["info"]["public_user_registration_default_message"]) : String.Empty;
                FormDescription = d["info"].ContainsKey("public_user_registration_form_description") ? Convert.ToString(d["info"]["public_user_registration_form_description"]) : String.Empty;
                FormDescriptionIsHTML = d["info"].ContainsKey("public_user_registration_form_description_is_html") ? Convert.ToBoolean(d["info"]["public_user_registration_form_description_is_html"]) : false;
                Key = d["info"].ContainsKey("public_user_registration_key") ? Convert.ToString(d["info"]["public_user_registration_key"]) : String.Empty;
                // Link is derived from Key and the domain's Code, so it is built only after Key
                // has been read.
                UpdateUserPublicRegistrationLink();
            }

            /// <summary>
            /// Must be called again after Key or the domain's Code changes, because neither setter
            /// refreshes Link.
            /// </summary>
            public void UpdateUserPublicRegistrationLink()
            {
                Link = String.Format("{0}/{1}/{2}/{3}/{4}", "https://portal.example", "ext", "pub-user-reg", _domain.Code, Key);
            }

            private Boolean _opened;
            public Boolean Opened
            {
                get => _opened;
                // Edits to the registration settings raise the owner's flag, which is why the
                // domain constructor clears MarkChanged only after building this object.
                set => SetProperty(ref _opened, value, () => _domain.MarkChange());
            }

            private Int64 _pic;
            public Int64 PIC
            {
                get => _pic;
                set => SetProperty(ref _pic, value, () => _domain.MarkChange());
            }
            private User _pic_user = new User();
            public User PICUser
            {
                get => _pic_user;
                // PICUser, Key and Link do not mark the domain as changed; only the fields that
                // carry MarkChange callbacks do.
                set => SetProperty(ref _pic_user, value);
            }

            private String _default_message = String.Empty;
            public String DefaultMessage
            {
                get => _default_message;
                set => SetProperty(ref _default_message, value, () => _domain.MarkChange());
            }

            private String _form_description = String.Empty;
            public String FormDescription
            {
                get => _form_description;
                set => SetProperty(ref _form_description, value, () => _domain.MarkChange());
            }
            private Boolean _form_description_is_html = false;
            public Boolean FormDescriptionIsHTML
            {
                get => _form_description_is_html;
                set => SetProperty(ref _form_description_is_html, value, () => _domain.MarkChange());
            }

            public String Key { get; set; } = String.Empty;

            private String _link = String.Empty;
            public String Link
            {
                get => _link;
                set => SetProperty(ref _link, value);
            }
        }

        /// <summary>
        /// Set to true by any tracked edit. Only the constructor resets it to false.
        /// </summary>
        private Boolean _mark_changed = false;
        public Boolean MarkChanged
        {
            get => _mark_changed;
            set => SetProperty(ref _mark_changed, value);
        }

        /// <summary>
        /// Virtual so a subclass can add side effects; every tracked setter, including the nested
        /// settings, goes through here.
        /// </summary>
        protected virtual void MarkChange()
        {
            MarkChanged = true;
        }

        private UserPublicRegistrationSetting _user_public_registration;
        public UserPublicRegistrationSetting UserPublicRegistration
        {
            get => _user_public_registration;
            set => SetProperty(ref _user_public_registration, value);
        }

        /// <summary>
        /// Leaves every field at its default and UserPublicRegistration null; only Factory uses it,
        /// for the statistics path.
        /// </summary>
        private Domain() { }

        /// <summary>
        /// Expects d["info"] and d["license"] to be dictionaries. A missing required key throws
        /// KeyNotFoundException.
        /// </summary>
        public Domain(Dictionary<String, dynamic> d) : this()
        {
            ID = Convert.ToInt64(d["info"]["id"]);
            Name = Convert.ToString(d["info"]["companyName"]); // 公司名称，厂商的全名
            Code = Convert.ToString(d["code"]); // 域名前缀
            // 安排套餐类型代码
            PlanCode = Convert.ToString(d["info"]["plan_code"]);
            // IsTrial and IsExpired are still false at this point, so the plan name gets no trial
            // or expired suffix on this path.
            PlanName = GetPlanName(PlanCode);
            // 安排注册时间
            RegistrationDate = Common.ConvertToLocalDateTime(Convert.ToDateTime(d["info"]["registration_date"]));
            DisplayRegistrationDate = RegistrationDate.ToString("yyyy-MM-dd HH:mm:ss");
            // DateTime.MinValue acts as the marker for "no expiry date".
            ExpiryDate = Convert.ToDateTime(d["info"]["expiry_date"]);

            if (ExpiryDate != DateTime.MinValue)
            {
                ExpiryDate = Common.ConvertToLocalDateTime(ExpiryDate);
                DisplayExpiryDate = ExpiryDate.ToString("yyyy-MM-dd HH:mm:ss");

                // Compared after converting to local time, so both sides of the comparison are
                // local.
                IsExpired = ExpiryDate < DateTime.Now;
            }
            else
            {
                DisplayExpiryDate = "-";
            }

            RegistrationEmail = Convert.ToString(d["info"]["email"]);
            RegistrationContactPerson = Convert.ToString(d["info"]["contact_person"]);
            RegistrationContactPhone = Convert.ToString(d["info"]["contact_phone"]);

            MaxDiskQuota = Convert.ToDouble(d["info"]["max_diskquota"]);
            AllocatedSpace = Convert.ToDouble(d["info"]["asssigned_disk_quota"]); // 独享配额，在WEB后台中已经自动计算了用户和部门配额的总和作为公司独享配额
            UsedSpace = Convert.ToDouble(d["info"]["used_space"]);

            InternalUserLimit = Convert.ToInt32(d["license"]["total_internal_users_allowed"]); // 企业用户
            ExternalUserLimit = Convert.ToInt32(d["license"]["total_external_users_allowed"]); // 外部用户
            MobileUserLimit = Convert.ToInt32(d["license"]["total_mobile_users_allowed"]);
            // 新套餐类型有免费用户数。add-on用户数 = 总用户数 - 免费用户数
            ValueAddedExtraInternalUser = PlanCode == Common.PlanCode_Free ? 0 : InternalUserLimit - BaseInternalUserNum_Standard;
            ValueAddedExtraExternalUser = PlanCode == Common.PlanCode_Free ? 0 : ExternalUserLimit - BaseExternalUserNum_Standard;

            ValueAddedExtraDiskStorage = Convert.ToInt64(d["info"]["extra_disk_storage"]); // 额外存储,, M bytes
            // Integer division truncates: 1500 gives "1G" and 999 gives "0G".
            DisplayValueAddedExtraDiskStorage = String.Format("{0}G", ValueAddedExtraDiskStorage / 1000);

            UpdateDisplayUsage();
            // Built after the domain fields are set because it reads Code for the link.
            UserPublicRegistration = new UserPublicRegistrationSetting(d, this);
            // Clears the flag raised by the Name, contact and registration setters during loading,
            // so a freshly loaded domain starts unchanged.
            MarkChanged = false;
        }

        /// <summary>
        /// Recomputes every display string and ratio from the raw fields. Setters that change those
        /// fields do not call it.
        /// </summary>
        public void UpdateDisplayUsage()
        {
            // The constructor never reads user counts, so on that path these read "0/limit".
            DisplayInternalUserUsage = String.Format("{0}/{1}", InternalUserNum, InternalUserLimit);
            DisplayExternalUserUsage = String.Format("{0}/{1}", ExternalUserNum, ExternalUserLimit);

            // The cast binds before the division, so the quota uses integer division.
            // AllocatedSpace 1234 and MaxDiskQuota 5500 give "1.2G / 5G".
            DisplayAllocatedStorageUsage = String.Format("{0}G / {1}G", Math.Round(AllocatedSpace / 1000, 1, MidpointRounding.AwayFromZero), (Int32)MaxDiskQuota / 1000);
            DisplayUsedStorageUsage = String.Format("{0}G / {1}G", Math.Round(UsedSpace / 1000, 2, MidpointRounding.AwayFromZero), (Int32)MaxDiskQuota / 1000);

            // Usage keeps two decimals: DownloadUsage30Days 1234.5 becomes 1.23, and a limit of
            // 20000 gives "1.23G / 20G".
            DisplayDownloadUsage = String.Format("{0}G / {1}G", Math.Round(DownloadUsage30Days / 1000, 2, MidpointRounding.AwayFromZero), (Int32)DownloadUsage30DaysLimit / 1000);

            // Values strictly above 1000 switch to gigabytes with decimals, so 2048 shows
            // "2.048G", while 1000 stays "1000M".
            DisplayUploadFileSizeLimit = UploadFileSizeLimit > 1000 ? String.Format("{0}G", UploadFileSizeLimit / 1000d) : String.Format("{0}M", UploadFileSizeLimit);

            // Plain double division: a zero quota or limit yields Infinity, or NaN when the usage
            // is also zero, rather than an exception.
            AllocatedStorageRatio = AllocatedSpace / MaxDiskQuota;
            UsedStorageRatio = UsedSpace / MaxDiskQuota;
            DownloadUsageRatio = DownloadUsage30Days / DownloadUsage30DaysLimit;
        }

        /// <summary>
        /// Any code other than free, pro or enterprise falls back to the standard name. The
        /// suffixes depend on IsTrial and IsExpired, so both must be set before calling this.
        /// </summary>
        private String GetPlanName(String plan_code)
        {
            String name = String.Empty;
            if (plan_code == Common.PlanCode_Free)
                name = AppResources.Free;
            else if (plan_code == Common.PlanCode_Pro)
                name = AppResources.Pro;
            else if (plan_code == Common.PlanCode_Enterprise)
                name = AppResources.Enterprise;
            else
                name = AppResources.Standard;

            // For a pro trial that is no longer active, the result is the pro name, then the trial
            // word, then the expired word in parentheses.
            if (IsTrial) name += String.Format(" {0}", AppResources.Trial);
            if (IsExpired) name += String.Format(" ({0})", AppResources.Expired);
            return name;
        }

        /// <summary>
        /// Picks the construction path from a type string and returns a fully initialised Domain
        /// either way.
        /// </summary>
        public class Factory
        {
            /// <summary>
            /// The comparison is ordinal and case-sensitive, and a null type throws. The default
            /// empty string selects the constructor path.
            /// </summary>
            public static Domain Create(dynamic dyn, String type = "")
            {
                Domain v = new Domain();
                if (type.Equals(TYPE_CHATPOINT_STATISTICS))
                {
                    // On this path the input must be a string-to-string dictionary; any other type
                    // makes d null, so the first indexer throws.
                    Dictionary<String, String> d = dyn as Dictionary<String, String>;
                    String name = Convert.ToString(d["company_name"]);
                    String code = Convert.ToString(d["code"]);
                    // A blank company name falls back to the domain code, so the display never
                    // shows an empty name.
                    name = String.IsNullOrWhiteSpace(name) ? code : name;
                    v.ID = Convert.ToInt64(d["company_id"]);
                    v.Name = name; // 公司名称，厂商的全名
                    v.Code = code; // 域名前缀
                    // 安排套餐类型代码
                    v.PlanCode = Convert.ToString(d["plan_code"]);
                    // Values here are text, so Convert.ToBoolean accepts only "true" or "false" in
                    // any letter case and throws FormatException on anything else.
                    v.IsTrial = Convert.ToBoolean(d["is_trial"]);
                    v.IsExpired = !Convert.ToBoolean(d["is_active"]);
                    // Called after IsTrial and IsExpired are set, so on this path the plan name
                    // does carry the suffixes.
                    v.PlanName = v.GetPlanName(v.PlanCode);

                    // 安排注册时间
                    v.RegistrationDate = Convert.ToDateTime(d["registration_date"]);
                    v.DisplayRegistrationDate = v.RegistrationDate.ToString("yyyy-MM-dd HH:mm:ss");
                    v.ExpiryDate = Convert.ToDateTime(d["expiry_date"]);
                    if (v.ExpiryDate != DateTime.MinValue)
                    {
                        v.ExpiryDate = Common.ConvertToLocalDateTime(v.ExpiryDate);
                        v.DisplayExpiryDate = v.ExpiryDate.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    else
                    {
                        v.DisplayExpiryDate = "-";
                    }

                    v.InternalUserNum = Convert.ToInt32(d["internal_user_count"]);
                    v.ExternalUserLimit = Convert.ToInt32(d["external_user_quota"]);
                    v.InternalUserLimit = Convert.ToInt32(d["internal_user_quota"]);
                    v.ExternalUserLimit = Convert.ToInt32(d["external_user_quota"]);
                    // Read as an integer and stored as a double; it becomes the divisor for both
                    // storage ratios.
                    v.MaxDiskQuota = Convert.ToInt32(d["disk_storage_quota"]);
                    v.Extension_UserMonitoring_Enabled = Convert.ToBoolean(d["extension_user_monitoring"]);
                    v.PublicUserRegistration_Opened = Convert.ToBoolean(d["public_user_registration_opened"]);
                    v.UploadFileSizeLimit = Convert.ToInt64(d["upload_filesize_limit"]);
                    v.DownloadUsage30DaysLimit = Convert.ToInt64(d["download_usage_limit"]);

                    // Formats the counts, quotas and limits read just above. Fields not set here,
                    // such as used and allocated space, stay zero in the output.
                    v.UpdateDisplayUsage();
                }
                else
                {
                    // dyn is dynamic, so the constructor binding is resolved at runtime and needs
                    // a Dictionary<String, dynamic>.
                    v = new Domain(dyn);
                }
                return v;
            }

            /// <summary>
            /// The type string callers pass to Factory.Create to choose the flat statistics path.
            /// </summary>
            public static String TYPE_CHATPOINT_STATISTICS = "ChatPoint_Statistics";
        }
    }
}
