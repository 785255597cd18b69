/*
 * Code-behind for a filter-editing dialog owned by the application's main window. Each constructor
 * builds a view model for a new filter, a filter looked up by ID, or a given filter object. The
 * view model becomes the DataContext once the window loads. OK asks the view model to save and
 * closes with a true result only on success. Choosing a detail row copies its values into the
 * editing fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SPA.ViewModel;

namespace SPA.Windows
{
    /// <summary>
    /// Interaction logic for FilterBuilder.xaml
    /// </summary>
    public partial class FilterBuilder
    {
        /// <summary>
        /// Created in every constructor but bound as DataContext only in Window_Loaded.
        /// </summary>
        private FilterBuilderViewModel vm;

        public FilterBuilder()
        {
            Owner = App.AppWindow;
            InitializeComponent();
            vm = new FilterBuilderViewModel();
        }

        public FilterBuilder(Guid filterItemID)
        {
            Owner = App.AppWindow;
            InitializeComponent();
            vm = new FilterBuilderViewModel(filterItemID);
        }

        /// <summary>
        /// Edits a copy of a filter that may not be saved yet.
        /// </summary>
        public FilterBuilder(SPAInternal.Objects.FilterItem filterItem)
        {
            Owner = App.AppWindow;
            InitializeComponent();
            vm = new FilterBuilderViewModel(filterItem);
        }

        public SPAInternal.Objects.FilterItem GetFilterItem()
        {
            // Callers read this after the dialog closes to get the edited filter.
            return vm.FilterItem;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = vm;
        }

        public void DragWindow(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowDialog returns false.
            Close();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // When Save returns false the window stays open for correction.
            if (vm.Save())
            {
                // Dialog was sucessful so close will return true
                DialogResult = true;
                Close();
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (vm.SelectedFilterItemDetails != null)
            {
                SPAInternal.Objects.FilterItemDetails filterItemDetails = vm.SelectedFilterItemDetails;

                // Loads the selected row's and/or, operator, field and value into the editing
                // fields.
                vm.SelectedAndOrItem = filterItemDetails.AndOr;
                vm.SelectedComparisonOperator = filterItemDetails.Operator;
                vm.SelectedTaskFieldName = filterItemDetails.FieldName;
                vm.ComparisonValue = filterItemDetails.Value;

                buttonUpdate.IsEnabled = true;
            }
            else
            {
                // With no row selected, the update button cannot be used.
                buttonUpdate.IsEnabled = false;
            }
        }
    }
}
