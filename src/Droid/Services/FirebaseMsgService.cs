/*
 * Receives push messages and token updates from Firebase Cloud Messaging. Data messages that carry
 * title, body and badge keys update the stored badge count and are shown through
 * NotificationService under one fixed id, so each new notification replaces the previous one. A
 * new token is saved in Settings and sent to the server only when Settings.Token is non-empty. A
 * pending flag stays set until the server reports success.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;

using Firebase.Messaging;

using Newtonsoft.Json;

using Plugin.Badge;

using ChatPointX.Helpers;
using ChatPointX.i18n;

namespace ChatPointX.Droid.Services
{
    [Service(Name = "com.valnodor.chatpoint.FirebaseMsgService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMsgService : FirebaseMessagingService
    {
        // Every push notification uses this id, so Notify replaces the shown notification rather
        // than stacking another.
        const int FIREBASE_NOTIFICATION_ID = 1000; // just any id
        const string TAG = "FirebaseMsgService";

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            SendRegistrationToServer(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                if (message != null && message.Data != null)
                {
                    var message_data = message.Data;

                    // Messages missing any of the three keys are ignored. A non-numeric badge
                    // value makes Convert.ToInt32 throw, and the catch below drops the message
                    // without showing anything.
                    if (message_data.ContainsKey("title") && message_data.ContainsKey("body") && message_data.ContainsKey("badge"))
                    {
                        string title = message_data["title"];
                        string body = message_data["body"];
                        int badge_num = Convert.ToInt32(message_data["badge"]);

                        int badge_counter = Settings.Badge;

                        // Only a positive badge counts as a new message. For example, a stored
                        // Badge of 2 and an incoming badge of 1 give 3, and since 3 > 1 the title
                        // and body become the localized count text formatted with 3. With a badge
                        // of 0 the original text is shown with the unchanged count.
                        if (badge_num > 0)
                        {
                            badge_counter += 1;
                            Settings.Badge = badge_counter;

                            if (badge_counter > 1)
                            {
                                title = AppResources.PushNotificationMsg_NewMessages;
                                body = string.Format(AppResources.PushNotificationMsg_NewMessagesCount, badge_counter);
                            }
                        }

                        var notificationService = new NotificationService();
                        notificationService.Show(FIREBASE_NOTIFICATION_ID, title, body, badge_counter);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        readonly ChatPointX.Services.ValnoDorAPIService api_service = new ChatPointX.Services.ValnoDorAPIService(false, "");

        async void SendRegistrationToServer(string token)
        {
            // Uploads when the token changed or when an earlier upload was not confirmed, so a
            // later call retries a failed registration.
            if (Settings.RemoteNotificationToken != token || Settings.IsRemoteNotificationTokenUpdated)
            {
                Settings.RemoteNotificationToken = token;
                Settings.IsRemoteNotificationTokenUpdated = true;

                if (Settings.Token != string.Empty)
                {
                    try
                    {
                        var register_result = await api_service.RegisterRemoteNotification(
                        token
                        );

                        if (register_result != null)
                        {
                            // The reply is expected as a JSON object whose "Result" object holds
                            // "success"; only a true value clears the pending flag.
                            if (Convert.ToBoolean(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>((string)register_result)["Result"]["success"]))
                            {
                                Settings.IsRemoteNotificationTokenUpdated = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
