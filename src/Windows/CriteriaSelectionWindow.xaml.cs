/*
 * Code-behind for a dialog owned by App.AppWindow that can be dragged with the mouse; one button
 * closes it with a false result, while the load and OK handlers do nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace SPA.Windows
{
    /// <summary>
    /// Interaction logic for CriteriaSelectionWindow.xaml
    /// </summary>
    public partial class CriteriaSelectionWindow : Window
    {
        public CriteriaSelectionWindow( )
        {
            Owner = App.AppWindow;
            InitializeComponent( );
        }

        public void DragWindow( object sender, MouseButtonEventArgs args )
        {
            // DragMove throws unless the left mouse button is down, so this handler belongs on a
            // left-button-down event.
            DragMove();
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
        }

        private void buttonOK_Click( object sender, RoutedEventArgs e )
        {
        }

		private void Button_Click( object sender, RoutedEventArgs e )
		{
			// A false DialogResult makes ShowDialog return false to the caller.
			DialogResult = false;
			Close();
		}

	}
}
