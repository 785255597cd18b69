using System;
using System.Windows;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;

namespace SPA.Controls
{
    // Summary:
    //     Defines my own standard Xceed DataGrid control that is to be used in the
    //     SPA application with almost the same behavior as the normal DataGrid control.
    public class BelrovelGrid : DataGridControl
    {
        // Summary:
        //     Initializes the static fields used by the BelrovelGrid type.
        static BelrovelGrid()
        {
            // Summary:
            //     Identifies the Style key for the default value of the DefaultStyleKeyProperty.
            //     This is a default dependency property.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BelrovelGrid), new FrameworkPropertyMetadata(typeof(BelrovelGrid)));
        }

        // Raises the System.Windows.FrameworkElement.Initialized event when the System.Windows.FrameworkElement
        // has completed initialization.
        //
        // Parameters:
        //   e:
        //     An System.Windows.RoutedEventArgs that contains data about this event. The
        //     RoutedEvent identifier for this event is equal to System.Windows.FrameworkElement.InitializedEvent.
        //     When overriding OnInitialized(System.EventArgs) in a derived class, be sure
        //     to call the base class's OnInitialized(System.EventArgs) method so that the
        //     registered delegates receive the event.
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Columns must be declared explicitly; turning auto-creation off after base
            // initialization keeps every grid built from this class consistent.
            base.AutoCreateColumns = false;
            AdjustHeadersFooters();
        }

        private void AdjustHeadersFooters()
        {
            // A view set in markup is kept; only grids without one get the standard Aero table
            // view with no row selector pane.
            if (View == null)
            {
                TableView tableView = new TableView();
                tableView.Theme = new AeroNormalColorTheme();
                tableView.ShowRowSelectorPane = false;
                View = tableView;
            }
            // Summary:
            //     Gets the unique XceedUIElementCollection in which the fixed headers are
            //     added.
            View.FixedHeaders.Clear();
            // Both header collections are emptied so no default column headers or group-by area
            // appear, even when a view was supplied.
            View.Headers.Clear();
        }
    }
}
