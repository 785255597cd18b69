using System;
using System.Windows.Input;

namespace SPA.ViewModel
{
    /// <summary>
    /// Toggles the criterion given as parameter (a BindableSPACriteria).
    /// </summary>
    public class MissingAvailableCriteriaCheckedCommand : ICommand
    {
        MissingAvailableCriteriaViewModel vm;

        public MissingAvailableCriteriaCheckedCommand(MissingAvailableCriteriaViewModel vm)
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
            BindableSPACriteria criteria = parameter as BindableSPACriteria;
            if (criteria != null)
            {
                criteria.IsSelected = !criteria.IsSelected;
            }
        }
    }

    public class CheckAllAvailableCriteriaCommand : ICommand
    {
        MissingAvailableCriteriaViewModel vm;

        public CheckAllAvailableCriteriaCommand(MissingAvailableCriteriaViewModel vm)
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
            foreach (BindableSPACriteria criteria in vm.AvailableCriteria)
            {
                criteria.IsSelected = true;
            }
        }
    }

    public class UncheckAllAvailableCriteriaCommand : ICommand
    {
        MissingAvailableCriteriaViewModel vm;

        public UncheckAllAvailableCriteriaCommand(MissingAvailableCriteriaViewModel vm)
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
            foreach (BindableSPACriteria criteria in vm.AvailableCriteria)
            {
                criteria.IsSelected = false;
            }
        }
    }
}
