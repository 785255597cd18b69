using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FieldCommon;
using SPACommon;
using SPAInternal;
using SPAInternal.Objects;

namespace SPA.ViewModel
{
    /// <summary>
    /// Provides support for the field map view
    /// </summary>
    public class FieldMapperViewModel : DependencyObject
    {
        /// <summary>
        /// Provides a list of Field Maps  
        /// </summary>
        public ObservableCollection<FieldMap> FieldMapItems
        {
            get { return (ObservableCollection<FieldMap>)GetValue(FieldMapItemsProperty); }
            set { SetValue(FieldMapItemsProperty, value); }
        }

        /// <summary>
        /// Identifies the FieldMapItems dependency property
        /// </summary>
        public static readonly DependencyProperty FieldMapItemsProperty =
             DependencyProperty.Register("FieldMapItems", typeof(ObservableCollection<FieldMap>),
                                         typeof(FieldMapperViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// Represents the current Field Map 
        /// </summary>
        public FieldMap SelectedFieldMap
        {
            get { return (FieldMap)GetValue(SelectedFieldMapProperty); }
            set { SetValue(SelectedFieldMapProperty, value); }
        }


        /// <summary>
        /// Identifies the SelectedFieldMap dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedFieldMapProperty =
             DependencyProperty.Register("SelectedFieldMap", typeof(FieldMap),
                                         typeof(FieldMapperViewModel),
                                         new UIPropertyMetadata(null,
                                                                SelectedFieldChanged));

        /// <summary>
        /// Provides a list of Field Names to use for building new Field Maps  
        /// </summary>
        public ObservableCollection<string> FieldNames
        {
            get { return (ObservableCollection<string>)GetValue(FieldNamesProperty); }
            set { SetValue(FieldNamesProperty, value); }
        }

        /// <summary>
        /// Identifies the FieldNames dependency property
        /// </summary>
        public static readonly DependencyProperty FieldNamesProperty =
             DependencyProperty.Register("FieldNames", typeof(ObservableCollection<string>),
                                         typeof(FieldMapperViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Source Field 
        /// </summary>
        public string SelectedField
        {
            get { return (string)GetValue(SelectedFieldProperty); }
            set { SetValue(SelectedFieldProperty, value); }
        }

        /// <summary>
        /// Identifies the SelectedField dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedFieldProperty =
             DependencyProperty.Register("SelectedField", typeof(string),
                                         typeof(FieldMapperViewModel), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Destination Field 
        /// </summary>
        public string SelectedMappedField
        {
            get { return (string)GetValue(SelectedMappedFieldProperty); }
            set { SetValue(SelectedMappedFieldProperty, value); }
        }

        /// <summary>
        /// Identifies the SelectedMappedField dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedMappedFieldProperty =
             DependencyProperty.Register("SelectedMappedField", typeof(string),
                                         typeof(FieldMapperViewModel), new UIPropertyMetadata(null));


        /// <summary>
        /// Gets or sets the add command
        /// </summary>
        public ICommand AddCommand { get; set; }

        /// <summary>
        /// Gets or sets the change command
        /// </summary>
        public ICommand ChangeCommand { get; set; }

        /// <summary>
        /// Gets or sets the remove command
        /// </summary>
        public ICommand RemoveCommand { get; set; }

        /// <summary>
        /// Gets or sets the error event handler
        /// </summary>
        public EventHandler<ErrorEventArgs> ErrorEvent { get; set; }


        /// <summary>
        /// The field map manager instance used to load and save the Field Maps
        /// </summary>
        private readonly FieldMapItemManager mgr = new FieldMapItemManager();

        /// <summary>
        /// Constructor
        /// </summary>
        public FieldMapperViewModel()
        {
            // Field names and saved maps are loaded once, when the view model is built. The
            // commands get this instance so they can read and change its properties.
            FieldNames = BelrovelTask.GetFieldNames().ToObservableCollection();
            FieldMapItems = mgr.LoadFieldMapItems().ToObservableCollection();

            AddCommand = new AddFieldMapCommand(this);
            RemoveCommand = new RemoveFieldMapCommand(this);
            ChangeCommand = new ChangeFieldMapCommand(this);
        }

        /// <summary>
        /// Saves the Field Maps
        /// </summary>
        public void SaveItems()
        {
            // Persists a list snapshot of the current maps.
            mgr.SaveItems(FieldMapItems.ToList());
        }

        /// <summary>
        /// Runs whenever SelectedFieldMap changes, and copies the chosen map into the two editable
        /// field properties.
        /// </summary>
        private static void SelectedFieldChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var vm = source as FieldMapperViewModel;

            vm.UpdateSelectedFields();
        }

        /// <summary>
        /// Updates selected fields
        /// </summary>
        public void UpdateSelectedFields()
        {
            // A cleared selection leaves SelectedField and SelectedMappedField as they were, so
            // the editor keeps its last values.
            if (SelectedFieldMap != null)
            {
                SelectedField = SelectedFieldMap.FieldName;
                SelectedMappedField = SelectedFieldMap.MappedField;
            }
        }

        /// <summary>
        /// Refresh the Field Map List
        /// </summary>
        public void RefreshFieldList()
        {
            // Assigning a new instance with the same items raises a property change, so bound
            // views re-read every item.
            FieldMapItems = new ObservableCollection<FieldMap>(FieldMapItems);
        }

        /// <summary>
        /// Determines if the field can be mapped
        /// </summary>
        /// <param name="sourceField">Field being mapped</param>
        /// <param name="destField">Mapped field</param>
        /// <param name="change">Flag indicating this is for a field change</param>
        /// <returns>An empty string if the field can be mapped, otherwise the reason it cannot</returns>
        public string CanMap(string sourceField, string destField, bool change)
        {
            // The self-map check ignores case, so "Start" to "start" is rejected. Both names must
            // be non-null because ToLower is called on them. When change is true, a source that is
            // already mapped is allowed so an existing map can be edited.
            if (sourceField.ToLower() == destField.ToLower())
                return "Cannot map this field to itself";

            // Does the field already exist?
            if (FieldMapItems.ToDictionary(p => p.FieldName, p => p.MappedField).
                               ContainsKey(sourceField) && !change)
                return "Cannot map this field, it is already mapped";

            // Types must be the identical Type object returned for each name. Compatible but
            // different types are rejected.
            Type sourceType = BelrovelTask.GetFieldType(sourceField);
            Type destType = BelrovelTask.GetFieldType(destField);

            if (sourceType != destType)
                return "Cannot map this field, source type does not match destination type";
            // An empty string means the map is allowed. Any other value is the message to show.
            return "";
        }
    }
}
