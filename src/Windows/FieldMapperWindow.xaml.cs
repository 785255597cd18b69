/*
 * Wraps a prerequisite criteria item so its fields can be shown and edited as text, and hosts the
 * field-mapping dialog. PrerequisiteGridItem turns the item's IsEqual flag into "equals" or "not
 * equal", and its scorecard colour into "Green", "Yellow" or "Red", and parses those strings back
 * into the item. FieldMapperWindow creates its view model and shows the model's errors in a
 * message box. It binds the model as DataContext on load and saves through it when OK is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using SPA.ViewModel;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;

namespace SPA.Windows
{
    public class PrerequisiteGridItem
    {
        public PrerequisiteCriteriaItem PrerequisiteItem { get; set; }

        private string filterName;

        public string FilterName
        {
            get { return filterName; }
            set { filterName = value; }
        }

        public string EqualName
        {
            get
            {
                // Any value other than true reads as "not equal".
                if (PrerequisiteItem.IsEqual == true)
                {
                    return "equals";
                }
                return "not equal";
            }
            set
            {
                // Only the exact string "equals" sets true; any other text, such as "Equals" or
                // null, sets false.
                if (value == "equals")
                {
                    PrerequisiteItem.IsEqual = true;
                }
                else
                    PrerequisiteItem.IsEqual = false;
            }
        }

        public string ScoreColorName
        {
            get
            {
                switch (PrerequisiteItem.ScoreCardColor)
                {
                    case ScorecardColors.Green:
                        return "Green";
                    case ScorecardColors.Yellow:
                        return "Yellow";
                    case ScorecardColors.Red:
                        return "Red";
                    // Any colour other than the three named ones is shown as an empty string.
                    default:
                        return "";
                }
            }
            set
            {
                // Text other than the three names leaves ScoreCardColor unchanged, so this setter
                // never clears a colour.
                switch (value)
                {
                    case "Green":
                        PrerequisiteItem.ScoreCardColor = ScorecardColors.Green;
                        break;
                    case "Yellow":
                        PrerequisiteItem.ScoreCardColor = ScorecardColors.Yellow;
                        break;
                    case "Red":
                        PrerequisiteItem.ScoreCardColor = ScorecardColors.Red;
                        break;
                }
            }
        }

        public PrerequisiteGridItem(PrerequisiteCriteriaItem prereqItem, string filterName)
        {
            PrerequisiteItem = prereqItem;
            this.filterName = filterName;
        }
    }

	/// <summary>
	/// Interaction logic for FieldMapperWindow.xaml
	/// </summary>
	public partial class FieldMapperWindow
    {
        FieldMapperViewModel vm;

        public FieldMapperWindow()
        {
			Owner = App.AppWindow;
            InitializeComponent();
            vm = new FieldMapperViewModel();
            vm.ErrorEvent += ViewModelErrorEvent;
        }

        void ViewModelErrorEvent(object sender, ErrorEventArgs e)
        {
            // Events without a message are ignored entirely, even if they carry an exception; an
            // exception is logged only after its message has been shown.
            if (e.ErrorMessage != null)
            {
                App.ShowErrorBox(e.ErrorMessage);
                if (e.Exception != null)
                    Globals.LogException(e.Exception);
            }
        }

        #region Methods

        #region EventHandlers

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // SaveItems runs before DialogResult is set, so the caller sees true only after the
            // save call has returned.
            vm.SaveItems();
            // this just closes the window with a success return value
            DialogResult = true;
            Close();
        }

        public void DragWindow(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving and without setting DialogResult, so ShowDialog returns false
            // to the caller.
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model already exists from the constructor with its error handler attached;
            // it is bound only once the window has loaded.
            this.DataContext = vm; 
        } 

        #endregion

        #endregion
    }
}
