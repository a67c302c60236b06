/*
 * Holds the signed-in account, the app preferences and the saved accounts as named values in the
 * Plugin.Settings store. Each property reads or writes its own key, the property name, on every
 * access, and nothing is cached. Common reads the current account from here, and SwitchToAccount
 * copies a saved account's values into these properties so that they describe one account at a
 * time; Logout clears Token. AccountDirectory is the one value kept as JSON, holding each saved
 * account's values by account key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ChatPointX.Helpers
{
    /// <summary>
    /// The app's saved state, kept in the Plugin.Settings store under the property names.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Fetched on each access, so every property works on the same current store.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Theme codes as Common.SetTheme takes them: "1" is Light, "2" is Dark, and anything else,
        /// the empty default included, is Gray.
        /// </summary>
        public static string Theme
        {
            get => AppSettings.GetValueOrDefault(nameof(Theme), "");
            set => AppSettings.AddOrUpdateValue(nameof(Theme), value);
        }

        public static string Language
        {
            get => AppSettings.GetValueOrDefault(nameof(Language), "");
            set => AppSettings.AddOrUpdateValue(nameof(Language), value);
        }

        /// <summary>
        /// A saved value wins over the built-in default, which is returned only before any value is
        /// written.
        /// </summary>
        public static string Version
        {
            get => AppSettings.GetValueOrDefault(nameof(Version), "3.15.6");
            set => AppSettings.AddOrUpdateValue(nameof(Version), value);
        }

        /// <summary>
        /// An empty value means the current account is signed out: Logout clears it, and
        /// SwitchToAccount puts back the token saved in the account's directory entry.
        /// </summary>
        public static string Token
        {
            get => AppSettings.GetValueOrDefault(nameof(Token), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Token), value);
        }

        /// <summary>
        /// Base of the icon and preview addresses that Common builds when no host is passed.
        /// </summary>
        public static string CompanyHost
        {
            get => AppSettings.GetValueOrDefault(nameof(CompanyHost), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(CompanyHost), value);
        }

        /// <summary>
        /// Together with LoginName this forms the account key "CODE|login" that indexes
        /// AccountDirectory; IsMyAccount compares both while ignoring case.
        /// </summary>
        public static string CompanyCode
        {
            get => AppSettings.GetValueOrDefault(nameof(CompanyCode), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(CompanyCode), value);
        }

        public static string CompanyName
        {
            get => AppSettings.GetValueOrDefault(nameof(CompanyName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(CompanyName), value);
        }

        public static string LoginName
        {
            get => AppSettings.GetValueOrDefault(nameof(LoginName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(LoginName), value);
        }

        /// <summary>
        /// Copied back from the account's directory entry by SwitchToAccount.
        /// </summary>
        public static string Password
        {
            get => AppSettings.GetValueOrDefault(nameof(Password), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(Password), value);
        }

        public static string UserID
        {
            get => AppSettings.GetValueOrDefault(nameof(UserID), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(UserID), value);
        }

        public static string UserName
        {
            get => AppSettings.GetValueOrDefault(nameof(UserName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(UserName), value);
        }

        /// <summary>
        /// GetDomainLevel maps "E" to 2, "P" to 1 and anything else, the empty default too, to 0,
        /// and that level gates plan features.
        /// </summary>
        public static string PlanCode
        {
            get => AppSettings.GetValueOrDefault(nameof(PlanCode), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(PlanCode), value);
        }

        public static string IconFileName
        {
            get => AppSettings.GetValueOrDefault(nameof(IconFileName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(IconFileName), value);
        }

        public static bool IsOwner
        {
            get => AppSettings.GetValueOrDefault(nameof(IsOwner), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsOwner), value);
        }

        public static bool IsAdmin
        {
            get => AppSettings.GetValueOrDefault(nameof(IsAdmin), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsAdmin), value);
        }

        /// <summary>
        /// GetMyAccountLevel reads this: an external user with write rights gets level 0 instead of
        /// 1.
        /// </summary>
        public static bool IsExternal
        {
            get => AppSettings.GetValueOrDefault(nameof(IsExternal), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsExternal), value);
        }

        /// <summary>
        /// The Allow flags come from the account entry through SwitchToAccount and read false until
        /// written.
        /// </summary>
        public static bool AllowCreateCpGroup
        {
            get => AppSettings.GetValueOrDefault(nameof(AllowCreateCpGroup), false);
            set => AppSettings.AddOrUpdateValue(nameof(AllowCreateCpGroup), value);
        }

        public static bool AllowInviteCpContact
        {
            get => AppSettings.GetValueOrDefault(nameof(AllowInviteCpContact), false);
            set => AppSettings.AddOrUpdateValue(nameof(AllowInviteCpContact), value);
        }

        public static bool AllowAdminCpUser
        {
            get => AppSettings.GetValueOrDefault(nameof(AllowAdminCpUser), false);
            set => AppSettings.AddOrUpdateValue(nameof(AllowAdminCpUser), value);
        }

        public static bool AllowAdminCpSearchKey
        {
            get => AppSettings.GetValueOrDefault(nameof(AllowAdminCpSearchKey), false);
            set => AppSettings.AddOrUpdateValue(nameof(AllowAdminCpSearchKey), value);
        }

        public static bool AllowAdminCpDevice
        {
            get => AppSettings.GetValueOrDefault(nameof(AllowAdminCpDevice), false);
            set => AppSettings.AddOrUpdateValue(nameof(AllowAdminCpDevice), value);
        }

        /// <summary>
        /// Reads 0 until SwitchToAccount copies in an account's limit.
        /// </summary>
        public static int UploadFilesizeLimit
        {
            get => AppSettings.GetValueOrDefault(nameof(UploadFilesizeLimit), 0);
            set => AppSettings.AddOrUpdateValue(nameof(UploadFilesizeLimit), value);
        }

        public static bool UpgradeRequired
        {
            get => AppSettings.GetValueOrDefault(nameof(UpgradeRequired), false);
            set => AppSettings.AddOrUpdateValue(nameof(UpgradeRequired), value);
        }

        public static string RemoteNotificationToken
        {
            get => AppSettings.GetValueOrDefault(nameof(RemoteNotificationToken), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(RemoteNotificationToken), value);
        }

        public static bool IsRemoteNotificationTokenUpdated
        {
            get => AppSettings.GetValueOrDefault(nameof(IsRemoteNotificationTokenUpdated), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsRemoteNotificationTokenUpdated), value);
        }

        public static int Badge
        {
            get => AppSettings.GetValueOrDefault(nameof(Badge), 0);
            set => AppSettings.AddOrUpdateValue(nameof(Badge), value);
        }

        public static string AndroidIntentFilterText
        {
            get => AppSettings.GetValueOrDefault(nameof(AndroidIntentFilterText), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(AndroidIntentFilterText), value);
        }

        public static string AndroidIntentFilterFileURI
        {
            get => AppSettings.GetValueOrDefault(nameof(AndroidIntentFilterFileURI), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(AndroidIntentFilterFileURI), value);
        }

        public static string AndroidIntentFilterFileName
        {
            get => AppSettings.GetValueOrDefault(nameof(AndroidIntentFilterFileName), string.Empty);
            set => AppSettings.AddOrUpdateValue(nameof(AndroidIntentFilterFileName), value);
        }

        /// <summary>The address of the directory that maps a company code to its server.</summary>
        public static string DirectoryUrl
        {
            // Only the default is built in; a saved value replaces it for every later read.
            get => AppSettings.GetValueOrDefault(nameof(DirectoryUrl), "https://dpauth.example/dpAuth/svc/post/");
            set => AppSettings.AddOrUpdateValue(nameof(DirectoryUrl), value);
        }

        /// <summary>The saved accounts by account key ("CODE|login"), kept as JSON.</summary>
        public static Dictionary<string, Dictionary<string, dynamic>> AccountDirectory
        {
            // Deserialized afresh on each read, giving an empty dictionary when nothing is saved,
            // so edits to the returned dictionary persist only when it is assigned back, as
            // SwitchToAccount and Logout do. Values are dynamic, so readers convert them with
            // Convert.
            get => JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, dynamic>>>(AppSettings.GetValueOrDefault(nameof(AccountDirectory), "{}"));
            // Rewrites every saved account as one JSON string, so an entry missing from the
            // assigned dictionary is dropped from the store.
            set => AppSettings.AddOrUpdateValue(nameof(AccountDirectory), JsonConvert.SerializeObject(value));
        }
    }
}
