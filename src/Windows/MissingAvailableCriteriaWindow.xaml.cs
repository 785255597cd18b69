using System.Collections.Generic;
using System.Windows;
using SPA.ViewModel;
using SPACommon;

namespace SPA.Windows
{
    /// <summary>
    /// Lists the criteria plug-ins the library does not use yet, to add some of them.
    /// </summary>
    public partial class MissingAvailableCriteriaWindow : Window
    {
        private MissingAvailableCriteriaViewModel vm;

        public MissingAvailableCriteriaWindow(List<string> availableCriteriaIds)
        {
            Owner = App.AppWindow;
            InitializeComponent();
            vm = new MissingAvailableCriteriaViewModel(availableCriteriaIds);
            DataContext = vm;
        }

        public List<ISPACriteria> SelectedCriteria
        {
            get { return vm.SelectedCriteria; }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
