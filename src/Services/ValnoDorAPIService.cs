/*
 * Sets up the service's relative endpoint paths, its cache flag and default account key, and names
 * the cache store on construction.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using ZXing;

namespace ChatPointX.Services
{
  public partial class ValnoDorAPIService
  {

    private const int CompanyCodeBaseLength = 5;

    protected bool cache_mode;

    protected String wcf_v2_uri = "";
    protected String wcf_filefolder_uri = "";
    protected String wcf_stat_uri = "";
    protected String default_account_key = string.Empty;

    public ValnoDorAPIService(bool apply_cache_mode = false, string account_key = "")
    {
      // Only relative paths are assigned here; no host is set in this constructor.
      wcf_v2_uri = "/wcf_v2/svc/post/";
      wcf_filefolder_uri = "/wcf_filefolder/svc/post/";
      wcf_stat_uri = "/wcf_filefolder/stat/post/";

      // MonkeyCache uses this ApplicationId to locate its SQLite store, so it is set before any
      // Barrel cache access.
      MonkeyCache.SQLite.Barrel.ApplicationId = "ChatPoint";

      // With the default arguments, cache mode is off and the account key is empty.
      cache_mode = apply_cache_mode;
      default_account_key = account_key;
    }
  }
}
