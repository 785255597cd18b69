using System;
using Microsoft.Win32;

namespace SPAInternal
{
    /// <summary>
    /// Which versions of Microsoft Project are installed or running.
    /// </summary>
    public class ProjectUtils
    {
        public bool IsProject2003Installed()
        {
            return IsInstalled("11.0");
        }

        public bool IsProject2007Installed()
        {
            return IsInstalled("12.0");
        }

        public bool IsProject2010Installed()
        {
            return IsInstalled("14.0");
        }

        private static bool IsInstalled(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + version + @"\MS Project\InstallRoot"))
            {
                return key != null && key.GetValue("Path") != null;
            }
        }

        /// <summary>
        /// True when the Microsoft Project the provider drives is 2007 (12) or later: the major
        /// number of the application's Version is 12 or more.
        /// </summary>
        public static bool IsRequiredProjectVersion()
        {
            int major;
            string version = new Microsoft.Office.Interop.MSProject.Application().Version;
            return int.TryParse(version.Split('.')[0], out major) && major >= 12;
        }
    }
}
