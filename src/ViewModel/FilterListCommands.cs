using System;
using System.Windows.Input;
using SPA.Windows;
using SPAInternal.Objects;

namespace SPA.ViewModel
{
    /// <summary>
    /// Opens the filter builder on a new filter and lists it when the builder is closed with OK.
    /// </summary>
    public class NewFilterCommand : ICommand
    {
        FilterSelectionScreenViewModel vm;

        public NewFilterCommand(FilterSelectionScreenViewModel vm)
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
            FilterBuilder builder = new FilterBuilder();
            if (builder.ShowDialog() == true)
            {
                vm.FilterItems.Add(builder.GetFilterItem());
                vm.SelectedFilterItem = builder.GetFilterItem();
            }
        }
    }

    /// <summary>
    /// Opens the filter builder on the selected filter and puts the edited filter in its place.
    /// </summary>
    public class EditFilterCommand : ICommand
    {
        FilterSelectionScreenViewModel vm;

        public EditFilterCommand(FilterSelectionScreenViewModel vm)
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
            FilterItem selected = vm.SelectedFilterItem;
            if (selected != null)
            {
                // The listed filter is edited, so one added or changed in this session and not
                // saved yet opens as shown.
                FilterBuilder builder = new FilterBuilder(selected);
                if (builder.ShowDialog() == true)
                {
                    vm.FilterItems[vm.FilterItems.IndexOf(selected)] = builder.GetFilterItem();
                    vm.SelectedFilterItem = builder.GetFilterItem();
                }
            }
        }
    }

    /// <summary>
    /// Removes the selected filter when no criterion uses it; CanDelete sets CannotDeleteText
    /// otherwise.
    /// </summary>
    public class DeleteFilterCommand : ICommand
    {
        FilterSelectionScreenViewModel vm;

        public DeleteFilterCommand(FilterSelectionScreenViewModel vm)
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
            FilterItem selected = vm.SelectedFilterItem;
            if (selected != null && vm.CanDelete(selected))
            {
                vm.FilterItems.Remove(selected);
            }
        }
    }
}
