/*
 * Contract for shared login data kept as string dictionaries. It holds per-account entries in a
 * string-keyed map, which can be deleted by company code and login name or by account key.
 */
using System.Collections.Generic;

namespace ChatPointX.Services
{
    public interface IShareLoginService
    {
        void WriteShareLoginData(Dictionary<string, string> dictionary);

        Dictionary<string, string> ReadShareLoginData();

        void ClearShareLoginData();

        void SaveAccountToShareLoginData(Dictionary<string, string> dictionary);

        void DeleteAccountFromShareLoginData(string company_code, string login_name);

        void DeleteAccountFromShareLoginData(string account_key);

        Dictionary<string, Dictionary<string, string>> GetAccountsFromShareLoginData();

        void UpdateCurrentAccountToShareLoginData();
    }
}
