/*
 * Holds the dialog, message box and input box view models and a window factory for a dialog host,
 * exposing them through virtual read-only properties backed by protected fields. The public
 * constructor builds its own DialogViewModel and stores the optional parts as given. The protected
 * one leaves every field null.
 */
using System;
using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    using BaseStyledWindow = Seldavex.MvvmTools.BaseStyledWindow;

    public class BaseDialogOwner : IDialogOwner
    {
        /// <summary>
        /// Always creates a fresh DialogViewModel; the message box, input box and window factory
        /// may stay null.
        /// </summary>
        public BaseDialogOwner(IMessageBoxViewModel messageBoxViewModel = null, IInputBoxViewModel inputBoxViewModel = null, Func<BaseStyledWindow> createWindow = null)
        {
            m_dialogViewModel = new DialogViewModel();
            m_messageBoxViewModel = messageBoxViewModel;
            m_inputBoxViewModel = inputBoxViewModel;
            m_createWindowFunc = createWindow;
        }

        /// <summary>
        /// Leaves every field null, for subclasses that fill them or override the virtual
        /// properties.
        /// </summary>
        protected BaseDialogOwner()
        { }

        protected DialogViewModel m_dialogViewModel;
        protected IMessageBoxViewModel m_messageBoxViewModel;
        protected IInputBoxViewModel m_inputBoxViewModel;
        protected Func<BaseStyledWindow> m_createWindowFunc;

        /// <summary>
        /// Each property reads its field on every access, so a subclass that reassigns a field
        /// later is seen by readers. Listeners are told only if it also calls OnPropertyChanged.
        /// </summary>
        public virtual DialogViewModel DialogViewModel => m_dialogViewModel;
        public virtual IMessageBoxViewModel MessageBoxViewModel => m_messageBoxViewModel;
        public virtual IInputBoxViewModel InputBoxViewModel => m_inputBoxViewModel;
        public virtual Func<BaseStyledWindow> CreateDialogWindow => m_createWindowFunc;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers this does nothing. When called from a property without an
            // argument, propertyName becomes that property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
