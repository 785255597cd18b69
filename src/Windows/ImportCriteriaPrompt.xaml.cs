/*
 * Asks how to handle an imported criteria entry whose name is passed to the constructor. After
 * ShowDialog returns true, the caller reads Overwrite and DoThisForAll. If the window is closed
 * any other way, both keep the false values set in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SPA.Windows
{
	public partial class ImportCriteriaPrompt : Window
	{
		public bool Overwrite { get; set; }
		public bool DoThisForAll { get; set; }

		private string criteriaName = "";

		public ImportCriteriaPrompt(string criteriaName)
		{
			Overwrite = false;
			DoThisForAll = false;
			this.criteriaName = criteriaName;
			
			InitializeComponent();

			Owner = App.Current.MainWindow;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			textBlockCriteriaName.Text = criteriaName;
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			Overwrite = overwrite.IsSelected;
			// IsChecked is nullable, and an indeterminate state counts as false.
			DoThisForAll = checkBoxAlwaysDoThis.IsChecked ?? false;
			DialogResult = true;
		}

		public void DragWindow(object sender, MouseButtonEventArgs args)
		{
			DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
