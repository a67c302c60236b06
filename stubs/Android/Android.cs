// Stand-in for Mono.Android's small namespaces: Android.OS, Android.Media, Android.Net, Android.Views, Android.Widget, Android.Graphics.
using System;
using System.Globalization;

namespace Android.OS
{
    /// <summary>Saved activity state; the stand-in phone never saves any.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 13.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>The path part: for "content://host/a/b.jpg" it is "/a/b.jpg"; a plain path is itself.</summary>
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : text;

        public override string ToString() => text;
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }

#pragma warning disable CS0067 // raised by touches on the native view, which the console screen does not make
        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
#pragma warning restore CS0067

        public class LongClickEventArgs : EventArgs
        {
        }
    }

    public class ViewGroup : View
    {
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        /// <summary>The console screen shows no colours, so the colour changes nothing it prints.</summary>
        public void SetTextColor(Android.Graphics.Color color) { }
    }
}

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public readonly struct Color
    {
        private readonly uint argb;

        private Color(uint argb) => this.argb = argb;

        /// <summary>Reads "#RRGGBB" (opaque) or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(hex.Length == 6 ? 0xFF000000 | value : value);
        }
    }
}
