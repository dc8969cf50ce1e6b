// Stand-in for Prism.Commands.DelegateCommand and DelegateCommand<T> from Prism.Core (not served by
// the registry). The program passes no canExecute, so both commands can always execute.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command that runs an action and ignores the parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : base(_ => executeMethod())
        {
            ArgumentNullException.ThrowIfNull(executeMethod);
        }
    }

    /// <summary>
    /// A command that runs an action with the parameter the view passes, cast to T.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        // Never raised: CanExecute is always true.
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            executeMethod(parameter == null ? default : (T)parameter);
        }
    }
}
