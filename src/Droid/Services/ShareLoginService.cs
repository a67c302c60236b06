/*
 * Implements IShareLoginService without keeping any data. The methods that write, save, delete,
 * clear or update return without effect. The two read methods hand back a new empty dictionary on
 * each call, so nothing written earlier can be read back.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Content.PM;
using Android.OS;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using ChatPointX.Helpers;
using ChatPointX.Services;

namespace ChatPointX.Droid.Services
{
    public class ShareLoginService : IShareLoginService
    {
        private const string account_directory_key = "account_directory";
        private const string login_name_key = "login_name";
        private const string password_key = "password";
        private const string company_code_key = "company_code";
        private const string user_token_key = "user_token";
        private const string company_host_key = "company_host";
        private const string language_key = "language";

        public void WriteShareLoginData(Dictionary<string, string> dictionary)
        {
        }

        /// <summary>
        /// Callers always get an empty, fresh dictionary, so adding entries to it changes nothing
        /// stored.
        /// </summary>
        public Dictionary<string, string> ReadShareLoginData()
        {
            return new Dictionary<string, string>();
        }

        public void ClearShareLoginData()
        {
        }

        public void SaveAccountToShareLoginData(Dictionary<string, string> dictionary)
        {
        }


        /// <summary>
        /// Both overloads of DeleteAccountFromShareLoginData return without effect.
        /// </summary>
        public void DeleteAccountFromShareLoginData(string company_code, string login_name)
        {
        }

        public void DeleteAccountFromShareLoginData(string account_key)
        {
        }

        /// <summary>
        /// Returns a new empty outer dictionary each time, so iterating over it yields no accounts.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetAccountsFromShareLoginData()
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }

        public void UpdateCurrentAccountToShareLoginData()
        {
        }
    }
}
