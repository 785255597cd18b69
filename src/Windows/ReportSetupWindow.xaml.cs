using System.Windows;
using System.Windows.Controls;

namespace SPA.Windows
{
    /// <summary>
    /// Hosts a report's settings control with OK and Cancel.
    /// </summary>
    public partial class ReportSetupWindow : Window
    {
        public ReportSetupWindow(UserControl settingsControl)
        {
            Owner = App.AppWindow;
            InitializeComponent();
            settingsHost.Content = settingsControl;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
