using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SPACommon;
using SPAInternal;
using SPAInternal.Objects;

namespace SPA.Windows
{
    /// <summary>
    /// Interaction logic for TargetSelectionScreen.xaml
    /// </summary>
    public partial class TargetSelectionScreen : Window
    {
        /// <summary>
        /// Gets or sets the selected output renderer.
        /// </summary>
        /// <value>
        /// The selected output renderer.
        /// </value>
        public IOutputRenderer SelectedOutputRenderer { get; set; }
        /// <summary>
        /// Gets or sets the renderer settings.
        /// </summary>
        /// <value>
        /// The renderer settings.
        /// </value>
        public Dictionary<string, string> RendererSettings { get; set; }
        /// <summary>
        /// Gets the name of the target.
        /// </summary>
        /// <value>
        /// The name of the target.
        /// </value>
        public string TargetName { get; private set; }
        /// <summary>
        /// Replaced with the plugin list when the window loads; it is the ItemsSource of the list
        /// box.
        /// </summary>
        private List<IOutputRenderer> targetTypes = new List<IOutputRenderer>();
        /// <summary>
        /// Settings are kept per renderer, so switching types and back keeps what was entered. An
        /// entry exists only once its settings form has been confirmed.
        /// </summary>
        private Dictionary<IOutputRenderer, Dictionary<string, string>> rendererSettings = new Dictionary<IOutputRenderer, Dictionary<string, string>>();
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetSelectionScreen"/> class.
        /// </summary>
        public TargetSelectionScreen()
        {
            InitializeComponent();
            
        }
        /// <summary>
        /// Handles the Click event of the buttonOK control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            SelectedOutputRenderer = listBoxTargets.SelectedItem as IOutputRenderer;
            this.TargetName = textBoxOutputName.Text;
            if (TargetName.Length == 0)
            {
                MessageBox.Show("Please enter a name for this target before proceeding", Globals.ApplicationTitle);
                return;
            }
            if (SelectedOutputRenderer == null)
            {
                MessageBox.Show("Please select an output type for this target before proceeding", Globals.ApplicationTitle);
                return;
            }
            // Runs after the name check, so an empty name is always reported first. A renderer
            // without custom settings never needs an entry here.
            if (rendererSettings.ContainsKey(SelectedOutputRenderer) == false && SelectedOutputRenderer.HasCustomSettings)
            {
                MessageBox.Show("Please enter settings for this target before proceeding by clicking the Settings link below.", Globals.ApplicationTitle);
                return;
            }
            if (SelectedOutputRenderer.HasCustomSettings)
            {
                // Hands out the stored dictionary instance itself, not a copy.
                RendererSettings = rendererSettings[SelectedOutputRenderer];
            }
            else
            {
                // Null tells the caller the chosen renderer takes no settings.
                RendererSettings = null;
            }
            // Setting DialogResult closes a window opened with ShowDialog; the early returns above
            // leave it open.
            DialogResult = true;
        }
        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            targetTypes = OutputRendererPluginManager.Instance.GetOutputRendererList();
            listBoxTargets.ItemsSource = targetTypes;
            if (targetTypes.Count > 0)
            {
                // Selecting the first item raises SelectionChanged, which fills in the default
                // target name.
                listBoxTargets.SelectedIndex = 0;
            }
            // Reads the name after that default has been filled in.
            TargetName = textBoxOutputName.Text;
            textBoxOutputName.Focus();
            
        }
        /// <summary>
        /// Drags the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            // The window has no system title bar (WindowStyle None), so the header grid provides
            // dragging.
            this.DragMove();
        }
        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Stands in for the missing system close button; the caller sees false, as with
            // Cancel.
            DialogResult = false;
            Close();
           
        }
        /// <summary>
        /// Once any key is released in the name box, type changes stop overwriting the name, even
        /// if the box is later cleared.
        /// </summary>
        private bool typedName = false;
        /// <summary>
        /// Handles the KeyUp event of the textBoxOutputName control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void textBoxOutputName_KeyUp(object sender, KeyEventArgs e)
        {
            typedName = true;
        }
        /// <summary>
        /// Handles the SelectionChanged event of the listBoxTargets control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void listBoxTargets_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            IOutputRenderer renderer = listBoxTargets.SelectedItem as IOutputRenderer;
            if (renderer != null)
            {
                if (typedName == false)
                {
                    // A renderer named Html would give the default name "Html Target".
                    textBoxOutputName.Text = renderer.RendererName + " Target";
                }
                // Hidden, not Collapsed, keeps the row's height so the layout does not jump
                // between types.
                textBlockSettings.Visibility = renderer.HasCustomSettings ? Visibility.Visible : Visibility.Hidden;
            }
            else
                textBlockSettings.Visibility = Visibility.Hidden;
            
        }
        /// <summary>
        /// Handles the Click event of the hyperlinkSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void hyperlinkSettings_Click(object sender, RoutedEventArgs e)
        {
            IOutputRenderer renderer = listBoxTargets.SelectedItem as IOutputRenderer;
            Dictionary<string, string> settings = new Dictionary<string, string>();
            bool hadKey = false;
            // A renderer already configured gets its stored dictionary, so the form edits it in
            // place.
            if (rendererSettings.ContainsKey(renderer) == true)
            {
                settings = rendererSettings[renderer];
                hadKey = true;
            }
            // A new dictionary is stored only when the form reports success; cancelling the first
            // time leaves the renderer unconfigured, and OK will keep asking for settings.
            if (renderer.ShowCustomSettingsForm(ref settings) && hadKey == false)
            {
                rendererSettings.Add(renderer, settings);
            }
        }
    }
}
