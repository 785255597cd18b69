/*
 * Appends a new filter row to the view model's list, built from its current field name, and/or
 * choice, comparison operator and value. It then clears those inputs so the next row starts fresh.
 * The command keeps the view model given to its constructor and reads and writes its properties
 * directly. CanExecute always returns true, so the command is always enabled, and Execute does
 * nothing while no field name is chosen.
 */
using System;
using System.Windows.Input;
using SPAInternal.Objects;
namespace SPA.ViewModel
{
    public class AddFilterCommand : ICommand
    {
        FilterBuilderViewModel vm;

        public AddFilterCommand(FilterBuilderViewModel vm)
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

            //add a filter
            if (!String.IsNullOrEmpty(vm.SelectedTaskFieldName))
            {
                FilterItemDetails filterItemDetails=new FilterItemDetails();

                if (vm.SelectedAndOrItem == null)
                {
                    // A missing and/or choice defaults to the first entry, so AndOrItems must hold
                    // at least one item or this line throws.
                    vm.SelectedAndOrItem = vm.AndOrItems[0];
                }

                filterItemDetails.AndOr = vm.SelectedAndOrItem;
                filterItemDetails.FieldName = vm.SelectedTaskFieldName;
                filterItemDetails.Operator = vm.SelectedComparisonOperator;
                filterItemDetails.Value = vm.ComparisonValue;


                vm.FilterItemDetails.Add(filterItemDetails);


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
