/*
 * Three commands edit a FieldMapperViewModel's list of field maps: one adds a pair built from the
 * two selected field names, one removes the selected map, and one rewrites the selected map with
 * the current selections. Each command keeps the view model passed to its constructor and reads
 * its selection properties at the moment Execute runs. Add and Change ask vm.CanMap first; when it
 * returns a non-empty message, they raise vm.ErrorEvent and leave the list untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using FieldCommon;
using SPAInternal.Objects;

namespace SPA.ViewModel
{
    public class AddFieldMapCommand : ICommand
    {
        FieldMapperViewModel vm;

        public AddFieldMapCommand(FieldMapperViewModel vm)
        {
            this.vm = vm;
        }

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested, so WPF re-polls CanExecute when input
        /// changes. Since CanExecute always returns true, the command stays enabled and Execute
        /// does its own checks.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // Both selections must be non-empty; otherwise Execute does nothing and raises no
            // error.
            if (!String.IsNullOrEmpty(vm.SelectedField) && !String.IsNullOrEmpty(vm.SelectedMappedField))
            {
                // The false flag is what separates adding from changing in the call to CanMap; a
                // null or empty result means the pair may be mapped.
                string message = vm.CanMap(vm.SelectedField, vm.SelectedMappedField, false);
                if (!String.IsNullOrEmpty(message))
                {
                    vm.ErrorEvent(this, new ErrorEventArgs() { ErrorMessage = message });
                    return;            
                }
                // The new map is appended to FieldMapItems; nothing here refreshes the field lists
                // as Change does.
                FieldMap fieldMap = new FieldMap { FieldName = vm.SelectedField, MappedField = vm.SelectedMappedField };
                vm.FieldMapItems.Add(fieldMap);
            
            }
        }

        #endregion
    }

    public class RemoveFieldMapCommand : ICommand
    {
        FieldMapperViewModel vm;

        public RemoveFieldMapCommand(FieldMapperViewModel vm)
        {
            this.vm = vm;
        }

        #region ICommand Members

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
            // With no selected map, removal is a silent no-op.
            if (vm.SelectedFieldMap != null)
            {
                vm.FieldMapItems.Remove(vm.SelectedFieldMap);
            }
        }

        #endregion
    }

    public class ChangeFieldMapCommand : ICommand
    {
        FieldMapperViewModel vm;

        public ChangeFieldMapCommand(FieldMapperViewModel vm)
        {
            this.vm = vm;
        }

        #region ICommand Members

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
            if (vm.SelectedFieldMap != null)
            {
                // Passing true tells CanMap this is a change to the selected map, not a new one;
                // only the selected map is checked for null here, and the field selections go
                // straight to CanMap.
                string message = vm.CanMap(vm.SelectedField, vm.SelectedMappedField, true);
                if (!String.IsNullOrEmpty(message))
                {
                    vm.ErrorEvent(this, new ErrorEventArgs() { ErrorMessage = message });
                    return;
                }
                // The selected FieldMap is changed in place rather than replaced, so it keeps its
                // position in FieldMapItems.
                vm.SelectedFieldMap.FieldName = vm.SelectedField;
                vm.SelectedFieldMap.MappedField = vm.SelectedMappedField;
                // Runs after both fields are written, so the view model sees the updated pair when
                // it resyncs the selections and the field list.
                vm.UpdateSelectedFields();
                vm.RefreshFieldList();
            }
        }

        #endregion
    }

}
