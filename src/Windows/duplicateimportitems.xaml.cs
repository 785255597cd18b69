/*
 * Shows two caller-supplied lists, duplicate report set items and duplicate criteria, and asks
 * whether to overwrite them. The caller reads OverwriteDuplicates after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;

namespace SPA.Windows
{
    public partial class DuplicateImportItems : Window
    {
        public System.Collections.Generic.List<SPAInternal.Objects.ReportSetItem> DuplicateReportItems { get; set; }

        public System.Collections.Generic.List<SPACommon.Objects.Criteria> DuplicateCriteria { get; set; }

        /// <summary>
        /// Stays false unless OK is pressed; OK copies the selection state of the overwrite option
        /// into it.
        /// </summary>
        public bool OverwriteDuplicates { get; set; }

        public DuplicateImportItems(System.Collections.Generic.List<SPAInternal.Objects.ReportSetItem> duplicateReports, System.Collections.Generic.List<SPACommon.Objects.Criteria> duplicateCriteria)
        {
            this.DuplicateCriteria = duplicateCriteria;
            this.DuplicateReportItems = duplicateReports;
            this.OverwriteDuplicates = false;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.listBoxDuplicateCriteria.ItemsSource = this.DuplicateCriteria;
            this.listBoxDuplicateReports.ItemsSource = this.DuplicateReportItems;
        }

        /// <summary>
        /// Moves the window while the mouse button is held down. DragMove requires the left button
        /// to be pressed.
        /// </summary>
        private void DragWindow(object sender, MouseButtonEventArgs args)
        {
            base.DragMove();
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false and OverwriteDuplicates
        /// keeps its false value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.OverwriteDuplicates = this.overwrite.IsSelected;
            base.DialogResult = true;
        }
    }
}
