// Stand-in for Xceed's DataGrid for WPF (not available here): the members SPA uses, built on
// WPF's own DataGrid. Licenser.LicenseKey is a plain string; nothing checks it.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using ViewBase = Xceed.Wpf.DataGrid.Views.ViewBase;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]

namespace Xceed.Wpf.DataGrid
{
    /// <summary>Holds the licence key the program sets; it is only stored.</summary>
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>A WPF DataGrid with Xceed's property names; rows are DataRow containers.</summary>
    public class DataGridControl : System.Windows.Controls.DataGrid
    {
        public DataGridControl()
        {
            // Xceed's grid has no insertion row and leaves the Delete key to the page;
            // WPF's would add a placeholder item to Items and delete rows itself.
            CanUserAddRows = false;
            CanUserDeleteRows = false;
        }

        /// <summary>Whether columns are made from the item properties (AutoGenerateColumns).</summary>
        public bool AutoCreateColumns
        {
            get { return AutoGenerateColumns; }
            set { AutoGenerateColumns = value; }
        }

        /// <summary>Whether the cells cannot be edited (IsReadOnly).</summary>
        public bool ReadOnly
        {
            get { return IsReadOnly; }
            set { IsReadOnly = value; }
        }

        /// <summary>The view settings; a plain object that changes nothing on screen.</summary>
        public ViewBase View { get; set; }

        /// <summary>Commits the cell and row being edited.</summary>
        public void EndEdit()
        {
            CommitEdit(DataGridEditingUnit.Row, true);
        }

        /// <summary>
        /// Rows added straight to Items form a view WPF cannot edit (EditItem throws); there the
        /// current cell alone is put in edit mode, as Xceed's grid edits such rows.
        /// </summary>
        protected override void OnExecutedBeginEdit(ExecutedRoutedEventArgs e)
        {
            if ((ItemsSource != null) || (CurrentColumn == null))
            {
                base.OnExecutedBeginEdit(e);
                return;
            }
            FrameworkElement content = CurrentColumn.GetCellContent(CurrentItem);
            DataGridCell cell = (content == null) ? null : content.Parent as DataGridCell;
            if ((cell != null) && !cell.IsReadOnly)
            {
                cell.IsEditing = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// The grid deletes no rows; the Delete key bound to DeleteCommand goes on to the page's
        /// KeyDown handler instead of being marked handled.
        /// </summary>
        protected override void OnCanExecuteDelete(CanExecuteRoutedEventArgs e)
        {
            base.OnCanExecuteDelete(e);
            e.ContinueRouting = true;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataRow;
        }
    }

    /// <summary>The row container of a DataGridControl.</summary>
    public class DataRow : DataGridRow
    {
    }

    /// <summary>A column showing the value of one field of the row item.</summary>
    public class Column : DataGridTemplateColumn
    {
        private string fieldName;

        /// <summary>The binding path of the cell's value on the row item.</summary>
        public string FieldName
        {
            get { return fieldName; }
            set
            {
                fieldName = value;
                SortMemberPath = value;
            }
        }

        /// <summary>The column header.</summary>
        public object Title
        {
            get { return Header; }
            set { Header = value; }
        }

        /// <summary>The template applied to the field's value; none shows the value as text.</summary>
        public DataTemplate CellContentTemplate { get; set; }

        /// <summary>The editor used in edit mode; none keeps the cell as displayed.</summary>
        public CellEditor CellEditor { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return CreatePresenter(dataItem, CellContentTemplate, BindingMode.OneWay);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if ((CellEditor == null) || (CellEditor.EditTemplate == null))
            {
                return GenerateElement(cell, dataItem);
            }
            // The editor's CellEditorBinding reaches this presenter's Content, which writes
            // through to the field.
            return CreatePresenter(dataItem, CellEditor.EditTemplate, BindingMode.TwoWay);
        }

        private ContentPresenter CreatePresenter(object dataItem, DataTemplate template, BindingMode mode)
        {
            ContentPresenter presenter = new ContentPresenter();
            presenter.ContentTemplate = template;
            // The source is the row item itself: a ContentPresenter takes its Content as its
            // DataContext, so a DataContext-relative path would not be stable.
            Binding binding;
            if (string.IsNullOrEmpty(fieldName))
            {
                // Without a field the cell shows the item itself, which cannot be written back.
                binding = new Binding();
                binding.Mode = BindingMode.OneWay;
            }
            else
            {
                binding = new Binding(fieldName);
                binding.Mode = mode;
            }
            binding.Source = dataItem;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            presenter.SetBinding(ContentPresenter.ContentProperty, binding);
            return presenter;
        }
    }

    /// <summary>Holds the template a Column uses in edit mode.</summary>
    public class CellEditor
    {
        /// <summary>The template applied to the field's value in edit mode.</summary>
        public DataTemplate EditTemplate { get; set; }
    }

    /// <summary>
    /// Two-way binding to the cell's value, for use inside CellEditor.EditTemplate: it binds to
    /// the Content of the ContentPresenter that shows the template (its templated parent).
    /// </summary>
    public class CellEditorBinding : Binding
    {
        public CellEditorBinding()
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
            Path = new PropertyPath(ContentPresenter.ContentProperty);
            Mode = BindingMode.TwoWay;
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        }
    }
}

namespace Xceed.Wpf.DataGrid.Views
{
    /// <summary>View settings of a grid; plain data, nothing is drawn from it.</summary>
    public class ViewBase
    {
        public ViewBase()
        {
            FixedHeaders = new ObservableCollection<object>();
            Headers = new ObservableCollection<object>();
        }

        public ObservableCollection<object> FixedHeaders { get; private set; }

        public ObservableCollection<object> Headers { get; private set; }
    }

    /// <summary>Table view settings; plain data.</summary>
    public class TableView : ViewBase
    {
        public object Theme { get; set; }

        public bool ShowRowSelectorPane { get; set; }
    }

    /// <summary>A theme name; plain object.</summary>
    public class AeroNormalColorTheme
    {
    }
}

namespace Xceed.Wpf.Controls
{
    /// <summary>Holds the licence key the program sets; it is only stored.</summary>
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }
}
