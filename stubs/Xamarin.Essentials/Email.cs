// Stands in for Xamarin.Essentials' Email: on the phone ComposeAsync hands the message to the mail app; here the
// composed message is written to the folder "outbox" in the app data folder, as "<time>.eml" (To,
// Subject, one Attachment line per attachment, a blank line, the body), with a copy of each attachment beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var outbox = Path.Combine(FileSystem.AppDataDirectory, "outbox");
            Directory.CreateDirectory(outbox);

            var sb = new StringBuilder();
            sb.AppendLine("To: " + string.Join(", ", message.To ?? new List<string>()));
            sb.AppendLine("Subject: " + message.Subject);

            foreach (var attachment in message.Attachments ?? new List<EmailAttachment>())
            {
                File.Copy(attachment.FullPath, Path.Combine(outbox, attachment.FileName), true);
                sb.AppendLine("Attachment: " + attachment.FileName);
            }

            sb.AppendLine();
            sb.AppendLine(message.Body);

            var name = DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss.fff");
            var path = Path.Combine(outbox, name + ".eml");
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(outbox, name + "_" + i + ".eml");

            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);
    }
}
