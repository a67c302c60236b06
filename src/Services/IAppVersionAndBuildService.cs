/*
 * Contract that returns the app's version and build numbers as strings.
 */
namespace ChatPointX.Services
{
    public interface IAppVersionAndBuildService
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
