/*
 * Two ICommand adapters that call a supplied action on Execute. RelayCommand also asks a supplied
 * predicate, while RelayExeCommand is always executable. Both forward CanExecuteChanged
 * subscriptions to CommandManager.RequerySuggested, so WPF decides when commands are re-queried.
 */
using System;
using System.Windows.Input;

namespace OMSGateway.View.ViewModel
{
    public class RelayCommand : ICommand
    {
        public RelayCommand(Action<object> execteMethod, Func<object, bool> canexecuteMethod)
        {
            _ExecteMethod = execteMethod;
            _CanExecuteMethod = canexecuteMethod;
        }

        private Action<object> _ExecteMethod;
        private Func<object, bool> _CanExecuteMethod;

        public bool CanExecute(object parameter)
        {
            // A null predicate leaves the command permanently disabled rather than throwing.
            return _CanExecuteMethod != null && _CanExecuteMethod(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _ExecteMethod(parameter);
        }
    }

    public class RelayExeCommand : ICommand
    {
        public RelayExeCommand(Action<object> execteMethod)
        {
            _ExecteMethod = execteMethod;
        }

        private Action<object> _ExecteMethod;

        public bool CanExecute(object parameter)
        {
            // Ignores the parameter; the command is never disabled.
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _ExecteMethod(parameter);
        }
    }
}
