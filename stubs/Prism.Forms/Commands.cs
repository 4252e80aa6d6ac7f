// Stand-in for Prism (Prism.Commands): DelegateCommand and DelegateCommand<T>, always executable.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;
        public DelegateCommand(Action executeMethod) { _execute = executeMethod; }
        /// <summary>
        /// Handlers are dropped and CanExecute is always true, unlike Prism, which takes a
        /// canExecute delegate and raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public void Execute() => _execute();
        bool ICommand.CanExecute(object parameter) => true;
        void ICommand.Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        public DelegateCommand(Action<T> executeMethod) { _execute = executeMethod; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public void Execute(T parameter) => _execute(parameter);
        bool ICommand.CanExecute(object parameter) => true;
        void ICommand.Execute(object parameter) => Execute((T)parameter);
    }
}
