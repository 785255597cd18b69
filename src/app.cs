/*
 * Application class that sets grid license keys, installs a handler for unhandled dispatcher
 * exceptions, and upgrades user settings once when flagged. Once startup reaches Loaded priority,
 * it signals a named system event. It parses key|value command-line arguments into CommandLineArgs
 * and offers static message box helpers, such as the error box used by the criteria dialog. The
 * nested SPAAutomation class lets outside callers drive the main window. Each of its entry points
 * calls GetInstance, which starts the application on its own STA thread while App.AppWindow is
 * null, and then queues the requested action on that window's dispatcher.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SPA.Windows;
using SPAInternal;

namespace SPA
{
    public partial class App : Application
    {
        /// <summary>
        /// Serializes UnhandledException so only one exception is shown and logged at a time.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Shared with SPAAutomation, which treats null as "no UI thread running yet" and casts the
        /// value to MasterWindow.
        /// </summary>
        public static Window AppWindow = null;
        /// <summary>
        /// Filled by AppStartup with one key/value pair per argument that contains '|'.
        /// </summary>
        public static Hashtable CommandLineArgs = new Hashtable();
        /// <summary>
        /// GetInstance waits up to 30 seconds for this event after starting the UI thread.
        /// </summary>
        public static ManualResetEvent start = new ManualResetEvent(false);
        public static bool LaunchedFromProject = false;

        public App()
        {
            try
            {
                Xceed.Wpf.DataGrid.Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
                Xceed.Wpf.Controls.Licenser.LicenseKey = "YOUR-XCEED-LICENSE-KEY";
                // Registered in the constructor so it covers exceptions from the first dispatcher
                // work onward.
                base.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.UnhandledException);
                Thread.CurrentThread.SetApartmentState(ApartmentState.STA);
                // The flag is cleared and saved right after Upgrade, so previous settings are
                // carried over only once.
                if (SPA.Properties.Settings.Default.NeedsUpgrade)
                {
                    SPA.Properties.Settings.Default.Upgrade();
                    SPA.Properties.Settings.Default.NeedsUpgrade = false;
                    SPA.Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // Exceptions whose lowercased message equals this exact text are ignored; all
                // others are rethrown with their original stack.
                if (ex.Message.ToLower() != "the operation completed successfully")
                {
                    throw;
                }
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Queued at Loaded priority, so the event is signaled only after the dispatcher has
            // finished higher-priority startup and layout work.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, (DispatcherOperationCallback) delegate(object arg) {
                this.CloseSplashScreen();
                return null;
            }, this);
            base.OnStartup(e);
        }

        private void CloseSplashScreen()
        {
            // The handle is opened by name, so any waiter on an event with this name, in this
            // process or another, is released by Set. Disposing it only closes this process's
            // handle.
            using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, "CloseSplashScreenEventSplashScreenStarter"))
            {
                handle.Set();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        private void AppStartup(object sender, StartupEventArgs e)
        {
            try
            {
                if (e.Args.Length == 0)
                {
                    return;
                }
                foreach (string arg in e.Args)
                {
                    // Example: "Project|Alpha" stores key "Project" with value "Alpha". With
                    // "a|b|c" only "b" is kept. An argument without '|' is skipped, and a repeated
                    // key keeps its last value.
                    string[] parts = arg.Split(new char[] { '|' });
                    if (parts.Length > 1)
                    {
                        CommandLineArgs[parts[0]] = parts[1];
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower() != "the operation completed successfully")
                {
                    throw;
                }
            }
        }

        public static void ShowErrorBox(string errorMessage)
        {
            MessageBox.Show(errorMessage, "Belrovel Project Analyzer", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowMessageBox(string message)
        {
            MessageBox.Show(message, "Belrovel Project Analyzer", MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static bool ShowConfirmation(string message)
        {
            return (MessageBoxResult.Yes == MessageBox.Show(message, "Belrovel Project Analyzer", MessageBoxButton.YesNo, MessageBoxImage.Question));
        }

        private void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Monitor.Enter(this._lock);
            try
            {
                // If DisplayAndLogException returns true, the process exits with code 0. Otherwise
                // the exception is marked handled and the application keeps running.
                if (Globals.DisplayAndLogException(e.Exception))
                {
                    Environment.Exit(0);
                }
                else
                {
                    e.Handled = true;
                }
            }
            finally
            {
                Monitor.Exit(this._lock);
            }
        }

        public class SPAAutomation : ISPAAutomation
        {
            /// <summary>
            /// Serializes GetInstance so calls from several threads start only one UI thread.
            /// </summary>
            private static object _instanceLock = new object();

            /// <summary>
            /// Returns false only when no MasterWindow exists after GetInstance. Otherwise it
            /// queues the scoring and returns true without waiting for it to run.
            /// </summary>
            public bool DoScore(string fileName)
            {
                this.GetInstance();
                MasterWindow appWindow = App.AppWindow as MasterWindow;
                if (appWindow == null)
                {
                    return false;
                }
                appWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                    appWindow.DoScoreFileName(fileName);
                });
                return true;
            }

            public void RunLongestPath()
            {
                this.GetInstance();
                MasterWindow appWindow = App.AppWindow as MasterWindow;
                if (appWindow != null)
                {
                    appWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                        appWindow.LaunchLongestPath();
                    });
                }
            }

            public void RunScheduleCompare()
            {
                this.GetInstance();
                MasterWindow appWindow = App.AppWindow as MasterWindow;
                if (appWindow != null)
                {
                    appWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                        appWindow.LaunchScheduleCompare();
                    });
                }
            }

            public void RunCircularDependencyCheck()
            {
                this.GetInstance();
                MasterWindow appWindow = App.AppWindow as MasterWindow;
                if (appWindow != null)
                {
                    appWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                        appWindow.LaunchDependencyChecker();
                    });
                }
            }

            public void RunDCMAAssessment()
            {
                this.GetInstance();
                MasterWindow appWindow = App.AppWindow as MasterWindow;
                if (appWindow != null)
                {
                    appWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                        appWindow.LaunchDCMAAssessment();
                    });
                }
            }

            public bool Initialize()
            {
                this.GetInstance();
                return true;
            }

            /// <summary>
            /// The lock covers only the startup check, so two threads cannot both start a UI
            /// thread. The new thread builds its own App and blocks in Run, so the one-second Join
            /// usually just times out. The 30-second wait on App.start then lets the window appear.
            /// If neither finishes in time, AppWindow may still be null, which is why each caller
            /// checks it.
            /// </summary>
            private void GetInstance()
            {
                lock (_instanceLock)
                if (App.AppWindow == null)
                {
                    Thread thread = new Thread((ThreadStart) delegate {
                        App application = new App();
                        App.LaunchedFromProject = true;
                        Application.ResourceAssembly = Assembly.GetExecutingAssembly();
                        application.InitializeComponent();
                        application.Run();
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    thread.Join(TimeSpan.FromSeconds(1.0));
                    App.start.WaitOne(TimeSpan.FromSeconds(30.0));
                }
                // A window that exists but is hidden is shown and activated on its own dispatcher
                // thread.
                if (App.AppWindow != null && !App.AppWindow.IsVisible)
                {
                    MasterWindow window = App.AppWindow as MasterWindow;
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                        window.Show();
                        window.Activate();
                    });
                }
            }

            /// <summary>
            /// Restores a minimized main window and brings it forward; nothing happens if no window
            /// exists yet.
            /// </summary>
            public void Return()
            {
                if (App.AppWindow != null)
                {
                    MasterWindow window = App.AppWindow as MasterWindow;
                    window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart) delegate {
                        if (window.WindowState == WindowState.Minimized)
                        {
                            window.WindowState = WindowState.Normal;
                        }
                        window.Activate();
                    });
                }
            }
        }
    }
}
