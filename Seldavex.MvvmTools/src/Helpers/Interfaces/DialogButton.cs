/*
 * DialogButton is the bindable description of one dialog button: its type, label, icon, layout and
 * enabled or visible state. That state comes from fixed values, from predicates re-evaluated by
 * Update, or from an attached command's CanExecute. Any property change other than IsEnabled or
 * IsVisible triggers Update, so changing a label also refreshes the state. BaseStyledWindow is a
 * WPF window base with styling properties and static helpers that find an open window of a given
 * type among the application's windows or create one.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public class DialogButton : PropertyChangeHelper, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly ButtonType m_buttonType;
        private bool m_isEnabled;
        private bool m_isVisible;
        private readonly Func<bool> m_fIsEnabled;
        private readonly Func<bool> m_fIsVisible;
        private string m_label;
        private UIElement m_icon;
        private readonly ICommand m_command;
        private readonly object m_commandParam;
        private HorizontalAlignment m_horizontalAlignment = HorizontalAlignment.Center;
        private double m_minWidth = DefaultMinWidth;
        private Thickness m_borderThickness = new Thickness(1);

        private const double DefaultMinWidth = 100;
        private const double SmallMinWidth = 60;
        private double? m_iconHeight = null;
        private string m_toolTip;
        private bool m_focusable = true;

        /// <summary>
        /// The other constructors chain here, so every button starts enabled and visible before
        /// they adjust it.
        /// </summary>
        public DialogButton(ButtonType buttonType, string label)
        {
            m_buttonType = buttonType;
            m_isEnabled = true;
            m_isVisible = true;
            m_label = label;
        }

        /// <summary>
        /// The label comes from the enum's localized text, except for types with an integer value
        /// of 42 or more, which get a null label the caller must set.
        /// </summary>
        public DialogButton(ButtonType buttonType)
            : this(buttonType, (int)buttonType >= 42 ? null : (string)EnumLocalizationConverter.Convert(buttonType, null))
        {
        }

        public DialogButton(ButtonType buttonType, bool isEnabled, bool isVisible = true)
            : this(buttonType)
        {
            m_isEnabled = isEnabled;
            m_isVisible = isVisible;
        }

        /// <summary>
        /// Predicates are evaluated once here and again on each Update; a null predicate means
        /// always enabled or always visible.
        /// </summary>
        public DialogButton(ButtonType buttonType, Func<bool> isEnabled, Func<bool> isVisible = null)
            : this(buttonType)
        {
            m_fIsEnabled = isEnabled;
            m_fIsVisible = isVisible;
            m_isEnabled = isEnabled == null || isEnabled();
            m_isVisible = isVisible == null || isVisible();
        }

        /// <summary>
        /// Enabled state follows the command: it is read now and again on each CanExecuteChanged.
        /// The subscription keeps this button reachable for as long as the command is.
        /// </summary>
        public DialogButton(ButtonType buttonType, ICommand command, object commandParam = null, Func<bool> isVisible = null)
            : this(buttonType)
        {
            m_command = command;
            m_commandParam = commandParam;
            m_fIsVisible = isVisible;
            m_isVisible = isVisible == null || isVisible();
            IsEnabled = m_command.CanExecute(m_commandParam);
            m_command.CanExecuteChanged += (s, e) => IsEnabled = m_command.CanExecute(m_commandParam);
        }

        public ICommand Command
        {
            get { return m_command; }
        }

        public object CommandParameter
        {
            get { return m_commandParam; }
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                SetProperty(value, ref m_isEnabled, nameof(IsEnabled));
            }
        }

        public bool IsVisible
        {
            get { return m_isVisible; }

            set
            {
                // Visibility is derived from IsVisible, so its change is announced only when
                // IsVisible really changes.
                if (SetProperty(value, ref m_isVisible))
                {
                    OnPropertyChanged("Visibility");
                }
            }
        }

        public Visibility Visibility
        {
            get { return m_isVisible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string Label
        {
            get { return m_label; }
            set { SetProperty(value, ref m_label); }
        }

        public UIElement Icon
        {
            get { return m_icon; }
            set { SetProperty(value, ref m_icon); }
        }

        public string ToolTip
        {
            get => m_toolTip;
            set => SetProperty(value, ref m_toolTip);
        }

        public ButtonType ButtonType
        {
            get { return m_buttonType; }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return m_horizontalAlignment; }

            set
            {
                SetProperty(value, ref m_horizontalAlignment);
            }
        }

        /// <summary>
        /// Write-only switch: assigning either true or false sets MinWidth to 60, and only setting
        /// MinWidth brings back 100.
        /// </summary>
        public bool Small
        {
            set { MinWidth = SmallMinWidth; }
        }

        public double MinWidth
        {
            get => m_minWidth;

            set => SetProperty(value, ref m_minWidth);
        }

        public Thickness BorderThickness
        {
            get => m_borderThickness;

            set => SetProperty(value, ref m_borderThickness);
        }

        public double? IconHeight
        {
            get => m_iconHeight;
            set => SetProperty(value, ref m_iconHeight);
        }

        public bool Focusable
        {
            get => m_focusable;
            set => SetProperty(value, ref m_focusable);
        }

        public void Update()
        {
            Update(null);
        }

        /// <summary>
        /// The command's CanExecute result overrides the enabled predicate because it runs after
        /// it. A non-null parameter replaces the stored command parameter for this check only.
        /// </summary>
        public void Update(object parameter)
        {
            if (m_fIsEnabled != null)
            {
                IsEnabled = m_fIsEnabled();
            }

            if (m_command != null)
            {
                IsEnabled = m_command.CanExecute(parameter ?? m_commandParam);
            }

            if (m_fIsVisible != null)
            {
                IsVisible = m_fIsVisible();
            }
        }

        /// <summary>
        /// Update itself sets IsEnabled and IsVisible, so excluding them keeps its own changes from
        /// running it again. Every other change, including Visibility and Label, runs Update.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(IsEnabled) && propertyName != nameof(IsVisible))
            {
                Update();
            }
        }
    }

    /// <summary>
    /// Window base exposing an icon element, a help command and a NoClose flag as overridable
    /// properties; WindowStyleEx forwards to WindowStyle.
    /// </summary>
    public class BaseStyledWindow : Window, IStyledWindowFrame
    {
        public virtual FrameworkElement XamlIcon { get; set; }
        public virtual ICommand HelpCommand { get; set; }
        public virtual WindowStyle WindowStyleEx
        {
            get { return WindowStyle; }
            set { WindowStyle = value; }
        }

        public virtual bool NoClose { get; set; }

        /// <summary>
        /// Returns the first open window of type T, or a new one that the caller still has to show.
        /// </summary>
        public static T GetOrCreateWindow<T>() where T : Window, new()
        {
            foreach (var w in Application.Current.Windows)
            {
                if (w is T)
                {
                    return w as T; // if a window of this type is already open, return it
                }
            }

            return new T(); // just make a new one if there is not one open already
        }

        /// <summary>
        /// Looks only at the first open window of type T. If its DataContext has the exact runtime
        /// type of one of the parameters, that parameter becomes the new DataContext and the window
        /// is reused. Otherwise the window is closed and a new T is built from the parameters,
        /// which needs a constructor matching them.
        /// </summary>
        public static T GetOrCreateWindow<T>(params object[] parameters) where T : Window, new()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w is T)
                {
                    foreach (var parameter in parameters)
                    {
                        // If the window's datacontext has the parameter's type, reuse the window with the parameter
                        if (w.DataContext?.GetType() == parameter.GetType())
                        {
                            // Clearing first makes bindings refresh even when the same object is
                            // assigned again.
                            w.DataContext = null;
                            w.DataContext = parameter;
                            w.UpdateLayout();
                            return w as T;
                        }
                    }

                    w.Close();
                    break;
                }
            }

            var wt = typeof(T);
            return Activator.CreateInstance(wt, parameters) as T;
        }

        /// <summary>
        /// Like GetOrCreateWindow, but returns null when no window of type T is open.
        /// </summary>
        public static T GetWindow<T>() where T : Window
        {
            foreach (var w in Application.Current.Windows)
            {
                if (w is T)
                {
                    return w as T; // if a window of this type is already open, return it
                }
            }
            return null;
        }
    }
}
