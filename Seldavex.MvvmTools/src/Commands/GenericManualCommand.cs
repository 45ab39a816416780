using System;
using System.Threading;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// Runs an action that takes the command parameter as a T. Its run check is asked again only
    /// when Update raises CanExecuteChanged, on the dispatcher of the thread that made the command.
    /// </summary>
    public class GenericManualCommand<T> : IManualCommand
    {
        private readonly Action<T> m_execute;
        private readonly Func<T, bool> m_canExecute;
        private readonly Dispatcher m_dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

        /// <summary>
        /// Without a run check the command may always run.
        /// </summary>
        public GenericManualCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// When set, turns the command parameter (null too) into the command's value in place of
        /// the default conversion.
        /// </summary>
        public Func<object, T> Converter { get; set; }

        private T ToValue(object parameter) => Converter != null ? Converter(parameter) : CommandParameter.To<T>(parameter);

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute(ToValue(parameter));
        }

        public void Execute(object parameter)
        {
            m_execute?.Invoke(ToValue(parameter));
        }

        public void Update()
        {
            if (m_dispatcher != null && !m_dispatcher.CheckAccess())
            {
                m_dispatcher.Invoke(DispatcherPriority.Send, new Action(Update));
                return;
            }

            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
