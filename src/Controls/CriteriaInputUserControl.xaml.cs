/*
 * Fills the comboFields drop-down with every value of the CriteriaFieldType enum once the control
 * has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using SPACommon;

namespace SPA.Controls
{
    /// <summary>
    /// Interaction logic for CriteriaInputUserControl.xaml
    /// </summary>
    public partial class CriteriaInputUserControl : UserControl
    {
        public CriteriaInputUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            comboFields.ItemsSource = System.Enum.GetValues(typeof (CriteriaFieldType));
        }
    }
}
