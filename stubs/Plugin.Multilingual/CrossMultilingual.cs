// Stand-in for Plugin.Multilingual (not served): the app's current culture and the device's.
using System.Globalization;

namespace Plugin.Multilingual.Abstractions
{
    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; set; }
        CultureInfo DeviceCultureInfo { get; }
    }
}

namespace Plugin.Multilingual
{
    using Plugin.Multilingual.Abstractions;

    public static class CrossMultilingual
    {
        public static IMultilingual Current { get; } = new MultilingualImplementation();
    }

    public class MultilingualImplementation : IMultilingual
    {
        public CultureInfo CurrentCultureInfo
        {
            get => CultureInfo.CurrentUICulture;
            set => CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = value;
        }

        public CultureInfo DeviceCultureInfo => CultureInfo.InstalledUICulture;
    }
}
