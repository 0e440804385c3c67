/*
 * Adapts delegates to ICommand for WPF command binding, one variant passing the command parameter
 * as T and one ignoring it; both always report that they can execute.
 */
using System;
using System.Windows.Input;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> relayedAction;

        public RelayCommand(Action<T> relayedAction_)
        {
            relayedAction = relayedAction_;
        }

        public bool CanExecute(object parameter) { return true; }

        public event EventHandler CanExecuteChanged
        {
            // Subscribing is ignored because executability never changes; WPF command sources that
            // subscribe will never be notified.
            add    {}
            remove {}
        }

        /// <summary>
        /// Typed overload for direct calls from code, which skips the cast.
        /// </summary>
        public void Execute(T parameter) { relayedAction(parameter); }

        /// <summary>
        /// The cast throws InvalidCastException when the parameter is not a T, and
        /// NullReferenceException for a null parameter when T is a value type.
        /// </summary>
        public void Execute(object parameter) { this.Execute((T)parameter); }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action relayedAction;

        public RelayCommand(Action relayedAction_)
        {
            relayedAction = relayedAction_;
        }

        public bool CanExecute(object parameter)  { return true; }

        public event EventHandler CanExecuteChanged
        {
            add    {}
            remove {}
        }

        public void Execute(object parameter) { relayedAction(); }
    }
}
