// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook, not available here):
// a mail item that, when displayed, is written as a .eml file in the temp folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Kinds of item CreateItem makes.</summary>
    public enum OlItemType
    {
        olMailItem = 0
    }

    /// <summary>The Outlook application.</summary>
    public class Application
    {
        /// <summary>Creates a new item of the given kind (only mail items).</summary>
        public object CreateItem(OlItemType itemType)
        {
            if (itemType != OlItemType.olMailItem)
            {
                throw new NotSupportedException("Only mail items can be created.");
            }
            return new MailItem();
        }
    }

    /// <summary>A mail message.</summary>
    public class MailItem
    {
        public MailItem()
        {
            Attachments = new Attachments();
        }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public Attachments Attachments { get; private set; }

        /// <summary>The .eml file written by the last Display, or null before it.</summary>
        public string SavedPath { get; private set; }

        /// <summary>Writes the message to a new .eml file in the temp folder (SavedPath).</summary>
        public void Display(object modal = null)
        {
            StringBuilder text = new StringBuilder();
            text.Append("To: ").Append(HeaderValue(To)).Append("\r\n");
            text.Append("Subject: ").Append(HeaderValue(Subject)).Append("\r\n");
            text.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            text.Append("X-Unsent: 1\r\n");
            text.Append("MIME-Version: 1.0\r\n");
            text.Append("Content-Type: text/plain; charset=utf-8\r\n");
            text.Append("\r\n");
            string body = (Body ?? "").Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
            text.Append(body);
            if (!body.EndsWith("\r\n"))
            {
                text.Append("\r\n");
            }
            if (Attachments.Count > 0)
            {
                text.Append("\r\n");
                foreach (string path in Attachments.Paths)
                {
                    text.Append("Attachment: ").Append(path).Append("\r\n");
                }
            }

            string fileName = "message-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N") + ".eml";
            string fullPath = Path.Combine(Path.GetTempPath(), fileName);
            File.WriteAllText(fullPath, text.ToString(), new UTF8Encoding(false));
            SavedPath = fullPath;
        }

        private static string HeaderValue(string value)
        {
            // A header is one line.
            return (value ?? "").Replace("\r", " ").Replace("\n", " ");
        }
    }

    /// <summary>The files attached to a mail item.</summary>
    public class Attachments
    {
        private readonly List<string> paths = new List<string>();

        public int Count
        {
            get { return paths.Count; }
        }

        internal IEnumerable<string> Paths
        {
            get { return paths; }
        }

        /// <summary>Attaches the file at the given path; the file must exist.</summary>
        public void Add(object source)
        {
            string path = source as string;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("The attachment source must be a file path.", "source");
            }
            string fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("Cannot find the file to attach.", fullPath);
            }
            paths.Add(fullPath);
        }
    }
}
