using SPAInternal.Objects;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SPACommon;

namespace SPA.Windows
{
    /// <summary>
    /// Interaction logic for ReportSelectionScreen.xaml
    /// </summary>
    public partial class ReportSelectionScreen : Window
    {
        /// <summary>
        /// The report name entered in the dialog
        /// </summary>
        public string ReportName { get; private set; }

        /// <summary>
        /// A report from the canned report list
        /// </summary>
        public ISPAReport SelectedCannedReport { get; private set; }

        /// <summary>
        /// Set by any key release in the name box and never cleared, so once the user types, list
        /// selection stops overwriting the name.
        /// </summary>
        private bool typedName = false;
        private List<ISPAReport> reports = new List<ISPAReport>();

        public ReportSelectionScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Display the list of canned reports, sorted by name
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            reports = ReportPluginManager.Instance.GetReportList().OrderBy(p => p.ReportName).ToList();

            listBoxReports.ItemsSource = reports;

            if (reports.Count > 0)
            {
                // Selecting the first report fires SelectionChanged, which fills the name box with
                // its name.
                listBoxReports.SelectedIndex = 0;
            }
        }

        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // The header has no standard title bar, so dragging is done by hand; DragMove needs
            // the left button held down.
            DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Save the report name from the text box and the canned report from the list, if any,
        /// then dismiss the dialog box as OK.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            CloseOK();
        }

        private void CloseOK()
        {
            ReportName = textReportName.Text;
            // Null when nothing is selected; callers must allow for a name with no canned report.
            SelectedCannedReport = listBoxReports.SelectedItem as ISPAReport;

            // Setting DialogResult on a modal window closes it, so no Close call is needed here.
            DialogResult = true;
        }

        private void listBoxReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        private void textReportName_KeyUp(object sender, KeyEventArgs e)
        {
            typedName = true;
        }

        private void UpdateSelection()
        {
            ISPAReport report = listBoxReports.SelectedItem as ISPAReport;

            // Keeps a typed custom name; only an untouched name follows the selected report.
            if (report != null && typedName == false)
            {
                textReportName.Text = report.ReportName;
            }
        }

        private void listBoxReports_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Refreshes the name from the clicked item before closing, so an untyped name matches
            // the report being confirmed.
            UpdateSelection();

            ISPAReport report = listBoxReports.SelectedItem as ISPAReport;

            // A double-click on empty list space or with nothing selected leaves the dialog open.
            if (report != null)
            {
                CloseOK();
            }
        }
    }
}
