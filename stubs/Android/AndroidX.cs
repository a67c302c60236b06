// Stand-in for the AndroidX bindings (Xamarin.AndroidX.AppCompat, Xamarin.AndroidX.Core): ActionMode, TaskStackBuilder, NotificationManagerCompat.
using Android.App;
using Android.Content;

namespace AndroidX.AppCompat.View
{
    /// <summary>A contextual action bar (the menu a long press opens).</summary>
    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract void Finish();
    }
}

namespace AndroidX.Core.App
{
    public class TaskStackBuilder : Java.Lang.Object
    {
        private TaskStackBuilder() { }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();

        /// <summary>
        /// The intent is ignored here and GetPendingIntent ignores its arguments; AndroidX's
        /// TaskStackBuilder stacks the intents and returns a PendingIntent that starts them.
        /// </summary>
        public TaskStackBuilder AddNextIntent(Intent nextIntent) => this;

        public PendingIntent GetPendingIntent(int requestCode, int flags) => new PendingIntent();
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager manager;

        private NotificationManagerCompat(NotificationManager manager) => this.manager = manager;

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Cancel(int id) => manager.Cancel(id);
    }
}
