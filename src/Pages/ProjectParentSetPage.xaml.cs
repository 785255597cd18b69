/*
 * Shows the child project sets of the page's TreeSetItem in a grid and lets the user pick one. The
 * grid is refilled whenever the set item changes or UpdateSetData is called. A left-button release
 * over the grid with a selected row raises the bubbling ProjectSetSelected event, which carries
 * that set to ancestor elements.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SPAInternal.Objects;
using SPAInternal;

namespace SPA.Pages
{
    /// <summary>
    /// Interaction logic for ProjectParentSetPage.xaml
    /// </summary>
    public partial class ProjectParentSetPage : MasterPage
    {
        #region Events

        /// <summary>Occurs when a project set is selected.</summary>
        public event ProjectSetSelectedEventHandler ProjectSetSelected
        {
            add { AddHandler(ProjectSetSelectedEvent, value); }
            remove { RemoveHandler(ProjectSetSelectedEvent, value); }
        }

        /// <summary>Identifies the <see cref="ProjectSetSelected"/> routed event.</summary>
        public static readonly RoutedEvent ProjectSetSelectedEvent = EventManager.RegisterRoutedEvent("ProjectSetSelected", RoutingStrategy.Bubble, typeof(ProjectSetSelectedEventHandler), typeof(ProjectParentSetPage));

        /// <summary>Represents the method that handles the <see cref="ProjectSetSelected"/> routed event. </summary>
        public delegate void ProjectSetSelectedEventHandler(object sender, SetItemEventArgs e);

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectParentSetPage()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Overridden Methods

        protected override void OnSetItemChanged()
        {
            BuildProjectSetGrid();

            base.OnSetItemChanged();
        }

        #endregion

        #region Page Methods

        /// <summary>
        /// Fills Items directly rather than through ItemsSource, so it must clear first; a child
        /// whose SetItem is not a ProjectSetItem is added as a null entry because of the as cast.
        /// </summary>
        private void BuildProjectSetGrid()
        {
            this.DataGrid.Items.Clear();
            foreach (TreeSetItem item in this.TreeSetItem.Children)
            {
                this.DataGrid.Items.Add(item.SetItem as ProjectSetItem);
            }
        }

        #endregion

        #region Public Page Methods & Event Handlers

        public override string PageTitle
        {
            get 
            {
                // Fixed title; the setter discards any value assigned to it.
                return "Project Sets";
            }
            set { }
        }

        public override void UpdateSetData()
        {
            BuildProjectSetGrid();
            base.UpdateSetData();
        }

        #endregion

        #region Page Control Event Handlers
        /// <summary>
        /// Handled on the tunnelling Preview pass, so it still runs when an element inside the grid
        /// marks the bubbling MouseLeftButtonUp as handled.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This reports the selection the click made; with no selection, nothing is raised.
            ProjectSetItem setItem = this.DataGrid.SelectedItem as ProjectSetItem;
            if (setItem != null)
            {
                this.RaiseEvent(new SetItemEventArgs(ProjectSetSelectedEvent, setItem));
            }
        }

        public override bool CanPrint
        {
            get { return false; }
        }

        public override void Print()
        {
        }

        #endregion

    }
}
