/*
 * Wraps a parameterless delegate as a WPF ICommand, with an optional predicate deciding whether it
 * may run. Execute ignores the command parameter and calls the stored action.
 */
using System;
using System.Windows;
using System.Windows.Input;
namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private object v;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Action execute) : this(execute, null) { }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A null action is rejected here, so Execute never calls a null delegate for commands
            // built through this constructor.
            _execute = execute ?? throw new ArgumentNullException("execute is null");
            _canExecute = canExecute;
        }
        public RelayCommand(object v)
        {
            this.v = v;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();

        }
        protected virtual void OnCanExecuteChanged()
        {
            // Subclasses call this to make bound controls query CanExecute again.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }


}
