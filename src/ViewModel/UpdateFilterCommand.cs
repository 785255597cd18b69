/*
 * Rewrites the selected filter row in place from the view model's current inputs, then clears the
 * inputs and the selection. It acts only when a field name is chosen and a row is selected. It
 * returns without changes when the selected row is no longer in the list.
 */
using System;
using System.Windows.Input;
using SPAInternal.Objects;
namespace SPA.ViewModel
{
    public class UpdateFilterCommand : ICommand
    {

        FilterBuilderViewModel vm;

        public UpdateFilterCommand(FilterBuilderViewModel vm)
        {
            this.vm = vm;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            //update a filter
            if (!String.IsNullOrEmpty(vm.SelectedTaskFieldName) && vm.SelectedFilterItemDetails != null)
            {
                FilterItemDetails filterItemDetails = vm.SelectedFilterItemDetails;
                int index = vm.FilterItemDetails.IndexOf(filterItemDetails);
                if (index < 0)
                {
                    // Leaving here keeps the remove and insert below from being applied to a row
                    // that is not in the list.
                    return;
                }
                // Removing the row and re-inserting it at the saved index keeps its position. For
                // example, a row at index 2 comes back at index 2, while the list still records a
                // change.
                vm.FilterItemDetails.Remove(filterItemDetails);


                // Unlike adding, a null and/or choice is copied as it is rather than being
                // defaulted to the first item.
                filterItemDetails.AndOr = vm.SelectedAndOrItem;
                filterItemDetails.FieldName = vm.SelectedTaskFieldName;
                filterItemDetails.Operator = vm.SelectedComparisonOperator;
                filterItemDetails.Value = vm.ComparisonValue;

                vm.FilterItemDetails.Insert(index, filterItemDetails);

                //Reset
                vm.SelectedAndOrItem = vm.AndOrItems[0];
                vm.SelectedComparisonOperator = vm.ComparisonOperators[0];
                vm.SelectedFilterItemDetails = null;
                vm.SelectedTaskFieldName = "";
                vm.ComparisonValue = "";
            }
        }

      
    }
}
