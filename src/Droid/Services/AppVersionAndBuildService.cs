using System;
using ChatPointX.Services;

namespace ChatPointX.Droid.Services
{
    /// <summary>The installed app's version and build: the head assembly's version, e.g. "3.15.6" and "0".</summary>
    public class AppVersionAndBuildService : IAppVersionAndBuildService
    {
        private static readonly Version version = typeof(AppVersionAndBuildService).Assembly.GetName().Version;

        public string GetVersionNumber() => version.ToString(3);

        public string GetBuildNumber() => version.Revision.ToString();
    }
}
