/*
 * Adapts delegates to ICommand: Execute forwards the parameter to the required action, and
 * CanExecute is true when no predicate was given, otherwise the predicate's result.
 */
using System.Windows.Input;
using System;
using Autodesk.Revit.UI;

namespace RenteRen.Libs
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers attach to CommandManager.RequerySuggested, so WPF decides when CanExecute is
        /// asked again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
