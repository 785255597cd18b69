/*
 * Edits the global prefilter settings of a project file set in a dialog. Window_Loaded fills the
 * field, operator and SPA filter combos, copies the saved state of projectSetItem into the check
 * box, radio buttons and combos, and loads the provider's project filters. SetControls then
 * enables only the controls for the chosen filter kind, and each check box or radio handler calls
 * it again. OK validates the chosen kind, copies the choices into the public properties and closes
 * with DialogResult true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SPACommon;
using SPAInternal.Objects;

namespace SPA.Windows
{
	/// <summary>
	/// Interaction logic for GlobalFilter.xaml
	/// </summary>
	public partial class GlobalFilter : Window
	{
		private readonly ProjectFileSet projectSetItem;
		private readonly string taskProviderId;

		/// <summary>
		/// These are written only by buttonOK_Click, so they keep their defaults unless the user
		/// confirms.
		/// </summary>
		public bool UsingGlobalPrefilter { get; set; }
		public string CustomFilterName { get; set; }
		public string QuickFilterField { get; set; }
		public string Operator { get; set; }
		public string QuickFilterValue { get; set; }
		public bool UseQuickFilter { get; set; }
		public bool UseSPAFilter { get; set; }


		public GlobalFilter(ProjectFileSet projectSetItem, string taskProviderId)
		{
			this.taskProviderId = taskProviderId;
			this.projectSetItem = projectSetItem;
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			PopulateProjectFields();
			PopulateOperatorCombo();
			PopulateSPAFilterCombo();

			if (projectSetItem.UsingPrefilter)
				checkBoxUseGlobalFilter.IsChecked = true;
			else
				checkBoxUseGlobalFilter.IsChecked = false;
			// All three radios are cleared first so the chain below checks exactly one of them.
			// Quick filter takes precedence over SPA filter, and SPA filter over project filter.
			radioButtonSPAFilter.IsChecked = false;
			radioButtonQuickFilter.IsChecked = false;
			radioButtonProjectFilter.IsChecked = false;
			if (projectSetItem.UseQuickFilter)
				radioButtonQuickFilter.IsChecked = true;
			else if (projectSetItem.UseSPAFilter)
				radioButtonSPAFilter.IsChecked = true;
			else
				radioButtonProjectFilter.IsChecked = true;

			// Project filters are listed only when the set has a file name and the provider is
			// found. Otherwise the combo stays empty, and OK with the project filter radio shows
			// the selection message.
			if (projectSetItem.FileName != null)
			{
				ITaskProvider provider = TaskProviderPluginManager.Instance.GetTaskProviderById(taskProviderId, true);
				if (provider != null)
				{
					// The wait dialog stays visible while GetFilterList runs on this thread and is
					// closed before sorting.
					var dlg = new WaitDialog(this);
					dlg.WaitText = "Loading filters.  Please wait ...";
					dlg.Show();
					
					List<string> filterList = provider.GetFilterList(projectSetItem.CreateProjectItemData());

					dlg.Close();

					filterList.Sort();

					comboBoxProjectFilter.ItemsSource = filterList;
				}
			}
			// Selection is restored only after ItemsSource is set above, so the saved project
			// filter name can match an item.
			if (projectSetItem.UseQuickFilter)
				comboBoxProjectField.SelectedValue = projectSetItem.QuickFilterName;
			else if (projectSetItem.UseSPAFilter)
				comboBoxSPAFilter.SelectedItem = projectSetItem.CustomFilterName;
			else
				comboBoxProjectFilter.SelectedItem = projectSetItem.CustomFilterName;

			// Quick filter values are restored whatever the mode, so switching to the quick filter
			// later still shows the saved field, value and operator.
			if (!string.IsNullOrEmpty(projectSetItem.QuickFilterName))
				comboBoxProjectField.SelectedValue = projectSetItem.QuickFilterName;
			if (!string.IsNullOrEmpty(projectSetItem.QuickFilterValue))
				textBoxQuickFilterValue.Text = projectSetItem.QuickFilterValue;
			if (!string.IsNullOrEmpty(projectSetItem.OperatorType))
				comboBoxOperator.SelectedItem = projectSetItem.OperatorType;

			SetControls();
			Activate();
		}

		private void PopulateSPAFilterCombo()
		{
			var fMgr = new FilterItemManager();
			List<FilterItem> filterList = fMgr.GetFilterItems();
			filterList.ForEach(p => comboBoxSPAFilter.Items.Add(p.Name));
		}

		/// <summary>
		/// Sets the state of the controls
		/// </summary>
		private void SetControls()
		{
			// Every filter control is first enabled by the check box alone. The lines below then
			// narrow the mode-specific controls, so each is enabled only when its radio is checked
			// and the check box is ticked.
			radioButtonQuickFilter.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;
			radioButtonProjectFilter.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;
			radioButtonSPAFilter.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;
			comboBoxOperator.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;
			comboBoxProjectField.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;
			comboBoxProjectFilter.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;
			comboBoxSPAFilter.IsEnabled = checkBoxUseGlobalFilter.IsChecked.Value;

			comboBoxProjectField.IsEnabled = radioButtonQuickFilter.IsChecked.Value &&
											 checkBoxUseGlobalFilter.IsChecked.Value;
			comboBoxOperator.IsEnabled = radioButtonQuickFilter.IsChecked.Value &&
										 checkBoxUseGlobalFilter.IsChecked.Value;

			textBoxQuickFilterValue.IsEnabled = radioButtonQuickFilter.IsChecked.Value &&
												checkBoxUseGlobalFilter.IsChecked.Value;

			comboBoxProjectFilter.IsEnabled = radioButtonProjectFilter.IsChecked.Value &&
											  checkBoxUseGlobalFilter.IsChecked.Value;
			comboBoxSPAFilter.IsEnabled = radioButtonSPAFilter.IsChecked.Value &&
											checkBoxUseGlobalFilter.IsChecked.Value;
		}

		private void PopulateProjectFields()
		{
			// Each integer from 0 to 222 is cast to CriteriaFieldType, and its name and enum value
			// become one item. The item whose name equals the saved QuickFilterName becomes the
			// selection.
			int FIELD_COUNT = 223;
			for (int i = 0; i < FIELD_COUNT; i++)
			{
				var field = (CriteriaFieldType) i;
				var item = new ComboBoxItem {Content = field.ToString(), Tag = field};
				int index = comboBoxProjectField.Items.Add(item);
				if (field.ToString() == projectSetItem.QuickFilterName)
					comboBoxProjectField.SelectedIndex = index;
			}
		}

		private void PopulateOperatorCombo()
		{
			comboBoxOperator.Items.Clear();
			comboBoxOperator.Items.Add("=");
			comboBoxOperator.Items.Add("<>");
			comboBoxOperator.Items.Add("<");
			comboBoxOperator.Items.Add(">");
			comboBoxOperator.Items.Add("<=");
			comboBoxOperator.Items.Add(">=");
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			// Validation runs only when the prefilter is on. A missing choice for the checked mode
			// shows a message and returns, so the dialog stays open.
			if (checkBoxUseGlobalFilter.IsChecked == true)
			{
				if (radioButtonProjectFilter.IsChecked == true)
				{
					if (comboBoxProjectFilter.SelectedValue == null ||
						string.IsNullOrEmpty(comboBoxProjectFilter.SelectedValue.ToString()))
					{
						MessageBox.Show("You must select a Project Filter to apply", "Project Analyzer",
						                MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}
				if (radioButtonQuickFilter.IsChecked == true)
				{
					if (string.IsNullOrEmpty(textBoxQuickFilterValue.Text))
					{
						MessageBox.Show("You must enter a value for the Quick Filter.", "Project Analyzer",
						                MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}

				if (radioButtonSPAFilter.IsChecked == true)
				{
					if (comboBoxSPAFilter.SelectedValue == null ||
						string.IsNullOrEmpty(comboBoxSPAFilter.SelectedValue.ToString()))
					{
						MessageBox.Show("You must select a filter to apply", "Project Analyzer",
						                MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}

			}

			UsingGlobalPrefilter = (bool) checkBoxUseGlobalFilter.IsChecked;
			UseQuickFilter = (bool) radioButtonQuickFilter.IsChecked;
			UseSPAFilter = (bool)radioButtonSPAFilter.IsChecked;

			// The project combo sets CustomFilterName whenever quick filter is off. If the SPA
			// filter is chosen, the assignment below overwrites it, so for SPA mode with both
			// combos selected the SPA filter name wins.
			if (comboBoxProjectFilter.SelectedValue != null && UseQuickFilter == false)
				CustomFilterName = comboBoxProjectFilter.SelectionBoxItem.ToString();
			// Field and operator are captured even when quick filter is off, as long as their
			// combos have a selection.
			if (comboBoxProjectField.SelectedValue != null)
				QuickFilterField = comboBoxProjectField.SelectionBoxItem.ToString();
			if (comboBoxOperator.SelectedValue != null)
				Operator = comboBoxOperator.SelectionBoxItem.ToString();
			QuickFilterValue = textBoxQuickFilterValue.Text;
			if (UseSPAFilter)
				CustomFilterName = comboBoxSPAFilter.SelectionBoxItem.ToString();

			DialogResult = true;
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void radioButtonProjectFilter_Checked(object sender, RoutedEventArgs e)
		{
			SetControls();
		}

		private void radioButtonQuickFilter_Checked(object sender, RoutedEventArgs e)
		{
			SetControls();
		}

		private void checkBoxUseGlobalFilter_Click(object sender, RoutedEventArgs e)
		{
			SetControls();
		}

		private void radioButtonSPAFilter_Checked(object sender, RoutedEventArgs e)
		{
			SetControls();
		}

		private void HyperlinkWhatIsThis_Click(object sender, RoutedEventArgs e)
		{
			// The popup opens relative to the text block. StaysOpen false lets a click outside it
			// close the popup, as well as the close button.
			popupPrefilterHelp.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
			popupPrefilterHelp.PlacementTarget = textBlockWhatIsThis;
			popupPrefilterHelp.IsOpen = true;
			popupPrefilterHelp.StaysOpen = false;
		}

		private void buttonWhatHelpClose_Click(object sender, RoutedEventArgs e)
		{
			popupPrefilterHelp.IsOpen = false;
		}
	}
}
