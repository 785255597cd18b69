/*
 * Lets the user pick one filter name from a sorted list in a modal window. The caller may preset
 * SelectedFilter to highlight a name, and reads SelectedFilter back after a true dialog result.
 */
using System.Collections.Generic;
using System.Windows;

namespace SPA.Windows
{
    /// <summary>
    /// Interaction logic for SelectFilterWindow.xaml
    /// </summary>
    public partial class SelectFilterWindow : Window
    {
        private List<string> filterList;

        private string selectedFilter;

        public string SelectedFilter
        {
            get
            {
                return selectedFilter;
            }
            set
            {
                selectedFilter = value;
            }
        }

        public SelectFilterWindow(List<string> filterList, Window parent)
        {
            if (parent == null)
            {
                this.Owner = App.AppWindow;
            }
            else
            {
                this.Owner = parent;
            }
            this.filterList = filterList;
            // Sort works in place, so the list the caller passed in is sorted as well.
            this.filterList.Sort();
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ListBoxFilters.ItemsSource = filterList;

            // The preset is applied only when it is non-empty, and the list box can select it only
            // if it matches one of the items.
            if (!string.IsNullOrEmpty(selectedFilter))
            {
                ListBoxFilters.SelectedItem = selectedFilter;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK does nothing and the window stays open.
            if (ListBoxFilters.SelectedItem == null)
            {
                return;
            }
            selectedFilter = ListBoxFilters.SelectedItem.ToString();
            DialogResult = true;
        }

    }
}
