// Stand-in for Xamarin.Essentials: Email. The phone's mail app is the device side: every message handed to ComposeAsync
// is kept in Email.Composed (subject, recipients, body format and attachments as files on disk).
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum EmailBodyFormat { PlainText, Html }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath, string contentType)
        {
            FullPath = fullPath;
            ContentType = contentType;
        }

        public string FullPath { get; }
        public string ContentType { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static List<EmailMessage> Composed { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            foreach (EmailAttachment attachment in message.Attachments)
                if (!File.Exists(attachment.FullPath))
                    throw new FileNotFoundException("Attachment file not found.", attachment.FullPath);
            lock (Composed) Composed.Add(message);
            return Task.CompletedTask;
        }
    }
}
