/*
 * Supplies the binding plumbing: RelayCommand runs whatever delegates its owner assigns and
 * forwards CanExecuteChanged to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
 * its own. PostHandler and ValueArgs carry one typed value with an event.
 */
using System;
using System.Windows.Input;

namespace Utility
{
    /// <summary>
    /// A command whose actions are set by its owner; without CanExecuteAction it can always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        public Predicate<object> CanExecuteAction { get; set; }
        public Action<object> ExecuteAction { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteAction == null || CanExecuteAction(parameter);
        }

        public void Execute(object parameter)
        {
            // Without ExecuteAction, running the command does nothing.
            if (ExecuteAction != null) ExecuteAction(parameter);
        }
    }

    public delegate void PostHandler<T>(object sender, T value);

    public class ValueArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public ValueArgs(T value)
        {
            Value = value;
        }
    }
}
