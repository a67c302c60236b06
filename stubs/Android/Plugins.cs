// Stand-in for the Android side of three plug-ins: Plugin.CurrentActivity, Plugin.Badge and Plugin.LocalNotifications' alarm receiver.
using System;
using Android.App;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public sealed class CurrentActivityImplementation
    {
        /// <summary>The activity Android last created (set by Activity.OnCreate, as the plug-in's lifecycle callback does).</summary>
        public Activity Activity { get; set; }
    }
}

namespace Plugin.Badge
{
    public static class CrossBadge
    {
        public static BadgeImplementation Current { get; } = new BadgeImplementation();
    }

    /// <summary>The number on the app's launcher icon: the stand-in phone prints it.</summary>
    public sealed class BadgeImplementation
    {
        public void SetBadge(int badgeNumber) => Console.WriteLine($"[badge] {badgeNumber}");

        public void ClearBadge() => Console.WriteLine("[badge] 0");
    }
}

namespace Plugin.LocalNotifications
{
    /// <summary>The receiver Android calls when a scheduled local notification is due.</summary>
    public class ScheduledAlarmHandler : Java.Lang.Object
    {
    }
}
