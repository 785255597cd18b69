namespace SPA {
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for TestWindow.xaml
  /// </summary>
  public partial class TestWindow : Window {

    /// <summary>
    /// Only loads the XAML layout. No data or handlers are set up here.
    /// </summary>
    public TestWindow() {
      InitializeComponent();
    }
  
  }
}
