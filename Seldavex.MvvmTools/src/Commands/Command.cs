/*
 * Wraps delegates into a WPF command that can be enabled by a predicate or by a property read by
 * reflection from a binding's source. CanExecute checks the binding first, then the parameter
 * predicate, then the parameterless one. When none of them is set, the command is enabled. Update
 * asks the CommandManager to query commands again, and its RequerySuggested event backs
 * CanExecuteChanged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    public class Command : IManualCommand
    {
        /// <summary>
        /// Each constructor ends in one of the two single-delegate constructors, so it sets exactly
        /// one of these two execute fields.
        /// </summary>
        private readonly Action<object> m_executeAction;
        private readonly Action m_executeActionNoParams;
        private readonly Func<object, bool> m_canExecute;
        private readonly Func<bool> m_canExecuteNoParams;

        #region Constructors

        public Command(Action<object> executeAction)
        {
            m_executeAction = executeAction;
        }

        public Command(Action executeAction)
        {
            m_executeActionNoParams = executeAction;
        }

        public Command(Action executeAction, Func<bool> canExecute) : this(executeAction)
        {
            this.m_canExecuteNoParams = canExecute;
        }

        public Command(Action<object> executeAction, Func<object, bool> canExecute) : this(executeAction)
        {
            this.m_canExecute = canExecute;
        }

        public Command(Action<object> executeAction, Func<bool> canExecute) : this(executeAction)
        {
            this.m_canExecuteNoParams = canExecute;
        }

        public Command(Action executeAction, Binding canExecuteBinding) : this(executeAction)
        {
            SetBinding(canExecuteBinding);
        }

        public Command(Action<object> executeAction, Binding canExecuteBinding) : this(executeAction)
        {
            SetBinding(canExecuteBinding);
        }

        private void SetBinding(Binding canExecuteBinding)
        {
            m_canExecuteBinding = canExecuteBinding;
        }

        #endregion Constructors

        #region ICommand Members

        /// <summary>
        /// The binding is never attached by WPF: each call uses only its Source and Path.Path to
        /// look up a public property by name. For example, Path "IsReady" with IsReady false gives
        /// false, and a path that names no property gives true.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (m_canExecuteBinding != null)
            {
                var prop = ((m_canExecuteBinding).Source).GetType().GetProperty((m_canExecuteBinding).Path.Path);
                return (bool) (prop?.GetValue((m_canExecuteBinding).Source) ?? true);
            }
            if (m_canExecute != null)
            {
                return m_canExecute(parameter);
            }
            return m_canExecuteNoParams == null || m_canExecuteNoParams();
        }

        /// <summary>
        /// This overload skips the parameter predicate, so a command built with a Func&lt;object,
        /// bool&gt; returns true here unless a binding is set.
        /// </summary>
        public bool CanExecute()
        {
            if (m_canExecuteBinding != null)
            {
                var prop = ((m_canExecuteBinding).Source).GetType().GetProperty((m_canExecuteBinding).Path.Path);
                return (bool)(prop?.GetValue((m_canExecuteBinding).Source) ?? true);
            }
            return m_canExecuteNoParams == null || m_canExecuteNoParams();
        }

        /// <summary>
        /// When the parameterless action is set it runs and the parameter is dropped. Otherwise the
        /// parameter action receives the argument.
        /// </summary>
        public void Execute(object parameter)
        {
            if (m_executeActionNoParams != null)
            {
                m_executeActionNoParams();
                return;
            }
            m_executeAction?.Invoke(parameter);
        }

        public void Update()
        {
            // Calls from another thread are sent to the application dispatcher's thread. With no
            // Application, the requery runs on the calling thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && dispatcher.Thread != Thread.CurrentThread)
            {
                dispatcher.Invoke(Update);
                return;
            }
            
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnCanExecutePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == m_canExecuteBinding.Path.Path)
            {
                Update();
            }
        }

        /// <summary>
        /// Handlers go straight to CommandManager.RequerySuggested, so they fire on every requery,
        /// not only on this command's Update.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion ICommand Members

        /// <summary>
        /// Set only by the Binding constructors. When it is non-null, both predicates are ignored.
        /// </summary>
        private Binding m_canExecuteBinding;
    }
}
