/*
 * Wraps a delegate that takes a typed parameter as a WPF ICommand, with an optional predicate of
 * the same type. Both CanExecute and Execute cast the object parameter passed by the binding to T
 * before calling the delegates.
 */
using System;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// This is used to call button command with parameter
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public event EventHandler CanExecuteChanged;
         
        public RelayCommand(Action<T> execute) : this(execute, null) { }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // A null action throws here, so a command built this way always has something to run.
            _execute = execute ?? throw new ArgumentNullException("execute is null");
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast to T throws InvalidCastException when the parameter has another type; for a
            // value type T, a null parameter throws NullReferenceException.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            // The same cast applies, so the CommandParameter must hold a T.
            _execute((T)parameter);
        }
        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }


}
