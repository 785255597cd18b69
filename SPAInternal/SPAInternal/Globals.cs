using System;
using System.IO;
using System.Reflection;
using System.Windows;
using SPACommon;

namespace SPAInternal
{
    public enum LogType
    {
        Trace,
        Detail,
        Info,
        Error
    }

    /// <summary>
    /// Appends time-stamped lines to a log file under Globals.AppDataPath.
    /// </summary>
    public class Logger
    {
        private readonly object writeLock = new object();

        public Logger(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public void WriteLogLine(LogType logType, string text)
        {
            try
            {
                lock (writeLock)
                {
                    File.AppendAllText(Path.Combine(Globals.AppDataPath, FileName), DateTime.Now.ToString("s") + " " + logType + ": " + text + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // A log line that cannot be written is dropped rather than stopping the program.
            }
        }
    }

    /// <summary>
    /// What the program's main window offers the library: the sets the user has chosen, all
    /// project sets and its error window.
    /// </summary>
    public interface IMasterWindow
    {
        System.Collections.Generic.IEnumerable<SPAInternal.Objects.SetBase> SelectedItems { get; }

        System.Collections.Generic.List<SPAInternal.Objects.ProjectSetItem> GetAllProjectSets();

        /// <summary>
        /// Shows the text in the error window; true when the user pressed Exit.
        /// </summary>
        bool ShowErrorWindow(string errorText);
    }

    public static class Globals
    {
        private static string appDataPath;

        public static readonly Logger Log = new Logger("spag2.log");

        public const string ApplicationTitle = "Belrovel Project Analyzer";

        public const string CriteriaLibraryFileName = "CriteriaLibrary.xml";

        /// <summary>
        /// The folder of the user's files, %APPDATA%\Belrovel\Project Analyzer unless set;
        /// created on first use.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                if (appDataPath == null)
                {
                    appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Belrovel", "Project Analyzer");
                }
                Directory.CreateDirectory(appDataPath);
                return appDataPath;
            }
            set
            {
                appDataPath = value;
            }
        }

        private static Version ProgramVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(Globals).Assembly).GetName().Version; }
        }

        public static string VersionNo
        {
            get { return ProgramVersion.Major + "." + ProgramVersion.Minor; }
        }

        public static int BuildNumber
        {
            get { return ProgramVersion.Build; }
        }

        /// <summary>
        /// The Pro edition check. No licence service answers here, so it refuses.
        /// </summary>
        public static bool IsProVersion
        {
            get { return false; }
        }

        public static IMasterWindow MainWindow { get; set; }

        public static void LogException(Exception ex)
        {
            Log.WriteLogLine(LogType.Error, ex.ToFormattedExceptionString());
        }

        /// <summary>
        /// Logs the exception and shows it in the main window's error window. Returns true when
        /// the user chose Exit there; false when there is no main window yet.
        /// </summary>
        public static bool DisplayAndLogException(Exception ex)
        {
            LogException(ex);
            if (MainWindow != null)
            {
                return MainWindow.ShowErrorWindow(ex.ToFormattedExceptionString());
            }
            MessageBox.Show(ex.Message, ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }
}
