using ChatPointX.Services;
using Prism.Mvvm;

namespace ChatPointX.ViewModels
{
    /// <summary>
    /// The version page: the installed app's version and build, as the platform reports them.
    /// </summary>
    public class VersionPageViewModel : BindableBase
    {
        public string VersionName { get; }

        public VersionPageViewModel(IAppVersionAndBuildService appVersionAndBuildService)
        {
            VersionName = $"{appVersionAndBuildService.GetVersionNumber()} ({appVersionAndBuildService.GetBuildNumber()})";
        }
    }
}
