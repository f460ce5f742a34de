using System;
using System.Windows.Input;

namespace lanlaLia.Common
{
    /// <summary>
    /// ICommand that forwards to delegates. A null canExecute leaves the command always enabled.
    /// </summary>
    public class CommandBase : ICommand
    {
        /// <summary>
        /// Command
        /// </summary>
        private readonly Action<object> _command;
        /// <summary>
        /// CanExecute
        /// </summary>
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBase"/> class. 
        /// </summary>
        /// <param name="command"> Class implementing the command. </param>
        /// <param name="canExecute"> Can Execute </param>
        /// <exception cref="ArgumentNullException"> Throw when command is null. </exception>
        public CommandBase(Action<object> command, Func<object, bool> canExecute = null)
        {
            if (command is null)
                throw new ArgumentNullException(nameof(command));

            _canExecute = canExecute;
            _command = command;
        }

        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="parameter"> Parameter </param>
        public void Execute(object parameter)
        {
            _command(parameter);
        }

        /// <summary>
        /// Determine if it's a usable command
        /// </summary>
        /// <param name="parameter"> Parameter </param>
        /// <returns> Whether a command can be executed or not </returns>
        public bool CanExecute(object parameter)
        {
            if (_canExecute is null)
                return true;
            return _canExecute(parameter);
        }

        /// <summary>
        /// CanExecute include Event
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Hooking RequerySuggested lets WPF re-evaluate CanExecute on its own triggers, so
            // this class has no method to raise the event. Call
            // CommandManager.InvalidateRequerySuggested to force a check.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
