using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Commands
{
    /// <summary>
    /// Runs a parameterless action. Its run check is asked again only when Update raises
    /// CanExecuteChanged, on the dispatcher of the thread that made the command.
    /// </summary>
    public class ManualCommand : IManualCommand
    {
        private readonly Action m_execute;
        private readonly Func<bool> m_canExecute;
        private readonly Dispatcher m_dispatcher;

        /// <summary>
        /// Without a run check the command may always run. Without a dispatcher, the one of the
        /// calling thread is used, if it has one.
        /// </summary>
        public ManualCommand(Action execute, Func<bool> canExecute = null, Dispatcher dispatcher = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
            m_dispatcher = dispatcher ?? Dispatcher.FromThread(Thread.CurrentThread);
        }

        /// <summary>
        /// The run check reads the bool property that the binding's path names on its source, and
        /// the command updates itself whenever the source reports that property changed.
        /// </summary>
        public ManualCommand(Action execute, Binding canExecuteBinding)
            : this(execute, () => ReadBool(canExecuteBinding.Source, canExecuteBinding.Path.Path))
        {
            var path = canExecuteBinding.Path.Path;
            if (canExecuteBinding.Source is INotifyPropertyChanged source)
            {
                source.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == path)
                        Update();
                };
            }
        }

        /// <summary>
        /// A source without such a property lets the command run.
        /// </summary>
        private static bool ReadBool(object source, string propertyName)
        {
            var property = source.GetType().GetProperty(propertyName);
            return (bool)(property?.GetValue(source) ?? true);
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute();
        }

        public void Execute(object parameter)
        {
            m_execute?.Invoke();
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
