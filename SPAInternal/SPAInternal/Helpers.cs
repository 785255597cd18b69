using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace SPAInternal
{
    public static class WPFHelpers
    {
        /// <summary>
        /// The element itself or its nearest visual ancestor of the given type; null when none.
        /// </summary>
        public static DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
        {
            DependencyObject current = startObject;
            while (current != null && !type.IsInstanceOfType(current))
            {
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return current;
        }
    }

    public static class KeyManager
    {
        /// <summary>
        /// The licence key stored for the user under HKCU\Software\Belrovel\SPA; "" when none.
        /// </summary>
        public static string GetStoredKey()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Belrovel\SPA"))
            {
                return key == null ? "" : (key.GetValue("LicenseKey") as string ?? "");
            }
        }
    }

    public static class UrlHelper
    {
        public static string Encode(string text)
        {
            return Uri.EscapeDataString(text ?? "");
        }

        /// <summary>
        /// Posts the form body to the url (args are appended to the url as a query). A failure is
        /// logged, not thrown.
        /// </summary>
        public static void HttpPost(string url, string body, string args)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.IsNullOrEmpty(args) ? url : url + "?" + args);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (WebResponse response = request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                Globals.Log.WriteLogLine(LogType.Error, "HttpPost to " + url + " failed: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Sends the support message through Outlook's object model; Outlook shows it to the user
    /// before it is sent.
    /// </summary>
    public class OutlookUtils
    {
        public void SendSupportMessage(string subject, string body, System.Collections.Generic.List<string> attachments)
        {
            Microsoft.Office.Interop.Outlook.Application outlook = new Microsoft.Office.Interop.Outlook.Application();
            Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            mail.To = "support@vendor.example";
            mail.Subject = subject;
            mail.Body = body;
            foreach (string attachment in attachments)
            {
                mail.Attachments.Add(attachment);
            }
            mail.Display(false);
        }
    }
}
