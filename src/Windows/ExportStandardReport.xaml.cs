/*
 * Shows a modal dialog that collects a file path for exporting a standard report. The path is
 * typed in or picked with a save dialog, and the caller reads it from ExportFileName. On load the
 * window makes itself the DataContext, so markup bindings can reach ExportFileName. OK returns
 * true only when the path is non-empty and its directory already exists; otherwise the window
 * stays open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;

namespace SPA.Windows
{
	public partial class ExportStandardReport : Window
	{
		public string ExportFileName
		{
			get { return (string)GetValue(ExportFileNameProperty); }
			set { SetValue(ExportFileNameProperty, value); }
		}
		/// <summary>
		/// The default is an empty string, so a dialog left untouched fails the OK check.
		/// </summary>
		public static readonly DependencyProperty ExportFileNameProperty =
			DependencyProperty.Register("ExportFileName", typeof(string), typeof(ExportStandardReport), new UIPropertyMetadata(""));

		public ExportStandardReport()
		{
			InitializeComponent();

			Owner = App.Current.MainWindow;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			DataContext = this;
			textBoxExportFileName.Focus();
			// Selecting all the text lets typing replace the current value straight away.
			textBoxExportFileName.SelectAll();
		}

		public void DragWindow(object sender, MouseButtonEventArgs args)
		{
			DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Closing without setting DialogResult makes ShowDialog return false.
			Close();
		}

		private void buttonBrowse_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog fd = new SaveFileDialog();
			fd.AddExtension = true;
			fd.OverwritePrompt = true;
			fd.Filter = "Exported Report Files (*.spaexp)|*.spaexp";
			fd.CheckPathExists = true;
			fd.ValidateNames = true;

			// ShowDialog returns a nullable bool, so only an explicit true updates the path.
			// Cancelling keeps the current value.
			if (fd.ShowDialog() == true)
			{
				ExportFileName = fd.FileName;
			}
		}

		/// <summary>
		/// A bare name such as "report.spaexp" is also rejected, because GetDirectoryName gives an
		/// empty string and Directory.Exists returns false for it.
		/// </summary>
		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// Ensure directory exists
			if (string.IsNullOrEmpty(ExportFileName) || !Directory.Exists(System.IO.Path.GetDirectoryName(ExportFileName)))
			{
				SPA.App.ShowErrorBox("Invalid path or filename to export to.  Please select a valid path and filename.");
				return;
			}

			// Setting DialogResult on a modal window closes it, and ShowDialog then returns true.
			DialogResult = true;
		}

		private void buttonWhatHelpClose_Click(object sender, RoutedEventArgs e)
		{
			popupStandardReportHelp.IsOpen = false;
		}

		private void HyperlinkWhatIsThis_Click(object sender, RoutedEventArgs e)
		{
			popupStandardReportHelp.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
			popupStandardReportHelp.PlacementTarget = textBlockInlineReportHelp;
			popupStandardReportHelp.IsOpen = true;
			// With StaysOpen false, a click outside the popup closes it.
			popupStandardReportHelp.StaysOpen = false;
		}
	}
}
