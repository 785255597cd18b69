using System;
using System.Windows.Input;
using SPAInternal.Objects;
namespace SPA.ViewModel
{
    /// <summary>
    /// Removes the selected condition from the filter list, then clears the inputs. Does nothing
    /// when no condition is selected.
    /// </summary>
    public class RemoveFilterCommand : ICommand
    {
        FilterBuilderViewModel vm;

        public RemoveFilterCommand(FilterBuilderViewModel vm)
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
            if (vm.SelectedFilterItemDetails != null)
            {
                vm.FilterItemDetails.Remove(vm.SelectedFilterItemDetails);

                vm.SelectedAndOrItem = vm.AndOrItems[0];
                vm.SelectedComparisonOperator = vm.ComparisonOperators[0];
                vm.SelectedFilterItemDetails = null;
                vm.SelectedTaskFieldName = "";
                vm.ComparisonValue = "";
            }
        }
    }
}
