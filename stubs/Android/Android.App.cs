// Stand-in for Mono.Android's Android.App: activities and their start, the application context, services, notifications and the manifest attributes.
using System;
using System.Runtime.ExceptionServices;
using Android.Content;
using Android.OS;
using ConsoleScreen;
using Plugin.CurrentActivity;

namespace Android.App
{
    public class Activity : Context
    {
        /// <summary>
        /// Android tells the application's lifecycle callbacks that the activity was created; that is how
        /// Plugin.CurrentActivity learns which activity is current.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) => CrossCurrentActivity.Current.Activity = this;

        /// <summary>A running single-task activity is handed a new intent here instead of being started again.</summary>
        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>The intent that started the activity.</summary>
        public Intent Intent { get; set; }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : Context
    {
        /// <summary>The application's context: the same package and folders as every activity.</summary>
        public static Context Context { get; } = new Application();
    }

    public abstract class Service : Context
    {
    }

    /// <summary>What Android uses to drive an activity's lifecycle.</summary>
    public class Instrumentation
    {
        /// <summary>
        /// Runs the activity's OnCreate on the main thread (the console screen's, made here if it is not
        /// yet) and waits until the app is idle; an exception in OnCreate is thrown here, as it would
        /// crash the app. Then, as Firebase does once the app runs, hands its messaging service the token;
        /// what another app shares (the console screen's `share` and `share-file`) reaches the activity's
        /// OnNewIntent, as for a running single-task activity.
        /// </summary>
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            Screen.Init();
            Exception error = null;
            Screen.Current.Invoke(() =>
            {
                try { activity.PerformCreate(icicle); }
                catch (Exception e) { error = e; }
            });
            if (error != null) ExceptionDispatchInfo.Throw(error);
            Firebase.Messaging.FirebaseMessagingService.Start(activity.GetType().Assembly);
            Screen.ShareReceived = (text, file) => CallActivityOnNewIntent(activity, Intent.Send(text, file));
        }

        public virtual void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);
    }

    public class Notification : Java.Lang.Object
    {
        private Notification(string title, string text)
        {
            Title = title;
            Text = text;
        }

        internal string Title { get; }
        internal string Text { get; }

        public class Builder : Java.Lang.Object
        {
            private string title, text;

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetChannelId(string channelId) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => new Notification(title, text);
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    /// <summary>Shows notifications: the stand-in phone prints them.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) { }

        public void Notify(int id, Notification notification) => Console.WriteLine($"[notification] {notification.Title}: {notification.Text}");

        internal void Cancel(int id) => Console.WriteLine($"[notification cancelled] {id}");
    }

    public class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager() { }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal PendingIntent() { }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }
}
