using System.Windows;

namespace SPA.Windows
{
    /// <summary>
    /// A small window that says what the program is busy with.
    /// </summary>
    public partial class WaitDialog : Window
    {
        public WaitDialog(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        public string WaitText
        {
            get { return textBlockWaitText.Text; }
            set { textBlockWaitText.Text = value; }
        }
    }
}
