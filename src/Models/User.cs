/*
 * A bindable user model that is filled from an API response dictionary, edited through Prism
 * property setters and written back out as a dynamic object. Setters for the user name, login
 * name, password and email run validators that set matching Is...Valid flags, and they set
 * MarkChanged only when the value passes. The four role flags cascade into each other and
 * overwrite permission flags. Quota changes recompute the storage display strings. The dictionary
 * constructor clears MarkChanged at its end, because the setters it drives would otherwise leave
 * every freshly loaded user marked as edited.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using ChatPointX.Helpers;
using ChatPointX.i18n;

namespace ChatPointX.Models
{
    public class User : BindableBase
    {
        /// <summary>
        /// The same letters are also written as literals in the dictionary constructor and in
        /// IsActiveChanged, so editing only these constants leaves those places unchanged.
        /// </summary>
        public const string UserStatus_Active = "A";
        public const string UserStatus_Disabled = "I";

        /// <summary>
        /// SpaceUsed and MaxDiskQuota are both 0 here, so setDisplayUserStorage computes 0/0 = NaN;
        /// NaN &lt;= 1 is false, and the percentage shows "N/A". ID is 0, so the icon source is
        /// built from "0" and an empty file name.
        /// </summary>
        public User()
        {
            setDisplayUserStorage();

            UserIconImageSource = Common.GetCompanyUserImageSource($"{ID}", IconFileName, "");
        }


        //Constructor by result from API
        public User(Dictionary<string, object> d)
        {
            // Every key except enable_tfa is read with the dictionary indexer, so a response
            // missing any of them throws KeyNotFoundException before the user is built.
            ID = Convert.ToInt64(d["id"]);
            CompanyID = Convert.ToInt64(d["company_id"]);
            UserName = Convert.ToString(d["username"]);
            // The setter lowercases through ValidateLoginName, so "Alice" from the response is
            // stored as "alice".
            LoginName = Convert.ToString(d["login_name"]);
            LoginPassword = Convert.ToString(d["login_password"]);
            EnableTFA = d.ContainsKey("enable_tfa")?Convert.ToBoolean(d["enable_tfa"]):false;
            Email = Convert.ToString(d["email"]);
            // SpaceUsed is a plain property with no callback, so it has to be assigned before
            // MaxDiskQuota, whose change handler recalculates the storage display from it.
            SpaceUsed = Convert.ToDouble(d["spaceused"]);
            MaxDiskQuota = Convert.ToDouble(d["max_diskquota"]);
            UserStatus = Convert.ToString(d["user_status"]);
            InternalReference = Convert.ToString(d["internal_reference"]);

            // These five permissions are plain auto-properties and raise no PropertyChanged.
            AllowMobileLogin = Convert.ToBoolean(d["allow_mobile_login"]);
            AllowShareExternal = Convert.ToBoolean(d["allow_share_external"]);
            AllowEmptyRecyclebin = Convert.ToBoolean(d["allow_empty_recyclebin"]);
            AllowAdminRequest = Convert.ToBoolean(d["allow_admin_request"]);
            AllowExportData = Convert.ToBoolean(d["allow_export_data"]);

            AllowCreateCpGroup = Convert.ToBoolean(d["allow_create_cp_group"]);
            AllowInviteCpContact = Convert.ToBoolean(d["allow_invite_cp_contact"]);
            AllowAdminCpUser = Convert.ToBoolean(d["allow_admin_cp_user"]);
            AllowAdminCpSearchKey = Convert.ToBoolean(d["allow_admin_cp_search_key"]);
            AllowAdminCpDevice = Convert.ToBoolean(d["allow_admin_cp_device"]);

            CreatedDate= Common.ConvertToLocalDateTime(Convert.ToDateTime(d["create_datetime"])).ToString("yyyy-MM-dd");

            // Role order matters: each role setter that sets its flag true clears the other roles
            // and overwrites the Allow flags read above. If several role flags are true in the
            // response, the last one applied wins: externaluser over team_admin over team_owner.
            SuperUser = Convert.ToBoolean(d["superuser"]);
            TeamOwner = Convert.ToBoolean(d["team_owner"]);
            TeamAdmin = Convert.ToBoolean(d["team_admin"]);
            ExternalUser = Convert.ToBoolean(d["externaluser"]);
            DataManager = Convert.ToBoolean(d["data_manager"]);
            SystemGroupCode = Convert.ToString(d["system_group_code"]);
            TeamID = Convert.ToInt64(d["team_id"]);
            Locked = Convert.ToBoolean(d["locked"]);

            // Any status other than "A" leaves IsActive at its default false, so no callback fires
            // and UserStatus keeps the raw value from the response.
            IsActive = (UserStatus == "A");
            // Runs after the role cascade, so at most one of ExternalUser, TeamOwner and TeamAdmin
            // is still true when the type is chosen.
            setUserType();
            // Called again because the quota change handler only fires when max_diskquota differs
            // from the current 0.
            setDisplayUserStorage();

            IconFileName = Convert.ToString(d["icon_filename"]);
            // Built after ID and IconFileName are set, unlike in the parameterless constructor.
            UserIconImageSource = Common.GetCompanyUserImageSource($"{ID}", IconFileName, "");

            // Almost every setter above called MarkChange, so the flag is cleared only once
            // loading is finished.
            MarkChanged = false;
        }

        //Convert to dynamic object
        public dynamic PersistentDynamicObject()
        {
            // Keys match those read by the dictionary constructor, except that company_id,
            // enable_tfa, spaceused, create_datetime and icon_filename are not written.
            // max_diskquota carries the rounded value.
            dynamic dynObj = new ExpandoObject();
            dynObj.id = ID;
            dynObj.username = UserName;
            dynObj.login_name = LoginName;
            dynObj.login_password = LoginPassword;
            dynObj.email = Email;
            dynObj.max_diskquota = MaxDiskQuota;
            dynObj.user_status = UserStatus;
            dynObj.internal_reference = InternalReference;
            dynObj.allow_mobile_login = AllowMobileLogin;
            dynObj.allow_share_external = AllowShareExternal;
            dynObj.allow_empty_recyclebin = AllowEmptyRecyclebin;
            dynObj.allow_admin_request = AllowAdminRequest;
            dynObj.allow_export_data = AllowExportData;

            dynObj.allow_create_cp_group = AllowCreateCpGroup;
            dynObj.allow_invite_cp_contact = AllowInviteCpContact;
            dynObj.allow_admin_cp_user = AllowAdminCpUser;
            dynObj.allow_admin_cp_search_key = AllowAdminCpSearchKey;
            dynObj.allow_admin_cp_device = AllowAdminCpDevice;

            dynObj.team_owner = TeamOwner;
            dynObj.team_admin = TeamAdmin;
            dynObj.externaluser = ExternalUser;
            dynObj.superuser = SuperUser;
            dynObj.data_manager = DataManager;
            dynObj.system_group_code = SystemGroupCode;
            dynObj.team_id = TeamID;
            dynObj.locked = Locked;
            return dynObj;
        }

        public long ID { get; set; }
        public long CompanyID { get; set; }

        private string _userName = string.Empty;
        public string UserName
        {
            get { return _userName; }
            // Prism runs the callback only when the value actually changes, so assigning the same
            // name again does not revalidate it; IsValid calls the validators directly for that
            // reason.
            set { SetProperty(ref _userName, value, ValidateUserName); }
        }
        /// <summary>
        /// Starts false, so a new user counts as invalid until a non-blank name is set.
        /// </summary>
        bool _isUserNameValid = false;
        public bool IsUserNameValid
        {
            get { return _isUserNameValid; }
            set { SetProperty(ref _isUserNameValid, value); }
        }
        protected virtual void ValidateUserName()
        {
            if (string.IsNullOrWhiteSpace(UserName))
            {
                IsUserNameValid = false;
                return;
            }
            IsUserNameValid = true;
            MarkChange();
        }

        private string _loginName = string.Empty;
        public string LoginName
        {
            get { return _loginName; }
            set { SetProperty(ref _loginName, value, ValidateLoginName); }
        }
        bool _isLoginNameValid = false;
        public bool IsLoginNameValid
        {
            get { return _isLoginNameValid; }
            set { SetProperty(ref _isLoginNameValid, value); }
        }
        protected virtual void ValidateLoginName()
        {
            // This assignment re-enters the setter. If lowercasing changes the text,
            // ValidateLoginName runs once more on the lowercased value before this call continues
            // with the same checks.
            LoginName = LoginName.ToLower();
            if (!Common.ValidateLoginNameFormat(LoginName))
            {
                IsLoginNameValid = false;
                return;
            }
            IsLoginNameValid = true;
            MarkChange();
        }

        private string _loginPassword = string.Empty;
        public string LoginPassword
        {
            get { return _loginPassword; }
            set { SetProperty(ref _loginPassword, value, ValidateLoginPassword); }
        }
        bool _isLoginPasswordValid = false;
        public bool IsLoginPasswordValid
        {
            get { return _isLoginPasswordValid; }
            set { SetProperty(ref _isLoginPasswordValid, value); }
        }
        protected virtual void ValidateLoginPassword()
        {
            if (!Common.ValidateLoginPasswordStrength(LoginPassword))
            {
                IsLoginPasswordValid = false;
                return;
            }
            IsLoginPasswordValid = true;
            MarkChange();
        }

        bool _enable_tfa = false;
        public bool EnableTFA
        {
            get { return _enable_tfa; }
            set { SetProperty(ref _enable_tfa, value); }
        }

        private string _email = string.Empty;
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value, ValidateEmail); }
        }
        /// <summary>
        /// Starts true, unlike the other validity flags, so a new user reports a valid email until
        /// ValidateEmail runs. IsValid runs it, and an empty email then fails.
        /// </summary>
        bool _isEmailValid = true;
        public bool IsEmailValid
        {
            get { return _isEmailValid; }
            set { SetProperty(ref _isEmailValid, value); }
        }
        protected virtual void ValidateEmail()
        {
            if (string.IsNullOrWhiteSpace(Email) || !Common.ValidateEmailFormat(Email))
            {
                IsEmailValid = false;
                return;
            }
            IsEmailValid = true;
            MarkChange();
        }

        private double _maxDiskQuota;
        public double MaxDiskQuota
        {
            get { return _maxDiskQuota; }
            set
            {
                SetProperty(ref _maxDiskQuota, value, MaxDiskQuotaChanged);
            }
        }
        protected virtual void MaxDiskQuotaChanged()
        {
            // The backing field is written directly, so the rounded value raises no second
            // notification. Math.Round uses banker's rounding by default: 2.5 becomes 2 and 3.5
            // becomes 4.
            _maxDiskQuota = Math.Round(_maxDiskQuota, 0);
            setDisplayUserStorage();
            MarkChange();
        }

        private string _userStatus = "I"; // "I" = inactive by default
        public string UserStatus
        {
            get { return _userStatus; }
            set { SetProperty(ref _userStatus, value, MarkChange); }
        }

        private string _internalReference = string.Empty;
        public string InternalReference
        {
            get { return _internalReference; }
            set { SetProperty(ref _internalReference, value, MarkChange); }
        }

        bool _locked = false;
        public bool Locked
        {
            get { return _locked; }
            set { SetProperty(ref _locked, value, MarkChange); }
        }


        //available user roles.....

        bool _teamOwner = false;
        public bool TeamOwner
        {
            get { return _teamOwner; }
            set
            {
                SetProperty(ref _teamOwner, value, TeamOwnerChanged);
            }
        }
        /// <summary>
        /// Clearing TeamOwner while no other role is set switches InternalUser on, which applies
        /// the member permission defaults. Setting it true grants every Allow flag, including the
        /// three Cp administration flags.
        /// </summary>
        protected virtual void TeamOwnerChanged()
        {
            if (TeamOwner)
            {
                TeamAdmin = false;
                ExternalUser = false;
                InternalUser = false;
                AllowAdminRequest = true;
                AllowEmptyRecyclebin = true;
                AllowExportData = true;
                AllowShareExternal = true;
                AllowCreateCpGroup = true;
                AllowInviteCpContact = true;
                AllowAdminCpUser= true;
                AllowAdminCpSearchKey= true;
                AllowAdminCpDevice= true;
            }
            else if (!TeamAdmin && !TeamOwner && !ExternalUser)
            {
                InternalUser = true;
            }
            MarkChange();
        }

        bool _teamAdmin = false;
        public bool TeamAdmin
        {
            get { return _teamAdmin; }
            set
            {
                SetProperty(ref _teamAdmin, value, TeamAdminChanged);
            }
        }
        /// <summary>
        /// Unlike TeamOwnerChanged, this leaves AllowAdminCpUser, AllowAdminCpSearchKey and
        /// AllowAdminCpDevice at whatever values they already had.
        /// </summary>
        protected virtual void TeamAdminChanged()
        {
            if (TeamAdmin)
            {
                TeamOwner = false;
                ExternalUser = false;
                InternalUser = false;
                AllowAdminRequest = true;
                AllowEmptyRecyclebin = true;
                AllowExportData = true;
                AllowShareExternal = true;
                AllowCreateCpGroup = true;
                AllowInviteCpContact = true;
            }
            else if (!TeamAdmin && !TeamOwner && !ExternalUser)
            {
                InternalUser = true;
            }
            MarkChange();
        }

        bool _internalUser = true;
        public bool InternalUser
        {
            get { return _internalUser; }
            set
            {
                SetProperty(ref _internalUser, value, InternalUserChanged);
            }
        }
        /// <summary>
        /// Demoting to member resets only the listed flags. AllowAdminRequest, AllowExportData,
        /// AllowCreateCpGroup and AllowInviteCpContact keep their earlier values.
        /// </summary>
        protected virtual void InternalUserChanged()
        {
            if (InternalUser)
            {
                TeamOwner = false;
                TeamAdmin = false;
                ExternalUser = false;

                AllowEmptyRecyclebin = true;
                AllowShareExternal = true;
                AllowAdminCpUser = false;
                AllowAdminCpSearchKey = false;
                AllowAdminCpDevice = false;
            }
            else if (!TeamAdmin && !TeamOwner && !ExternalUser)
            {
                // This re-enters the setter: clearing InternalUser while no other role is set
                // immediately turns it back on and runs the member branch, so a user always keeps
                // at least one role.
                InternalUser = true;
            }
            MarkChange();
        }

        bool _externalUser = false;
        public bool ExternalUser
        {
            get { return _externalUser; }
            set
            {
                SetProperty(ref _externalUser, value, ExternalUserChanged);
            }
        }
        /// <summary>
        /// Setting ExternalUser revokes every Allow flag set by the role handlers. AllowMobileLogin
        /// is not touched.
        /// </summary>
        protected virtual void ExternalUserChanged()
        {
            if (ExternalUser)
            {
                TeamOwner = false;
                TeamAdmin = false;
                InternalUser = false;
                AllowAdminRequest = false;
                AllowEmptyRecyclebin = false;
                AllowExportData = false;
                AllowShareExternal = false;
                AllowCreateCpGroup = false;
                AllowInviteCpContact = false;
                AllowAdminCpUser = false;
                AllowAdminCpSearchKey = false;
                AllowAdminCpDevice = false;
            }
            else if (!TeamAdmin && !TeamOwner && !ExternalUser)
            {
                InternalUser = true;
            }
            MarkChange();
        }

        public string SystemGroupCode { get; set; }
        /// <summary>
        /// These are plain auto-properties, so a binding does not refresh when the role handlers
        /// change them.
        /// </summary>
        public bool AllowShareExternal { get; set; }
        public bool AllowEmptyRecyclebin { get; set; }
        public bool AllowAdminRequest { get; set; }
        public bool AllowExportData { get; set; }
        public bool AllowMobileLogin { get; set; }

        bool _allowCreateCpGroup = false;
        public bool AllowCreateCpGroup
        {
            get { return _allowCreateCpGroup; }
            set { SetProperty(ref _allowCreateCpGroup, value); }
        }
        bool _allowInviteCpContact = false;
        public bool AllowInviteCpContact
        {
            get { return _allowInviteCpContact; }
            set { SetProperty(ref _allowInviteCpContact, value); }
        }
        bool _allowAdminCpUser = false;
        public bool AllowAdminCpUser
        {
            get { return _allowAdminCpUser; }
            set { SetProperty(ref _allowAdminCpUser, value); }
        }
        bool _allowAdminCpSearchKey = false;
        public bool AllowAdminCpSearchKey
        {
            get { return _allowAdminCpSearchKey; }
            set { SetProperty(ref _allowAdminCpSearchKey, value); }
        }
        bool _allowAdminCpDevice = false;
        public bool AllowAdminCpDevice
        {
            get { return _allowAdminCpDevice; }
            set { SetProperty(ref _allowAdminCpDevice, value); }
        }

        public bool SuperUser { get; set; }
        public bool DataManager { get; set; }
        public long TeamID { get; set; }
        /// <summary>
        /// For example, SystemGroupCode "G1" and LoginName "alice" give "G1:alice"; a null group
        /// code gives ":alice".
        /// </summary>
        public string UID { get { return SystemGroupCode + ":" + LoginName; } }
        public string UserType { get; set; }
        public string CreatedDate { get; set; }

        public double SpaceUsed { get; set; }

        double _userStorageRatio = 0;
        public double UserStorageRatio
        {
            get { return _userStorageRatio; }
            set { SetProperty(ref _userStorageRatio, value); }
        }

        bool _isActive = false;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value, IsActiveChanged); }
        }
        protected virtual void IsActiveChanged()
        {
            // Syncs the status code; the setter then raises MarkChange.
            if (IsActive) UserStatus = "A"; else UserStatus = "I";
        }

        public string DisplaySpaceUsed { get; set; }
        public string DisplayMaxDiskQuota { get; set; }
        public string DisplayUserStorage { get; set; }

        string _displayUserStoragePercentage = string.Empty;
        public string DisplayUserStoragePercentage
        {
            get { return _displayUserStoragePercentage; }
            set { SetProperty(ref _displayUserStoragePercentage, value); }
        }
        /// <summary>
        /// Sizes are in megabytes, with 1000 per gigabyte. Example: SpaceUsed 1536 and MaxDiskQuota
        /// 2000 give "1.54G", "2G", ratio 0.768 and "76.8%". A ratio above 1, an infinite ratio
        /// (quota 0 with usage) or NaN (both 0) all show "N/A".
        /// </summary>
        private void setDisplayUserStorage()
        {
            DisplaySpaceUsed = $"{Math.Round(SpaceUsed, 2)}M";
            DisplayMaxDiskQuota = $"{Math.Round(MaxDiskQuota, 2)}M";

            double gbSpaceUsed = SpaceUsed / (double)1000;
            double gbMaxDiskQuota = MaxDiskQuota / (double)1000;

            if (gbSpaceUsed >= 1) DisplaySpaceUsed = $"{Math.Round(gbSpaceUsed, 2)}G";
            if (gbMaxDiskQuota >= 1) DisplayMaxDiskQuota = $"{Math.Round(gbMaxDiskQuota, 2)}G";

            // Only the used amount is shown; the quota is not part of this string.
            DisplayUserStorage = $"{DisplaySpaceUsed}";

            UserStorageRatio = (double)SpaceUsed / (double)MaxDiskQuota;
            var _userStoragePercentageOrg = UserStorageRatio * (double)100;

            if (UserStorageRatio <= 1)
            {
                DisplayUserStoragePercentage = $"{Math.Round(_userStoragePercentageOrg, 2)}%";
            }
            else
            {
                DisplayUserStoragePercentage = "N/A";
            }
        }

        /// <summary>
        /// SuperUser takes priority over the role flags. In this class this runs only from the
        /// dictionary constructor, so later role changes leave UserType as it was.
        /// </summary>
        private void setUserType()
        {
            if (SuperUser)
            {
                UserType = AppResources.RootAdministrator;
            }
            else if (ExternalUser)
            {
                UserType = AppResources.ExternalUser;
            }
            else if (TeamOwner)
            {
                UserType = AppResources.BusinessOwner;
            }
            else if (TeamAdmin)
            {
                UserType = AppResources.Administrator;
            }
            else
            {
                UserType = AppResources.Member;
            }
        }

        /// <summary>
        /// A public field with no notification: changing it does not rebuild UserIconImageSource.
        /// </summary>
        public string IconFileName = string.Empty;

        string _userIconImageSource = string.Empty;
        public string UserIconImageSource
        {
            get { return _userIconImageSource; }
            set { SetProperty(ref _userIconImageSource, value); }
        }

        /// <summary>
        /// Set by setters and validators on any accepted change; nothing in this class clears it
        /// except the dictionary constructor.
        /// </summary>
        public bool MarkChanged { get; set; }
        protected virtual void MarkChange()
        {
            MarkChanged = true;
        }

        /// <summary>
        /// All four validators run even after one fails. Each one that passes calls MarkChange, so
        /// checking a valid user also sets MarkChanged, and ValidateLoginName may lowercase
        /// LoginName.
        /// </summary>
        public bool IsValid()
        {
            ValidateLoginName();
            ValidateLoginPassword();
            ValidateEmail();
            ValidateUserName();
            return IsLoginNameValid && IsLoginPasswordValid && IsEmailValid && IsUserNameValid;
        }

        //Self delete not allowed
        public bool CanDelete
        {
            // Settings.UserID is a string, compared with ID.ToString(). An owner may delete anyone
            // but themselves, an admin may delete anyone but themselves and team owners, and
            // everyone else may delete no one. IsOwner is checked first, so the owner rule applies
            // when both settings are true.
            get
            {
                if (Settings.IsOwner) return (Settings.UserID != ID.ToString());

                if (Settings.IsAdmin) return (Settings.UserID != ID.ToString() && (!TeamOwner));

                return false;
            }
        }


    }
}
