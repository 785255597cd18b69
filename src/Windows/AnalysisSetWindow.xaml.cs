using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SPA.Properties;
using SPAInternal.Objects;

namespace SPA.Windows
{
	/// <summary>
	/// Interaction logic for AnalysisSetWindow.xaml
	/// </summary>
	public partial class AnalysisSetWindow : Window
	{
		/// <summary>
		/// Working copy of the saved sets. Removals change only this copy until OK writes it back,
		/// so Cancel or the header X discards them.
		/// </summary>
		private ObservableCollection<AnalysisSetItem> analysisItems;
		public AnalysisSetWindow()
		{
			Owner = App.AppWindow;
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Settings hold no container before any set has been saved, so an empty one is created
			// before its list is copied below.
			if (Settings.Default.AnalysisSets == null)
				Settings.Default.AnalysisSets = new AnalysisSetItems();

			analysisItems = new ObservableCollection<AnalysisSetItem>(Settings.Default.AnalysisSets.AnalysisSets);
			listBoxAnalysisSets.ItemsSource = analysisItems;

			listBoxAnalysisSets.Focus();

			if (listBoxAnalysisSets.Items.Count > 0)
				listBoxAnalysisSets.SelectedIndex = 0;

			buttonRemove.IsEnabled = listBoxAnalysisSets.Items.Count > 0;
		}

		private void buttonRemove_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected the cast gives null and nothing is removed.
			analysisItems.Remove(listBoxAnalysisSets.SelectedItem as AnalysisSetItem);
			// After a removal the selection always moves to the last remaining item, not to the
			// neighbour of the removed one.
			if (this.listBoxAnalysisSets.Items.Count != 0)
				this.listBoxAnalysisSets.SelectedIndex = this.listBoxAnalysisSets.Items.Count - 1;
			buttonRemove.IsEnabled = listBoxAnalysisSets.Items.Count > 0;
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// Only OK persists the edited list.
			Settings.Default.AnalysisSets.AnalysisSets = analysisItems.ToList();
			Settings.Default.Save();

			DialogResult = true;
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Used to allow the window to be dragged around
		/// </summary>
		/// <param name="sender">The object sending the command</param>
		/// <param name="args">Mouse event arguments</param>
		public void DragWindow(object sender, MouseButtonEventArgs args)
		{
			DragMove();
		}

		/// <summary>
		/// Handles the close <see cref="Button"/> click event in the window header and closes the window. 
		/// </summary>
		/// <param name="sender">The object sending the command</param>
		/// <param name="e">Routed event arguments</param>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

	}
}
