using System;
using System.IO;

namespace SPAInternal.Tools
{
    public static class Win32Helper
    {
        /// <summary>
        /// The Help folder beside the program.
        /// </summary>
        public static string GetSPAHelpLocation()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");
        }
    }
}
