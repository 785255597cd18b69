using System.Windows;
using SPA.ViewModel;

namespace SPA.Windows
{
    /// <summary>
    /// Lists the custom filters to add, edit and delete them; OK saves the list.
    /// </summary>
    public partial class FilterSelectionScreen : Window
    {
        private FilterSelectionScreenViewModel vm;

        public FilterSelectionScreen()
        {
            InitializeComponent();
            vm = new FilterSelectionScreenViewModel();
            DataContext = vm;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            vm.Save();
            DialogResult = true;
        }
    }
}
