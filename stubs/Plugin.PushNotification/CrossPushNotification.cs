// Stand-in for Plugin.PushNotification (not served): the event raised when the user taps a push
// notification. The console screen's `notify KEY=VALUE …` raises it.
using System;
using System.Collections.Generic;

namespace Plugin.PushNotification
{
    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data) { Data = data; }

        public IDictionary<string, object> Data { get; }
    }

    public delegate void PushNotificationResponseEventHandler(object source, PushNotificationResponseEventArgs e);

    public interface IPushNotification
    {
        event PushNotificationResponseEventHandler OnNotificationOpened;
    }

    public class CrossPushNotification : IPushNotification
    {
        public static IPushNotification Current { get; } = new CrossPushNotification();

        public event PushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>What the platform does when a notification is tapped.</summary>
        public static void RaiseNotificationOpened(IDictionary<string, object> data) =>
            ((CrossPushNotification)Current).OnNotificationOpened?.Invoke(Current, new PushNotificationResponseEventArgs(data));
    }
}
