using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;
using OwnerFactory = Seldavex.MvvmTools.Interfaces.IDialogOwner;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Shows a program's dialogs, message boxes and tool windows: a dialog in a window made by the
    /// program's dialog owner (with the dialog's buttons under its view), a tool window as the type
    /// its view model names, with the view model as its data context.
    /// </summary>
    public class DialogHelper : IDialogHelper
    {
        private readonly OwnerFactory m_dialogOwner;
        private readonly Stack<IViewModel> m_views = new Stack<IViewModel>();
        private readonly Dictionary<IWindowViewModel, Window> m_windows = new Dictionary<IWindowViewModel, Window>();
        private readonly List<IDialogViewModel> m_dialogs = new List<IDialogViewModel>();
        private int m_messageBoxCount;

        public DialogHelper(IViewModel rootViewModel, OwnerFactory dialogOwner, bool isWindowed = true)
        {
            RootViewModel = rootViewModel;
            m_dialogOwner = dialogOwner;
            IsWindowed = isWindowed;
        }

        public bool IsWindowed { get; }

        public IViewModel RootViewModel { get; }

        public IDialogOwner DialogOwner => m_dialogOwner as IDialogOwner;

        public event WindowShownDelegate WindowShown;

        public event Action<bool> IsShowingDialogOrMessageBoxChanged;

        public bool IsDialogOrMessageBoxShown => m_dialogs.Count > 0 || IsMessageBoxShown;

        public bool IsMessageBoxShown => m_messageBoxCount > 0;

        #region Views

        public void PushView(IViewModel view, bool windowed = false) => m_views.Push(view);

        public void PopView(IViewModel view = null)
        {
            if (m_views.Count > 0 && (view == null || m_views.Peek() == view))
            {
                m_views.Pop();
            }
        }

        #endregion

        #region Dialogs

        public ButtonType ShowDialog(IDialogViewModel viewModel) => ShowDialogWindow(viewModel);

        public ButtonType ShowEmbeddedDialog(IDialogViewModel viewModel, bool modal = true) => ShowDialogWindow(viewModel, modal: modal);

        public ButtonType ShowDialog(FrameworkElement view)
        {
            var viewModel = new BaseDialogViewModel(view.DataContext, view);
            return ShowDialogWindow(viewModel);
        }

        /// <summary>
        /// Shows the dialog until it closes (or the time runs out) and answers the button that
        /// closed it.
        /// </summary>
        public ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true, bool topmost = false, StructRef<Rect> outRect = null)
        {
            viewModel.IsShown = true;
            if (!viewModel.IsShown)
            {
                return viewModel.Result;
            }

            var window = (Window)m_dialogOwner?.CreateDialogWindow() ?? new Window { SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize };
            window.Title = viewModel.Title;
            window.Topmost = topmost;
            window.Content = CreateDialogContent(viewModel);
            window.DataContext = (viewModel as BaseDialogViewModel)?.DataContext ?? viewModel;
            window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (rect.HasValue)
            {
                SetPosition(window, rect.Value);
            }
            else
            {
                window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }

            void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IDialogViewModel.IsShown) && !viewModel.IsShown && window.IsVisible)
                {
                    window.Close();
                }
            }

            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            window.Closing += (s, e) =>
            {
                if (viewModel.IsShown && viewModel.DisableSystemClose)
                {
                    e.Cancel = true;
                }
            };
            window.Closed += (s, e) =>
            {
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                if (outRect != null)
                {
                    outRect.Value = GetPosition(window);
                }
                if (viewModel.IsShown)
                {
                    viewModel.Close(ButtonType.Close);
                }
                SetDialogShown(viewModel, false);
            };
            window.PreviewKeyDown += (s, e) => e.Handled = viewModel.HandleKeyDown(e.Key, e.IsRepeat);

            DispatcherTimer timer = null;
            if (timespan.HasValue)
            {
                timer = new DispatcherTimer { Interval = timespan.Value };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    viewModel.Close(ButtonType.Cancel);
                };
                timer.Start();
            }

            SetDialogShown(viewModel, true);
            if (modal)
            {
                window.ShowDialog();
                timer?.Stop();
            }
            else
            {
                window.Show();
            }
            return viewModel.Result;
        }

        /// <summary>
        /// The dialog's view above its buttons.
        /// </summary>
        private static FrameworkElement CreateDialogContent(IDialogViewModel viewModel)
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8) };
            var buttonCommand = (viewModel as BaseDialogViewModel)?.ButtonCommand;
            foreach (var dialogButton in viewModel.Buttons ?? Enumerable.Empty<DialogButton>())
            {
                var button = new Button
                {
                    Content = dialogButton.Label ?? dialogButton.ButtonType.ToString(),
                    MinWidth = 80,
                    Margin = new Thickness(4, 0, 0, 0),
                    Command = buttonCommand ?? new RelayButtonCommand(() => viewModel.Close(dialogButton.ButtonType)),
                    CommandParameter = dialogButton,
                    IsEnabled = dialogButton.IsEnabled,
                    Visibility = dialogButton.Visibility,
                };
                buttons.Children.Add(button);
            }

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            if (viewModel.View != null)
            {
                panel.Children.Add(viewModel.View);
            }
            return panel;
        }

        private void SetDialogShown(IDialogViewModel viewModel, bool shown)
        {
            var wasShown = IsDialogOrMessageBoxShown;
            if (shown)
            {
                m_dialogs.Add(viewModel);
            }
            else
            {
                m_dialogs.Remove(viewModel);
            }
            if (wasShown != IsDialogOrMessageBoxShown)
            {
                IsShowingDialogOrMessageBoxChanged?.Invoke(IsDialogOrMessageBoxShown);
            }
        }

        /// <summary>
        /// Closes the dialog with the button pressed.
        /// </summary>
        private class RelayButtonCommand : ICommand
        {
            private readonly Action m_execute;
            public RelayButtonCommand(Action execute) => m_execute = execute;
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => m_execute();
        }

        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null)
        {
            var viewModel = new BaseDialogViewModel(null, new TextBlock { Text = text, Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap, MaxWidth = 600 })
            {
                Title = title,
                Icon = icon,
                Buttons = buttons,
            };
            return ShowDialogWindow(viewModel);
        }

        public bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null, UIElement icon = null)
        {
            var textBox = new TextBox { Text = text ?? string.Empty, MinWidth = 250 };
            var panel = new StackPanel { Margin = new Thickness(16) };
            if (!string.IsNullOrEmpty(textTitle))
            {
                panel.Children.Add(new TextBlock { Text = textTitle });
            }
            panel.Children.Add(textBox);
            var viewModel = new BaseDialogViewModel(null, panel)
            {
                Title = title,
                Icon = icon,
                Buttons = new List<DialogButton> { new DialogButton(ButtonType.OK), new DialogButton(ButtonType.Cancel) },
            };
            while (ShowDialogWindow(viewModel).IsOK())
            {
                if (validator == null || validator(textBox.Text))
                {
                    text = textBox.Text;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Message boxes

        public MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(() => ShowMessageBox(title, text, messageBoxButton, icon));
            }

            var wasShown = IsDialogOrMessageBoxShown;
            m_messageBoxCount++;
            if (!wasShown)
            {
                IsShowingDialogOrMessageBoxChanged?.Invoke(true);
            }
            try
            {
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                return owner != null ? MessageBox.Show(owner, text, title ?? string.Empty, messageBoxButton) : MessageBox.Show(text, title ?? string.Empty, messageBoxButton);
            }
            finally
            {
                m_messageBoxCount--;
                if (!IsDialogOrMessageBoxShown)
                {
                    IsShowingDialogOrMessageBoxChanged?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Standard message boxes cannot close themselves: the timeout is not applied.
        /// </summary>
        public MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null, TimeSpan? timeout = null) =>
            ShowMessageBox(title, text, messageBoxButton, icon);

        public MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null) =>
            ShowMessageBox(title, text, messageBoxButton, icon);

        public MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null) =>
            ShowMessageBox(title, text, messageBoxButton, icon);

        #endregion

        #region Windows

        public void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null)
        {
            var window = GetOrCreateWindow(viewModel, null);
            if (window == null)
            {
                return;
            }
            if (rect.HasValue)
            {
                SetPosition(window, rect.Value);
            }
            window.Show();
        }

        /// <summary>
        /// Shows the view model's window; the callback hears when it opens and when it closes.
        /// </summary>
        public void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose)
        {
            var isNew = viewModel != null && !m_windows.ContainsKey(viewModel);
            var window = GetOrCreateWindow(viewModel, onOpenOrClose);
            if (window == null)
            {
                return;
            }
            if (isNew)
            {
                onOpenOrClose?.Invoke(window, true);
            }
            window.Show();
        }

        private Window GetOrCreateWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose)
        {
            if (viewModel == null)
            {
                return Application.Current?.MainWindow;
            }
            if (m_windows.TryGetValue(viewModel, out var window))
            {
                return window;
            }

            window = (Window)Activator.CreateInstance(viewModel.WindowsType);
            window.DataContext = viewModel;
            m_windows[viewModel] = window;
            window.Closed += (s, e) =>
            {
                m_windows.Remove(viewModel);
                onOpenOrClose?.Invoke(window, false);
                WindowShown?.Invoke(viewModel, false);
            };
            window.IsVisibleChanged += (s, e) => WindowShown?.Invoke(viewModel, window.IsVisible);
            return window;
        }

        public void HideWindow(IWindowViewModel viewModel = null)
        {
            if (viewModel == null)
            {
                Application.Current?.MainWindow?.Hide();
            }
            else if (m_windows.TryGetValue(viewModel, out var window))
            {
                window.Hide();
            }
        }

        public void CloseWindow(IWindowViewModel viewModel)
        {
            if (viewModel != null && m_windows.TryGetValue(viewModel, out var window))
            {
                window.Close();
            }
        }

        public void BringToFront(IWindowViewModel viewModel)
        {
            if (viewModel != null && m_windows.TryGetValue(viewModel, out var window))
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Activate();
            }
        }

        public Rect GetPosition(FrameworkElement frameworkElement)
        {
            if (frameworkElement is Window window)
            {
                return window.WindowState == WindowState.Normal
                    ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                    : window.RestoreBounds;
            }
            return new Rect(0, 0, frameworkElement.ActualWidth, frameworkElement.ActualHeight);
        }

        public Rect GetPosition(object viewModel) =>
            viewModel is IWindowViewModel windowViewModel && m_windows.TryGetValue(windowViewModel, out var window) ? GetPosition(window) : Rect.Empty;

        public void SetPosition(object viewModel, Rect rect, bool setSize = true)
        {
            if (viewModel is IWindowViewModel windowViewModel && m_windows.TryGetValue(windowViewModel, out var window))
            {
                SetPosition(window, rect, setSize);
            }
        }

        public void SetPosition(FrameworkElement frameworkElement, Rect rect, bool setSize = true)
        {
            if (frameworkElement is Window window)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = rect.Left;
                window.Top = rect.Top;
            }
            if (setSize && !rect.IsEmpty)
            {
                frameworkElement.Width = rect.Width;
                frameworkElement.Height = rect.Height;
            }
        }

        #endregion

        #region Keys

        public bool HandleKeyDown(Key key, bool repeat) => m_dialogs.LastOrDefault()?.HandleKeyDown(key, repeat) ?? false;

        public bool HandleKeyUp(Key key) => m_dialogs.LastOrDefault()?.HandleKeyUp(key) ?? false;

        #endregion
    }
}
