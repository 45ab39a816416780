using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// Runs an action that takes the command parameter as a T; it may always run.
    /// </summary>
    public class GenericCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public GenericCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            m_execute?.Invoke(CommandParameter.To<T>(parameter));
        }
    }
}
