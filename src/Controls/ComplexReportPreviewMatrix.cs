/*
 * Shows a preview grid for a matrix report inside a ScrollViewer that scrolls sideways when the
 * columns do not fit. The two IList dependency properties drive it: assigning either one rebuilds
 * the whole grid from scratch. When a list implements INotifyCollectionChanged, changes to its
 * items also rebuild the grid and then raise MatrixReportChanged. A list without change
 * notifications is only redrawn when the property is assigned again.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SPA.Controls
{
    /// <summary>
    /// Previews a matrix report's row and column headers: a grid with the column headers on top,
    /// the row headers on the left and an empty cell for each pair.
    /// </summary>
    public class ComplexReportPreviewMatrix : UserControl
    {
        public static readonly DependencyProperty RowHeadersProperty = DependencyProperty.Register("RowHeaders", typeof(IList), typeof(ComplexReportPreviewMatrix), new PropertyMetadata(null, OnHeadersChanged));

        public static readonly DependencyProperty ColumnHeadersProperty = DependencyProperty.Register("ColumnHeaders", typeof(IList), typeof(ComplexReportPreviewMatrix), new PropertyMetadata(null, OnHeadersChanged));

        private readonly Grid grid = new Grid();

        public ComplexReportPreviewMatrix()
        {
            Content = new ScrollViewer { Content = grid, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>
        /// Raised when the rows or the columns change.
        /// </summary>
        public event RoutedEventHandler MatrixReportChanged;

        public IList RowHeaders
        {
            get { return (IList)GetValue(RowHeadersProperty); }
            set { SetValue(RowHeadersProperty, value); }
        }

        public IList ColumnHeaders
        {
            get { return (IList)GetValue(ColumnHeadersProperty); }
            set { SetValue(ColumnHeadersProperty, value); }
        }

        /// <summary>
        /// A new list is only shown; MatrixReportChanged is raised when a list's items change.
        /// </summary>
        private static void OnHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ComplexReportPreviewMatrix matrix = (ComplexReportPreviewMatrix)d;
            INotifyCollectionChanged oldList = e.OldValue as INotifyCollectionChanged;
            INotifyCollectionChanged newList = e.NewValue as INotifyCollectionChanged;
            // Moving the handler from the old list to the new one stops a replaced list from
            // redrawing this control after it is gone.
            if (oldList != null)
            {
                oldList.CollectionChanged -= matrix.Headers_CollectionChanged;
            }
            if (newList != null)
            {
                newList.CollectionChanged += matrix.Headers_CollectionChanged;
            }
            matrix.BuildGrid();
        }

        private void Headers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildGrid();
            // Checked first because the event has no handlers until one is attached.
            if (MatrixReportChanged != null)
            {
                MatrixReportChanged(this, new RoutedEventArgs());
            }
        }

        private void BuildGrid()
        {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            // A null list counts as zero items, so the grid still gets its single empty corner
            // cell.
            int rows = (RowHeaders == null) ? 0 : RowHeaders.Count;
            int columns = (ColumnHeaders == null) ? 0 : ColumnHeaders.Count;
            // The loops run up to and including the count, which adds one extra row and column for
            // the headers; with 2 row headers and 3 column headers the grid is 3 rows by 4
            // columns, 12 cells.
            for (int row = 0; row <= rows; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            for (int column = 0; column <= columns; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            for (int row = 0; row <= rows; row++)
            {
                for (int column = 0; column <= columns; column++)
                {
                    // Row 0 holds ColumnHeaders shifted by one and column 0 holds RowHeaders
                    // shifted by one; the corner and every body cell get null, so row 2, column 0
                    // shows RowHeaders[1].
                    object header = (row == 0) ? (column == 0 ? null : ColumnHeaders[column - 1]) : (column == 0 ? RowHeaders[row - 1] : null);
                    Border cell = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0.5), Padding = new Thickness(4), MinWidth = 40, MinHeight = 20 };
                    // Header cells are bold; a null entry in a header list is drawn like a body
                    // cell, empty and in normal weight.
                    cell.Child = new TextBlock { Text = (header == null) ? "" : header.ToString(), FontWeight = (header == null) ? FontWeights.Normal : FontWeights.Bold };
                    Grid.SetRow(cell, row);
                    Grid.SetColumn(cell, column);
                    grid.Children.Add(cell);
                }
            }
        }
    }
}
