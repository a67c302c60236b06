// Stand-in for Mono.Android's Android.Content: the app's Context (package, files folder, system services), Intent and the content resolver.
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Xamarin.Essentials;

namespace Android.Content
{
    /// <summary>
    /// What every activity, service and the application share: one package whose files folder is the
    /// app's data folder.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        private static readonly NotificationManager notificationManager = new NotificationManager();
        private static readonly AlarmManager alarmManager = new AlarmManager();

        public string PackageName => "com.chatpointx.android";

        public PackageManager PackageManager { get; } = new PackageManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? notificationManager : name == AlarmService ? alarmManager : (Java.Lang.Object)null;

        /// <summary>The app's own folder on shared storage: here the app's data folder (type "" is its root).</summary>
        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, type ?? "")).FullName);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NewTask = 0x10000000,
    }

    /// <summary>A request to start a component. The stand-in phone never fires one, so it keeps nothing.</summary>
    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type) { }

        internal Intent() { }

        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent SetAction(string action) => this;
        public Intent PutExtra(string name, string value) => this;
        public Intent PutExtra(string name, int value) => this;
    }

    /// <summary>Opens what a content:// address names: here the file at its path.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The intent that starts the app's launcher activity.</summary>
        public Intent GetLaunchIntentForPackage(string packageName) => new Intent();
    }
}
