/*
 * Lists the report sets under the current tree node in a DataGrid and announces the one the user
 * clicks. The grid is rebuilt from TreeSetItem.Children whenever the set item changes or set data
 * is updated, and each rebuild happens before the base implementation runs. Releasing the left
 * mouse button over the grid raises the bubbling ReportSetSelected routed event with the selected
 * ReportSetItem, so an ancestor can act on it.
 */
namespace SPA.Pages {
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media.Animation;
  using SPAInternal.Objects;
  using SPAInternal;

  /// <summary>
  /// Interaction logic for ReportParentSetPage.xaml
  /// </summary>
  public partial class ReportParentSetPage : MasterPage {

    #region Events and Delegates

    public static readonly RoutedEvent ReportSetSelectedEvent =
        EventManager.RegisterRoutedEvent("ReportSetSelected", RoutingStrategy.Bubble, typeof(ReportSetSelectedEventHandler), typeof(ReportParentSetPage));
    public delegate void ReportSetSelectedEventHandler(object sender, SetItemEventArgs e);

    public event ReportSetSelectedEventHandler ReportSetSelected {
      add { AddHandler(ReportSetSelectedEvent, value); }
      remove { RemoveHandler(ReportSetSelectedEvent, value); }
    }

    #endregion

    #region Constructors

    public ReportParentSetPage() {
      InitializeComponent();
    }

    #endregion

    #region Overrides

    protected override void OnSetItemChanged() {
      BuildReportSetGrid();
      base.OnSetItemChanged();
    }

    #endregion

    #region Methods

    private void BuildReportSetGrid() {
      // Clearing first means each rebuild shows only the current children, one row per child, in
      // their order, however often it runs.
      DataGrid.Items.Clear();
      foreach (TreeSetItem child in this.TreeSetItem.Children) {
        DataGrid.Items.Add(child.SetItem as ReportSetItem);
      }
    }

    private void DataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      // The Preview (tunneling) mouse-up runs before the grid's own handlers; when nothing is
      // selected or the selection is not a ReportSetItem, no event is raised.
      ReportSetItem reportSetItem = this.DataGrid.SelectedItem as ReportSetItem;
      if (reportSetItem != null) {
        RaiseEvent(new SetItemEventArgs(ReportParentSetPage.ReportSetSelectedEvent, reportSetItem));
      }
    }

    #endregion

    #region Overidables

    public override string PageTitle {
      get {
        return "Report Sets";
      }
      set {
      }
    }

    public override bool CanPrint {
      get {
        return false;
      }
    }

    public override void UpdateSetData() {
      BuildReportSetGrid();
      base.UpdateSetData();
    }

    public override void Print() {
    }
    #endregion
  }
}
