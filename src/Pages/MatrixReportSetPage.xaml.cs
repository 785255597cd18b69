/*
 * Lets the user build a matrix report by choosing criteria for its row and column headers, and
 * keeps the report item's layout entries in step with those choices. Initialize must run first: it
 * loads the criteria library file, fills RowHeaders and ColumnHeaders from the report's existing
 * entries and subscribes to the preview grid. Each change the preview grid reports rewrites the
 * whole entry list from the two header lists, then raises the bubbling ReportItemsChanged event.
 * The move buttons add checked criteria to a target list box's bound list, skipping ones already
 * there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;

namespace SPA.Pages
{

    public partial class MatrixReportSetPage
    {
        /// <summary>
        /// Has the RoutedEventHandler signature, so a handler receives the original sender and
        /// event args unchanged.
        /// </summary>
        public delegate void ReportItemsChangedEventHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Null until Initialize assigns an ObservableCollection of Criteria, so bound list boxes
        /// see each added item.
        /// </summary>
        public static readonly DependencyProperty RowHeadersProperty =
            DependencyProperty.Register("RowHeaders", typeof(IList), typeof(MatrixReportSetPage),
                                       new UIPropertyMetadata(null));

        public static readonly DependencyProperty ColumnHeadersProperty =
            DependencyProperty.Register("ColumnHeaders", typeof(IList), typeof(MatrixReportSetPage),
                                       new UIPropertyMetadata(null));

        public IList ColumnHeaders
        {
            get { return (IList)GetValue(ColumnHeadersProperty); }
            set { SetValue(ColumnHeadersProperty, value); }
        }

        public IList RowHeaders
        {
            get { return (IList)GetValue(RowHeadersProperty); }
            set { SetValue(RowHeadersProperty, value); }
        }

        /// <summary>
        /// Set only by Initialize; PreviewGrid_MatrixReportChanged rewrites its ReportItems list in
        /// place, so the caller's object sees the new layout.
        /// </summary>
        public ReportItem ReportItem { get; private set; }

        /// <summary>
        /// Bubbling, so any ancestor element can handle it after the page has rewritten the layout.
        /// </summary>
        public static readonly RoutedEvent ReportItemsChangedEvent =
            EventManager.RegisterRoutedEvent("ReportItemsChanged", RoutingStrategy.Bubble,
                                             typeof(ReportItemsChangedEventHandler), typeof(MatrixReportSetPage));

        public event ReportItemsChangedEventHandler ReportItemsChanged
        {
            add { AddHandler(ReportItemsChangedEvent, value); }
            remove { RemoveHandler(ReportItemsChangedEvent, value); }
        }

        public MatrixReportSetPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces both header collections with new empty ones, so it can be called again for
        /// another report item without mixing in earlier headers.
        /// </summary>
        public void Initialize(ReportItem reportItem)
        {
            RowHeaders = new System.Collections.ObjectModel.ObservableCollection<Criteria>();
            ColumnHeaders = new System.Collections.ObjectModel.ObservableCollection<Criteria>();
            ReportItem = reportItem;

            // A positive ColumnNumber marks a column entry and a positive RowNumber a row entry;
            // entries saved by this page carry zero on the other axis, so each one lands in one
            // list.
            var columnInformation = reportItem.ReportItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
            var rowInformation = reportItem.ReportItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();

            var libraryManager = new CriteriaFileManager();
            var filePath = System.IO.Path.Combine(Globals.AppDataPath, Globals.CriteriaLibraryFileName);
            var criteriaList = new List<Criteria>();
            libraryManager.Open(ref criteriaList, filePath, false);

            // Joins on FilterId against CriteriaId, so an entry whose criteria is no longer in the
            // library file gives no header, and a library criteria matching two entries appears
            // twice.
            var columnItems = criteriaList.Join(columnInformation, p=>p.FilterId, o=>o.CriteriaId, (p, o)=>p).ToList();
            var rowItems = criteriaList.Join(rowInformation, p=>p.FilterId, o=>o.CriteriaId, (p, o)=>p).ToList();

            columnItems.ForEach(t => ColumnHeaders.Add(t));
            rowItems.ForEach(t => RowHeaders.Add(t));

            // Detached first, so a repeated Initialize does not handle each change twice.
            PreviewGrid.MatrixReportChanged -= PreviewGrid_MatrixReportChanged;
            PreviewGrid.MatrixReportChanged += PreviewGrid_MatrixReportChanged;
        }


        private void PreviewGrid_MatrixReportChanged(object sender, RoutedEventArgs e)
        {
            // The list is cleared and rebuilt, not patched, so any entry that is not a current
            // header is lost.
            ReportItem.ReportItems.Clear();
            int rowNumber = 1;
            int columnNumber = 1;
            // Numbering starts at 1 for each axis. Rows A, B and column C give (A, row 1, col 0),
            // (B, row 2, col 0), (C, row 0, col 1), which Initialize reads back the same way.
            foreach(Criteria criteria in RowHeaders)
            {
                ReportItem.ReportItems.Add(new ReportItemInformation
                                               {
                                                   CriteriaId = criteria.FilterId,
                                                   ColumnNumber = 0,
                                                   RowNumber = rowNumber++
                                               });
            }
            foreach (Criteria criteria in ColumnHeaders)
            {
                ReportItem.ReportItems.Add(new ReportItemInformation
                                               {
                                                   CriteriaId = criteria.FilterId,
                                                   ColumnNumber = columnNumber++,
                                                   RowNumber = 0
                                               });
            }

            // Raised only after the list is complete, so handlers always see the full new layout.
            RaiseEvent(new RoutedEventArgs(ReportItemsChangedEvent));
        }

        protected override void OnInitialized(EventArgs e)
        {          
            base.OnInitialized(e);
        }

        private void MoveToTopButton_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedCriteriaToListBox(TopItemsListBox);
        }

        private void MoveToLeftButton_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedCriteriaToListBox(LeftItemsListBox);
        }

        /// <summary>
        /// Uses the list box's ItemsSource as an IList, so items go into the bound collection and
        /// not into the Items view.
        /// </summary>
        private void CopySelectedCriteriaToListBox(ItemsControl destinationListBox)
        {
            var destinationSource = destinationListBox.ItemsSource as IList;
            int count = destinationSource.Count;
            // Contains skips criteria already present; with checked A and B and A already listed,
            // only B is added.
            if (destinationSource != null && criteriaCategoriesControl.CheckedCriteria != null && criteriaCategoriesControl.CheckedCriteria.Count > 0)
            {
                foreach (Criteria criteria in criteriaCategoriesControl.CheckedCriteria)
                {
                    if (!destinationSource.Contains(criteria))
                    {
                        destinationSource.Add(criteria);
                    }
                }
            }      


            // The count taken before adding decides the message: if no item was added, including
            // when nothing is checked, the user gets an error box.
            if (destinationSource.Count == count)
            {
                App.ShowErrorBox("All of the selected items have already been added to the list");
            }
        }

        private void CriteriaListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckButtonEnabledState();
        }

        private void CheckButtonEnabledState()
        {
        }

        private void ItemsListBox_ItemRemoved(object sender, RoutedEventArgs e)
        {
            CheckButtonEnabledState();           
        }
    }
}
