/*
 * Wraps delegates as a WPF-style command: CanExecute asks the optional predicate, and Execute runs
 * the action and then the completion delegate.
 */
using System;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.Command
{
    /// <summary>
    /// 执行委托的命令；执行后再调用完成委托
    /// </summary>
    public class Command : BaseObject, ICommand, System.Windows.Input.ICommand
    {
        private readonly DelegateCommand _execute;
        private readonly Func<bool> _canExecute;
        private readonly DelegateCommand _executeCompleted;

        public event EventHandler CanExecuteChanged;

        public Command(DelegateCommand execute, Func<bool> canExecute, DelegateCommand executeCompleted)
        {
            _execute = execute;
            _canExecute = canExecute;
            _executeCompleted = executeCompleted;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is ignored; with no predicate the command can always run.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // The parameter is passed as the single element of the params array; if the action
            // throws, the completion delegate does not run.
            _execute?.Invoke(parameter);
            _executeCompleted?.Invoke(parameter);
        }
    }
}
