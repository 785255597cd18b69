/*
 * Backs a filter-editing view: dependency properties expose the filter's name, its condition rows
 * and the choice lists for field, operator and And/Or, and three commands act on the rows. Each
 * constructor first sets FilterItem to one of three things: a fresh filter, one loaded by ID
 * through FilterItemManager, or a copy of a given filter. LoadViewModel then builds the choice
 * lists, exposes the filter's rows and name through bindable properties and creates the commands.
 * Edits go to those bindable properties, not to FilterItem; Save checks the name and only then
 * writes the rows and name back onto FilterItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SPAInternal;
using SPAInternal.Objects;
using SPACommon;
using System.Windows.Input;

namespace SPA.ViewModel
{
    /// <summary>
    /// Derives from DependencyObject so its properties are WPF dependency properties that bindings
    /// can watch, which also ties each instance to the thread that creates it.
    /// </summary>
    public class FilterBuilderViewModel : DependencyObject
    {
        #region DependencyProperties
        /// <summary>
        /// The filter being edited. LoadViewModel reads its Items and Name and Save writes them
        /// back, so it must be set before either runs.
        /// </summary>
        public static readonly DependencyProperty FilterItemProperty =
            DependencyProperty.Register("FilterItem", typeof(SPAInternal.Objects.FilterItem),
            typeof(FilterBuilderViewModel), new UIPropertyMetadata(null));
        public FilterItem FilterItem
        {
            get { return (FilterItem)GetValue(FilterItemProperty); }
            set { SetValue(FilterItemProperty, value); }
        }

        /// <summary>
        /// Filled in LoadViewModel with every value of the ComparisonOperator enum, as the choices
        /// for a row's operator.
        /// </summary>
        public static readonly DependencyProperty ComparisonOperatorsProperty =
           DependencyProperty.Register("ComparisonOperators", typeof(ObservableCollection<SPACommon.ComparisonOperator>),
           typeof(FilterBuilderViewModel), new UIPropertyMetadata(null));
        public ObservableCollection<SPACommon.ComparisonOperator> ComparisonOperators
        {
            get { return (ObservableCollection<SPACommon.ComparisonOperator>)GetValue(ComparisonOperatorsProperty); }
            set { SetValue(ComparisonOperatorsProperty, value); }
        }

        /// <summary>
        /// Starts as ComparisonOperator.Equals until the view changes it.
        /// </summary>
        public static readonly DependencyProperty SelectedComparisonOperatorProperty =
            DependencyProperty.Register("SelectedComparisonOperator", typeof(SPACommon.ComparisonOperator),
            typeof(FilterBuilderViewModel), new UIPropertyMetadata(SPACommon.ComparisonOperator.Equals));
        public SPACommon.ComparisonOperator SelectedComparisonOperator
        {
            get { return (SPACommon.ComparisonOperator)GetValue(SelectedComparisonOperatorProperty); }
            set { SetValue(SelectedComparisonOperatorProperty, value); }
        }

        /// <summary>
        /// Choices for joining rows: a single space, And and Or, set in that order by
        /// LoadViewModel.
        /// </summary>
        public static readonly DependencyProperty AndOrItemsProperty =
            DependencyProperty.Register("AndOrItems", typeof(ObservableCollection<string>),
             typeof(FilterBuilderViewModel),  new UIPropertyMetadata(null));
        public ObservableCollection<string> AndOrItems 
        {
            get { return (ObservableCollection<string>)GetValue(AndOrItemsProperty); }
            set { SetValue(AndOrItemsProperty, value); }
        }

        public static readonly DependencyProperty SelectedAndOrItemProperty =
            DependencyProperty.Register("SelectedAndOrItem", typeof(string),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(""));
        public string SelectedAndOrItem
        {
            get { return (string)GetValue(SelectedAndOrItemProperty); }
            set { SetValue(SelectedAndOrItemProperty, value);  }
        }

        /// <summary>
        /// The list of field names a row can test, taken from BelrovelTask.GetFieldNames in
        /// LoadViewModel.
        /// </summary>
        public static readonly DependencyProperty TaskFieldNameProperty =
            DependencyProperty.Register("TaskFieldName", typeof(ObservableCollection<string>),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(null));
        public ObservableCollection<string> TaskFieldName
        {
            get { return (ObservableCollection<string>)GetValue(TaskFieldNameProperty);  }
            set { SetValue(TaskFieldNameProperty, value);  }
        }

        public static readonly DependencyProperty SelectedTaskFieldNameProperty =
            DependencyProperty.Register("SelectedTaskFieldName", typeof(string),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(""));
        public string SelectedTaskFieldName
        {
            get { return (string)GetValue(SelectedTaskFieldNameProperty); }
            set { SetValue(SelectedTaskFieldNameProperty, value);  }
        }

        public static readonly DependencyProperty ComparisonValueProperty =
           DependencyProperty.Register("ComparisonValue", typeof(string),
            typeof(FilterBuilderViewModel), new UIPropertyMetadata(""));
        public string ComparisonValue
        {
            get { return (string)GetValue(ComparisonValueProperty); }
            set { SetValue(ComparisonValueProperty, value);  }
        }

        /// <summary>
        /// The editable rows of the filter. Save turns this collection into a list and assigns it
        /// to FilterItem.Items, so row edits reach FilterItem only through Save.
        /// </summary>
        public static readonly DependencyProperty FilterItemDetailsProperty =
            DependencyProperty.Register("FilterItemDetails", typeof(ObservableCollection<FilterItemDetails>),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(null));
        public ObservableCollection<FilterItemDetails> FilterItemDetails
        {
            get { return (ObservableCollection<FilterItemDetails>)GetValue(FilterItemDetailsProperty); }
            set { SetValue(FilterItemDetailsProperty, value); }
        }

        public static readonly DependencyProperty SelectedFilterItemDetailsProperty =
            DependencyProperty.Register("SelectedFilterItemDetails", typeof(FilterItemDetails),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(null));
        public FilterItemDetails SelectedFilterItemDetails
        {
            get { return (FilterItemDetails)GetValue(SelectedFilterItemDetailsProperty); }
            set { SetValue(SelectedFilterItemDetailsProperty, value); }
        }

        public static readonly DependencyProperty FilterNameProperty =
            DependencyProperty.Register("FilterName", typeof(string),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(""));
        public string FilterName
        {
            get { return (string)GetValue(FilterNameProperty); }
            set { SetValue(FilterNameProperty, value); }
        }

        /// <summary>
        /// Cleared at the start of each Save and set to a message when Save fails.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string),
             typeof(FilterBuilderViewModel), new UIPropertyMetadata(""));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }        
        }

        /// <summary>
        /// These are plain auto-properties, not dependency properties, so they raise no change
        /// notice; LoadViewModel sets them once during construction.
        /// </summary>
        public ICommand AddCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand UpdateCommand { get; set; }

        #endregion DependencyProperties
        #region Constructors
        /// <summary>
        /// Starts a new, empty filter with a fresh Guid and marks it editable; the other
        /// constructors take these values from the filter they start from.
        /// </summary>
        public FilterBuilderViewModel()
        {
            FilterItem = new FilterItem();
            FilterItem.ID = Guid.NewGuid();
            FilterItem.Editable = true;
            LoadViewModel();
        }

        /// <summary>
        /// Loads the stored filter with that ID through a new FilterItemManager; Save later writes
        /// into the object it returns.
        /// </summary>
        public FilterBuilderViewModel(Guid filterItemID)
        {
            FilterItemManager manager = new FilterItemManager();
            FilterItem = manager.GetFilterItem(filterItemID);
            LoadViewModel();
        }

        /// <summary>
        /// Edits a copy of the given filter, which need not be saved yet; the caller takes the
        /// copy from FilterItem after Save.
        /// </summary>
        public FilterBuilderViewModel(FilterItem filterItem)
        {
            // Only ID, Name and Editable are carried over. Each row becomes a new
            // FilterItemDetails with AndOr, FieldName, Operator and Value copied, so changes to
            // the copy's rows never reach the rows of filterItem.
            FilterItem = new FilterItem { ID = filterItem.ID, Name = filterItem.Name, Editable = filterItem.Editable };
            foreach (FilterItemDetails details in filterItem.Items)
            {
                FilterItem.Items.Add(new FilterItemDetails { AndOr = details.AndOr, FieldName = details.FieldName, Operator = details.Operator, Value = details.Value });
            }
            LoadViewModel();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Must run after FilterItem is set, since it reads FilterItem.Items and FilterItem.Name.
        /// It replaces every list property with a new collection and creates the commands last.
        /// </summary>
        private void LoadViewModel()
        {
            ComparisonOperators = new ObservableCollection<SPACommon.ComparisonOperator>();

            // Enum.GetValues yields each declared operator, sorted by underlying value, so the
            // list follows the enum and needs no change when an operator is added.
            foreach (SPACommon.ComparisonOperator op in Enum.GetValues(typeof(SPACommon.ComparisonOperator)))
                ComparisonOperators.Add(op);

            TaskFieldName = new ObservableCollection<string>();
            TaskFieldName.AddRange(SPACommon.BelrovelTask.GetFieldNames());

            AndOrItems = new ObservableCollection<string>();
            // The first choice is a single-space string, not an empty one; it is distinct from And
            // and Or and is the value a binding stores when it is picked.
            AndOrItems.Add(" ");
            AndOrItems.Add("And");
            AndOrItems.Add("Or");

            // Rows are exposed as an ObservableCollection so that added or removed rows show up in
            // the view; FilterItem.Items itself is not replaced until Save.
            FilterItemDetails = FilterItem.Items.ToObservableCollection();

            FilterName = FilterItem.Name;

            AddCommand = new AddFilterCommand(this);
            RemoveCommand = new RemoveFilterCommand(this);
            UpdateCommand = new UpdateFilterCommand(this);
        }

        /// <summary>
        /// Returns false and sets ErrorMessage when FilterName is null or empty; otherwise it
        /// writes the rows and name onto FilterItem and returns true. It changes FilterItem in
        /// memory only, and nothing here stores it through FilterItemManager.
        /// </summary>
        public bool Save()
        {
            ErrorMessage = "";
            // Only null or empty is rejected; a name made of spaces passes this check.
            if (string.IsNullOrEmpty(FilterName))
            {
                ErrorMessage = "Filter name required";
                return false;
            }
            // ToList builds a new list from the rows as they stand now, so later edits to
            // FilterItemDetails are not seen by FilterItem until Save runs again.
            FilterItem.Items = FilterItemDetails.ToList<FilterItemDetails>();
            FilterItem.Name = FilterName;
           

            return true;
        }
        #endregion Methods

    }
}
