/*
 * Dialog owned by the main window that lists the ErrorTask items passed to its constructor. The
 * list is bound when the window loads. Either button closes the window, and DragWindow lets a
 * mouse handler move it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SPACommon;

namespace SPA.Windows
{
	/// <summary>
	/// Interaction logic for ErrorMarkingWindow.xaml
	/// </summary>
	public partial class ErrorMarkingWindow
	{
		#region Properties

		public List<ErrorTask> ErrorTasks { get; private set; }

		#endregion

		public ErrorMarkingWindow(List<ErrorTask> errorTasks)
		{
			// The caller's list is stored as given, not copied.
			ErrorTasks = errorTasks;
			InitializeComponent();
			Owner = Application.Current.MainWindow;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			listViewTasks.ItemsSource = ErrorTasks;
		}

		public void DragWindow(object sender, MouseButtonEventArgs args)
		{
			DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
