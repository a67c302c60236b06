// Stand-in for Mono.Android's Android.Content: the app's Context (package, files folder, system services), Intent and the content resolver.
using System;
using System.Collections.Generic;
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

    /// <summary>
    /// A request to start a component: its action and extras. The stand-in phone fires only the one that
    /// another app's share sends (ACTION_SEND, with EXTRA_TEXT or EXTRA_STREAM).
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context packageContext, Type type) { }

        internal Intent() { }

        public string Action { get; private set; }

        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        internal Intent PutExtra(string name, Java.Lang.Object value) { extras[name] = value; return this; }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;
        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        /// <summary>What another app sends when it shares a text, or a file (as a file:// address), with this one.</summary>
        internal static Intent Send(string text, string file) => file == null
            ? new Intent().SetAction(ActionSend).PutExtra(ExtraText, text)
            : new Intent().SetAction(ActionSend).PutExtra(ExtraStream, Android.Net.Uri.Parse(new System.Uri(Path.GetFullPath(file)).AbsoluteUri));
    }

    /// <summary>Opens what a content:// address names: here the file at its path.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2,
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The intent that starts the app's launcher activity.</summary>
        public Intent GetLaunchIntentForPackage(string packageName) => new Intent();
    }
}
