/*
 * Contract for handling incoming notification payloads and for showing or cancelling notifications
 * by integer id with a badge count.
 */
using System.Collections.Generic;

namespace ChatPointX.Services
{
    public interface INotificationService
    {
        void ProcessNotificationContent(Dictionary<string, object> notification_content);

        void Show(int id, string title, string body, int badge);

        void Cancel(int id);
    }
}
