/*
 * Drives a dialog's lifecycle and buttons from the view model side: a host binds IsShown, Buttons
 * and the commands, and the dialog opens and closes as IsShown changes. Button presses arrive
 * through ButtonCommand at Pressed, which either runs the button's own command or calls Close with
 * the button's type, and Escape and Return from HandleKeyDown reach Close the same way. Close asks
 * CanClose, lets TranslateButtonType remap the type, records it as Result and then runs the OnOK
 * or OnCancel hook before hiding. Opening resets Result to Undefined and runs OnInitDialog, which
 * can veto the opening; subclasses change behaviour by overriding these hooks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseDialogViewModel : BaseViewModel, IDialogViewModel
    {
        private bool m_isShown;
        private bool m_hideSeparator;
        protected string m_title;
        protected UIElement m_icon;
        protected ButtonType m_resultButton;
        protected bool m_disableSystemClose;

        /// <summary>
        /// Close consults this gate before anything else; returning false for a type leaves the
        /// dialog open and Result unchanged. The default accepts every type, and a null gate also
        /// accepts.
        /// </summary>
        protected Func<ButtonType, bool> m_canClose = button => true;
        /// <summary>
        /// Starts as a plain List holding one Close button, so buttons added to it through
        /// AddButton raise no change notifications by themselves; assign an ObservableCollection to
        /// Buttons, or call ButtonsUpdated, to refresh a bound view.
        /// </summary>
        protected IList<DialogButton> m_buttons = new List<DialogButton>(1) { new DialogButton(ButtonType.Close) };
        protected bool m_scrollOnOverflow = true;
        private object m_dataContext;
        protected HorizontalAlignment m_buttonAlignment = HorizontalAlignment.Center;

        public BaseDialogViewModel()
        {
            ButtonCommand = new GenericCommand<DialogButton>(Pressed);
            CloseCommand = new GenericCommand<DialogButton>(Close);
        }

        public BaseDialogViewModel(object dataContext, FrameworkElement view) : this()
        {
            m_dataContext = dataContext;
            m_view = view;
        }

        /// <summary>
        /// Wraps another view model: it becomes the DataContext, and its View, created on first
        /// access if needed, becomes this dialog's view.
        /// </summary>
        public BaseDialogViewModel(BaseViewModel viewModel) : this(viewModel, viewModel.View)
        {
        }

        public object DataContext
        {
            // Falls back to the dialog itself when no separate context was given, so dialog
            // content can bind straight to this view model.
            get { return m_dataContext ?? this; }
            set { SetProperty(value, ref m_dataContext); }
        }

        public string Title
        {
            get { return m_title; }
            set { SetProperty(value, ref m_title); }
        }

        public virtual void Update()
        {
            foreach (var b in m_buttons)
            {
                b.Update();
            }
        }

        public UIElement Icon
        {
            get { return m_icon; }
            set { SetProperty(value, ref m_icon); }
        }

        public bool DisableSystemClose
        {
            get { return m_disableSystemClose; }
            set { SetProperty(value, ref m_disableSystemClose); }
        }

        public bool ScrollOnOverflow
        {
            get { return m_scrollOnOverflow; }
            set { SetProperty(value, ref m_scrollOnOverflow); }
        }

        public HorizontalAlignment ButtonAlignment
        {
            get { return m_buttonAlignment; }
        }

        public bool HideSeparator
        {
            get => m_hideSeparator;
            set => SetProperty(value, ref m_hideSeparator);
        }

        public ICommand HelpCommand { get; set; }
        public ICommand ButtonCommand { get; }
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Returns true when the key was handled, and auto-repeated key events are reported as
        /// unhandled. Return goes straight to Close(OK) without looking at the OK button's
        /// IsEnabled, so CanClose and OnOK are the only checks on it.
        /// </summary>
        public virtual bool HandleKeyDown(Key key, bool repeat)
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            if (repeat)
            {
                return false;
            }
            switch (key)
            {
                case Key.Escape:
                    Close(ButtonType.Cancel);
                    return true;
                case Key.Return:
                    Close(ButtonType.OK);
                    return true;
                // F1 counts as handled only when a HelpCommand is set; otherwise it falls through
                // to return false.
                case Key.F1:
                    if (HelpCommand != null)
                    {
                        HelpCommand.Execute(null);
                        return true;
                    }
                    break;
            }
            return false;
        }

        public virtual bool HandleKeyUp(Key key)
        {
            return false;
        }

        public virtual bool IsShown
        {
            get { return m_isShown; }
            set
            {
                if (value != m_isShown)
                {
                    m_isShown = value;
                    if (m_isShown)
                    {
                        // Result is cleared on every opening so the button from a previous run
                        // does not carry over into this one.
                        m_resultButton = ButtonType.Undefined;
                        if (!OnInitDialog())
                        {
                            // A veto from OnInitDialog drops the flag back to false; the code
                            // below then calls Deactivate and still raises the notification, so a
                            // binding that pushed true reads back false.
                            m_isShown = false;
                        }
                    }

                    if (m_isShown)
                    {
                        Activate();
                    }
                    else
                    {
                        Deactivate();
                    }

                    OnPropertyChanged(nameof(IsShown));
                }
            }
        }

        public DialogButton AddButton(ButtonType type, Func<bool> isEnabled = null, Func<bool> isVisible = null)
        {
            var button = new DialogButton(type, isEnabled, isVisible);
            Buttons.Add(button);
            return button;
        }

        public DialogButton AddButton(ButtonType type, ICommand command, object commandParameter = null, Func<bool> isVisible = null)
        {
            var button = new DialogButton(type, command, commandParameter, isVisible);
            Buttons.Add(button);
            return button;
        }

        public IList<DialogButton> Buttons
        {
            get { return m_buttons; }

            set
            {
                if (value == m_buttons)
                {
                    return;
                }
                // Only ObservableCollection instances are watched; the handler moves from the old
                // collection to the new one, so the old list no longer triggers notifications.
                var old = m_buttons as ObservableCollection<DialogButton>;
                if (old != null)
                {
                    old.CollectionChanged -= OnButtonsCollectionChanged;
                }

                m_buttons = value;
                var value1 = m_buttons as ObservableCollection<DialogButton>;
                if (value1 != null)
                {
                    value1.CollectionChanged += OnButtonsCollectionChanged;
                }

                ButtonsUpdated();
            }
        }

        /// <summary>
        /// These filters run lazily on each enumeration, and a button with Stretch alignment
        /// appears in none of the three lists.
        /// </summary>
        public IEnumerable<DialogButton> LeftButtons
        {
            get { return m_buttons.Where(b => b.HorizontalAlignment == HorizontalAlignment.Left); }
        }

        public IEnumerable<DialogButton> RightButtons
        {
            get { return m_buttons.Where(b => b.HorizontalAlignment == HorizontalAlignment.Right); }
        }

        public IEnumerable<DialogButton> CenterButtons
        {
            get { return m_buttons.Where(b => b.HorizontalAlignment == HorizontalAlignment.Center); }
        }

        private void OnButtonsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ButtonsUpdated();
        }

        public void ButtonsUpdated()
        {
            OnPropertyChanged(nameof(Buttons));
            OnPropertyChanged(nameof(LeftButtons));
            OnPropertyChanged(nameof(CenterButtons));
            OnPropertyChanged(nameof(RightButtons));
        }

        public DialogButton GetButton(ButtonType type)
        {
            return m_buttons.FirstOrDefault(x => x.ButtonType == type);
        }

        public ButtonType Result => m_resultButton;

        /// <summary>
        /// A button with a command only runs that command, and only if CanExecute allows it,
        /// without closing the dialog; any other button closes with its own type. A null button
        /// throws ArgumentException.
        /// </summary>
        public virtual void Pressed(DialogButton button)
        {
            if (button == null)
            {
                throw new ArgumentException();
            }

            if (button.Command != null)
            {
                ExecuteCommand(button.Command, button.CommandParameter);
            }
            else
            {
                Close(button.ButtonType);
            }

        }

        protected virtual void ExecuteCommand(ICommand command, object parameter)
        {
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        protected virtual bool OnInitDialog()
        {
            return true;
        }

        protected virtual void Activate()
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// Hook for OK-type closes; returning false keeps the dialog open while Result still holds
        /// the pressed type.
        /// </summary>
        protected virtual bool OnOK()
        {
            return true;
        }

        protected virtual void OnCancel()
        {
        }

        public Func<ButtonType, bool> CanClose
        {
            get => m_canClose;
            set => m_canClose = value;
        }

        public void Close(bool Ok)
        {
            Close(Ok ? ButtonType.OK : ButtonType.Cancel);
        }

        protected virtual ButtonType TranslateButtonType(ButtonType buttonType)
        {
            return buttonType;
        }

        /// <summary>
        /// Example with default hooks: pressing Yes passes CanClose, Yes is not a cancel type so it
        /// counts as OK, Result becomes Yes, OnOK returns true and IsShown becomes false. Every
        /// type falls into one of the two branches, since IsOK is the negation of IsCancel.
        /// </summary>
        public virtual void Close(ButtonType buttonType = ButtonType.Close)
        {
            if (m_canClose == null || m_canClose(buttonType))
            {
                // The remapped type, not the one passed in, is what Result records and what picks
                // the OK or cancel path.
                buttonType = TranslateButtonType(buttonType);
                m_resultButton = buttonType;
                if (buttonType.IsOK())
                {
                    IsShown = !OnOK();
                }
                else if (buttonType.IsCancel())
                {
                    OnCancel();
                    IsShown = false;
                }
            }
        }
        public void Close(DialogButton button)
        {
            if (button == null)
            {
                throw new ArgumentException();
            }
            Close(button.ButtonType);
        }
    }
}
