// Stand-in for Xamarin.Essentials Email: prints the message the phone's mail composer would open with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum EmailBodyFormat { PlainText, Html }

    public class EmailAttachment
    {
        public string FullPath { get; }
        public EmailAttachment(string fullPath) { FullPath = fullPath; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[email to {string.Join(", ", message.To)}] {message.Subject}: {message.Body}"
                + string.Concat(message.Attachments.Select(a => $" [attached {a.FullPath}]")));
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>What a call throws on a device that lacks the feature (the stand-in device has every one).</summary>
    public class FeatureNotSupportedException : System.NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}
