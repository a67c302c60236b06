// Stand-in for Xamarin.Firebase.Messaging: the messaging service base class, its messages, and the token Firebase gives the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Essentials;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        private const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }

        /// <summary>
        /// What Firebase does once the app runs: starts the service the app declares for MESSAGING_EVENT and
        /// gives it the install's token (made once, then kept), off the main thread. It waits for OnNewToken
        /// to return, so what it stores is stored before the app can be closed.
        /// </summary>
        internal static void Start(Assembly app)
        {
            var service = app.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(MessagingEvent)));
            if (service == null) return;
            var token = Preferences.Get("firebase.token", "");
            if (token == "")
            {
                token = Guid.NewGuid().ToString("N");
                Preferences.Set("firebase.token", token);
            }
            ((FirebaseMessagingService)Activator.CreateInstance(service)).OnNewToken(token);
            // A data message for this install (the console screen's `push`) goes to a new instance
            // of the service, as Firebase starts it for each message.
            ConsoleScreen.Screen.PushReceived = data => ((FirebaseMessagingService)Activator.CreateInstance(service)).OnMessageReceived(new RemoteMessage(data));
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public IDictionary<string, string> Data { get; }

        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
    }
}
