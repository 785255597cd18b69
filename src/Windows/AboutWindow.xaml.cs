using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using SPAInternal;
using System.Windows.Threading;

namespace SPA.Windows
{
	public partial class AboutWindow : Window
	{
        public AboutWindow()
		{
			// Owner is set before InitializeComponent so the window is tied to the main
			// application window from the start.
			this.Owner = App.AppWindow;
			this.InitializeComponent();
		}

        #region Window Move
        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // DragMove works only while the left mouse button is pressed, so this must be wired to
            // a left-button down event.
            this.DragMove();
        }
        #endregion

        #region Handlers

        private void Button_Click(object sender, RoutedEventArgs e) //close window button 
        {
            // Setting DialogResult is valid only when the window was opened with ShowDialog.
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockBuildNumber.Text = "Build Number: " + Globals.BuildNumber.ToString();
            textBlockVersionNumber.Text = "Version: " + Globals.VersionNo + (SPAInternal.Globals.IsProVersion ? " Pro" : "");
            textBlockSerialNo.Text = "License Key: " + KeyManager.GetStoredKey();
            labelCopyright.Content = "© 2008-" + DateTime.Now.Year.ToString() + ", Belrovel Software. All Rights Reserved.";
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var info = new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = Globals.AppDataPath
            };
            // Explorer receives the folder path as its argument and opens that folder.
            Process.Start(info);
        }

        private void buttonTest_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ErrorWindow()
            {
                ErrorText = "Dana is testing."
            };

            dialog.ShowDialogHandlingRPC();
        }

        private void Hyperlink_Click_CopyLicenseKey(object sender, RoutedEventArgs e)
        {
            
            // Reads the key again from KeyManager rather than from the text block, so the copy
            // holds the key alone, without the label.
            Clipboard.SetText(KeyManager.GetStoredKey());
            App.ShowMessageBox("License key successfully copied to the clipboard");
        }

        #endregion
	}
}
