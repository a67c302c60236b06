using System.Threading.Tasks;
using ChatPointX.Helpers;
using MonkeyCache.SQLite;
using Xamarin.Essentials;

namespace ChatPointX.Plugins.ValnoDorSDK
{
    /// <summary>
    /// Chooses the transport for ValnoDor API calls: the signed-in session's, unless the build holds a
    /// common API key for one fixed host.
    /// </summary>
    public static class DPSDK
    {
        public static Task<bool> Validate() =>
            Task.FromResult(string.IsNullOrEmpty(Preferences.Get(Constants.DPAPI_AUTHENTICATIONTOKEN, "")));

        public static object IsValidAPICache(string cache_key) => !Barrel.Current.IsExpired(cache_key);
    }
}
