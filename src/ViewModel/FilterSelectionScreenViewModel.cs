/*
 * Backs the screen for managing custom filters, exposing the editable filter items, the selected
 * item and the new, edit and delete commands. The constructor loads only editable filters from the
 * filter manager and hands itself to each command object. CanDelete checks the criteria library
 * file on disk to see whether any custom-filter criteria still refers to a filter, and sets a
 * message for the screen when it does. Save writes the current FilterItems list back through the
 * same filter manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using SPAInternal.Objects;
using System.IO;

namespace SPA.ViewModel
{
    public class FilterSelectionScreenViewModel : DependencyObject
    {
        public static readonly DependencyProperty FilterItemsProperty =
            DependencyProperty.Register("FilterItems", typeof(ObservableCollection<FilterItem>),
            typeof(FilterSelectionScreenViewModel), new UIPropertyMetadata(null));


        public ObservableCollection<FilterItem> FilterItems
        {
            get { return (ObservableCollection<FilterItem>)GetValue(FilterItemsProperty); }
            set { SetValue(FilterItemsProperty, value); }
        }

        public static readonly DependencyProperty SelectedFilterItemProperty =
            DependencyProperty.Register("SelectedFilterItem", typeof(FilterItem),
            typeof(FilterSelectionScreenViewModel), new UIPropertyMetadata(null));

        public FilterItem SelectedFilterItem
        {
            get { return (FilterItem)GetValue(SelectedFilterItemProperty); }
            set { SetValue(SelectedFilterItemProperty, value); }
        }

        /// <summary>
        /// Empty by default; CanDelete sets it, so the text shown reflects the last filter checked.
        /// </summary>
        public static readonly DependencyProperty CannotDeleteTextProperty =
            DependencyProperty.Register("CannotDeleteText", typeof(string),
            typeof(FilterSelectionScreenViewModel), new UIPropertyMetadata(""));

        public string CannotDeleteText
        {
            get { return (string)GetValue(CannotDeleteTextProperty); }
            set { SetValue(CannotDeleteTextProperty, value); }
        }

        public ICommand NewCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// One manager instance is used both for the initial load and for Save.
        /// </summary>
        private FilterItemManager filterItemManager = new FilterItemManager();

        public FilterSelectionScreenViewModel()
        {
            // Non-editable filters are left out here, so Save receives only what FilterItems
            // holds.
            FilterItems = filterItemManager.GetFilterItems().Where(f => f.Editable).ToObservableCollection();

            NewCommand = new NewFilterCommand(this);
            EditCommand = new EditFilterCommand(this);
            DeleteCommand = new DeleteFilterCommand(this);
        }

        public bool CanDelete(FilterItem filterItem)
        {            
            // Cleared first so an earlier "in use" message does not remain when this filter turns
            // out to be unused.
            CannotDeleteText = "";

            CriteriaFileManager fileManager = new CriteriaFileManager();
            // The library file is read again on every call, so the check uses its current contents
            // rather than a cached copy.
            var filePath = Path.Combine(Globals.AppDataPath, Globals.CriteriaLibraryFileName);
            var criteriaList = new List<Criteria>();
            fileManager.Open(ref criteriaList, filePath, false);

            bool isFilterUnused = true;
            foreach (Criteria crit in criteriaList)
            {
                // Only criteria scored from a custom filter can refer to one; both ID fields are
                // compared as strings against the filter's ID converted with ToString.
                if (crit.ScoringSource == ScoringSource.CustomFilter)
                {
                    if (!String.IsNullOrEmpty(crit.AllCustomFilterID))
                    {
                        if (crit.AllCustomFilterID == filterItem.ID.ToString())
                        {
                            isFilterUnused = false;
                        }
                    }
                    if (!String.IsNullOrEmpty(crit.CustomFilterID))
                    {
                        if (crit.CustomFilterID == filterItem.ID.ToString())
                        {
                            isFilterUnused = false;
                        }
                    }
                }
            }

            // The loop does not stop at the first match, but any single match is enough to block
            // the delete.
            if (!isFilterUnused)
            {
                CannotDeleteText = "* Filter in use";
            }

            return isFilterUnused;
        }

        public void Save()
        {
            filterItemManager.SaveFilterItems(FilterItems.ToList());
        }

    }
}
