/*
 * Shows a modal warning with a checkbox. The caller reads DoNotShowAgain after ShowDialog returns
 * true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SPA.Windows
{
	public partial class ProjectVersionWarningWindow : Window
	{
		public bool DoNotShowAgain { get; set; }

		public ProjectVersionWarningWindow()
		{
			Owner = App.AppWindow;

			InitializeComponent();
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// An indeterminate checkbox counts as not checked.
			DoNotShowAgain = checkBoxDontShowThisAgain.IsChecked ?? false;
			DialogResult = true;

			Close();
		}

		public void DragWindow(object sender, MouseButtonEventArgs args)
		{
			DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Closing here leaves DoNotShowAgain false and DialogResult unset.
			Close();
		}
	}
}
