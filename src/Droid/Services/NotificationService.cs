/*
 * Shows and cancels Android status-bar notifications and keeps the app icon badge in step with
 * them. ProcessNotificationContent reads an action dictionary and routes it to Show or Cancel.
 * Show builds the notification, registers a default channel on Android 8.0 and later, and attaches
 * a tap intent that relaunches the app's launcher activity with the title, body and badge as
 * extras. The package name and NotificationManager are fetched from the application context on
 * every access.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;

using Plugin.Badge;
using Plugin.LocalNotifications;

using Xamarin.Forms;

using ChatPointX.Services;

namespace ChatPointX.Droid.Services
{
    public class NotificationService : INotificationService
    {
        public static int NotificationIconId { get; set; } = 2131165326;

        const string ACTION_SHOW = "show";
        const string ACTION_CANCEL = "cancel";

        string _packageName => Android.App.Application.Context.PackageName;
        NotificationManager _manager => (NotificationManager)Android.App.Application.Context
            .GetSystemService(Context.NotificationService);

        /// <summary>
        /// Expects an "action" key of "show" or "cancel". "show" also needs "id", "title", "body"
        /// and "badge", while "cancel" needs only "id". Any other action is ignored.
        /// </summary>
        public void ProcessNotificationContent(Dictionary<string, object> notification_content)
        {
            if (notification_content["action"].ToString() == ACTION_SHOW)
            {
                Show(
                    Convert.ToInt32(notification_content["id"]),
                    notification_content["title"].ToString(),
                    notification_content["body"].ToString(),
                    Convert.ToInt32(notification_content["badge"])
                );
            }
            else if (notification_content["action"].ToString() == ACTION_CANCEL)
            {
                Cancel(Convert.ToInt32(notification_content["id"]));
            }
        }

        public void Show(int id, string title, string body, int badge)
        {
            var builder = new Notification.Builder(Android.App.Application.Context);

            builder.SetContentTitle(title);
            builder.SetContentText(body);
            builder.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification));
            builder.SetAutoCancel(true);

            // A zero icon id falls back to the fixed resource id below.
            if (NotificationIconId != 0)
            {
                builder.SetSmallIcon(NotificationIconId);
            }
            else
            {
                builder.SetSmallIcon(2131165730);
            }

            // API level 26 is where notification channels are required. Creating the same channel
            // id again on later calls leaves the existing channel in place.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var channelId = _packageName + ".general";

                var channel = new NotificationChannel(channelId, "General", NotificationImportance.Default);
                _manager.CreateNotificationChannel(channel);
                builder.SetChannelId(channelId);
            }

            var intent = GetLauncherActivity();
            // NewTask with ClearTask starts the launcher activity in a fresh task, dropping any
            // activities already open in it.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            intent.PutExtra("notification_title", title);
            intent.PutExtra("notification_body", body);
            intent.PutExtra("notification_badge", badge);

            var stackBuilder = AndroidX.Core.App.TaskStackBuilder.Create(Android.App.Application.Context);
            stackBuilder.AddNextIntent(intent);

            // Request code 0 with UpdateCurrent means every notification shares one PendingIntent,
            // whose extras are replaced by the latest call.
            var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);
            builder.SetContentIntent(resultPendingIntent);

            CrossBadge.Current.SetBadge(badge);

            // Posting with an id that is already shown replaces that notification.
            _manager.Notify(id, builder.Build());
        }

        public static Intent GetLauncherActivity()
        {
            var packageName = Android.App.Application.Context.PackageName;
            return Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(packageName);
        }

        public void Cancel(int id)
        {
            NotificationManagerCompat.From(Android.App.Application.Context).Cancel(id);

            // Clears the whole badge, not just the part belonging to this notification.
            CrossBadge.Current.ClearBadge();
        }

        private Intent CreateIntent(int id)
        {
            return new Intent(Android.App.Application.Context, typeof(ScheduledAlarmHandler))
                .SetAction("LocalNotifierIntent" + id);
        }

        private AlarmManager GetAlarmManager()
        {
            return Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
        }
    }
}
