using System;
using System.Windows;
using System.Windows.Controls;

namespace SPA.Controls
{
    /// <summary>
    /// Previews a matrix report's row and column headers.
    /// </summary>
    public class ComplexReportPreviewMatrix : UserControl
    {
        /// <summary>
        /// Raised when the rows or the columns change.
        /// </summary>
        public event RoutedEventHandler MatrixReportChanged;
    }
}
