/*
 * Opens the program's dialogs, message boxes and input boxes in WPF windows, and looks after the
 * windows of window view models. The dialog, message box and input box calls that have a dialog
 * owner view model all run through ShowDialogWindow. It builds the window and wraps the dialog
 * view model in a DialogViewModel stack. It adds the dialog to m_openDialogs while the window is
 * open and removes it again in the window's Closed handler. m_openDialogs drives
 * IsDialogOrMessageBoxShown, IsShowingDialogOrMessageBoxChanged and the routing of keys. GetWindow
 * finds or creates one Window per IWindowViewModel and caches it in m_windows until it closes, so
 * the show, hide, bring-to-front and position calls reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Shows the program's dialogs, message boxes and windows. Each dialog opens in a window made
    /// by the dialog owner (a plain window without one); the message and input boxes are the
    /// owner's. The dialogs open stack on each other: the top one gets the keys.
    /// </summary>
    public class DialogHelper : IDialogHelper
    {
        /// <summary>
        /// Opening order: the last entry is the top dialog. An entry is added only after the stack
        /// accepted the dialog, and it is removed in that window's Closed handler.
        /// </summary>
        private readonly List<IDialogViewModel> m_openDialogs = new List<IDialogViewModel>();
        /// <summary>
        /// The cache is keyed by view model. Each entry's Closed handler removes it, so a closed
        /// window is never handed out again, and the next lookup resolves or creates a fresh one.
        /// </summary>
        private readonly Dictionary<IWindowViewModel, Window> m_windows = new Dictionary<IWindowViewModel, Window>();
        private readonly List<IViewModel> m_views = new List<IViewModel>();

        public DialogHelper(IViewModel rootViewModel, IDialogOwner dialogOwner, bool isWindowed = true)
        {
            RootViewModel = rootViewModel;
            DialogOwner = dialogOwner;
            IsWindowed = isWindowed;
        }

        public bool IsWindowed { get; }
        public IViewModel RootViewModel { get; }
        public IDialogOwner DialogOwner { get; }

        public event WindowShownDelegate WindowShown;
        public event Action<bool> IsShowingDialogOrMessageBoxChanged;

        /// <summary>
        /// Counts only dialogs opened through ShowDialogWindow; the plain MessageBox.Show fallback
        /// never enters the list.
        /// </summary>
        public bool IsDialogOrMessageBoxShown => m_openDialogs.Count > 0;
        public bool IsMessageBoxShown => m_openDialogs.Any(d => d is IMessageBoxViewModel);

        public void PushView(IViewModel view, bool windowed = false) => m_views.Add(view);

        /// <summary>
        /// With no argument the last pushed view goes; a view that is not in the list leaves it
        /// unchanged, and so does an empty list.
        /// </summary>
        public void PopView(IViewModel view = null)
        {
            if (m_views.Count > 0)
                m_views.Remove(view ?? m_views[m_views.Count - 1]);
        }

        /// <summary>
        /// Null when the root view is not a Window or is not visible yet, so dialogs opened then
        /// get no owner and center on the screen.
        /// </summary>
        private Window RootWindow => (RootViewModel?.View as Window) is Window w && w.IsVisible ? w : null;

        /// <summary>
        /// Returns viewModel.Result. A modal window returns it after closing; a non-modal one
        /// returns it at once with whatever Result holds at that moment.
        /// </summary>
        public ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true, bool topmost = false, StructRef<Rect> outRect = null)
        {
            Window window = DialogOwner?.CreateDialogWindow?.Invoke() ?? new Window { Content = viewModel.View, SizeToContent = SizeToContent.WidthAndHeight };
            window.Title = viewModel.Title;
            window.Topmost = topmost;
            // A window cannot own itself, which can happen when the owner's factory hands back the
            // root window.
            if (RootWindow != null && RootWindow != window)
                window.Owner = RootWindow;
            if (rect.HasValue)
                SetPosition(window, rect.Value);
            else
                window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            // The window shows a dialog stack of its own, so its keys and its closing go to the dialog.
            var stack = new DialogViewModel();
            // When the stack will not show the dialog, no window opens and nothing is tracked; the
            // view model's current Result is returned.
            if (!stack.Show(viewModel))
                return viewModel.Result;
            window.DataContext = stack;
            m_openDialogs.Add(viewModel);
            // Raised only on the step from 0 to 1. For example, opening A (count 1) raises true,
            // opening B on top (count 2) raises nothing, closing B leaves 1, and closing A reaches
            // 0 and raises false at 159.
            if (m_openDialogs.Count == 1)
                IsShowingDialogOrMessageBoxChanged?.Invoke(true);

            // Closes the window when the dialog ends itself (for example by a button), which sets
            // IsShown false on the stack. The IsVisible test stops a second Close on a window that
            // is already gone.
            void OnStackPropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(DialogViewModel.IsShown) && !stack.IsShown && window.IsVisible)
                    window.Close();
            }
            stack.PropertyChanged += OnStackPropertyChanged;
            DispatcherTimer timer = null;
            if (timespan.HasValue)
            {
                timer = new DispatcherTimer { Interval = timespan.Value };
                // The timer stops on its first tick, so it closes the window only once; the Closed
                // handler stops it when the user closes first.
                timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
                timer.Start();
            }
            window.Closed += (s, e) =>
            {
                timer?.Stop();
                // Unsubscribing comes before stack.Close below, so the IsShown change that Close
                // makes does not reach OnStackPropertyChanged for a window that is already closed.
                stack.PropertyChanged -= OnStackPropertyChanged;
                if (outRect != null)
                    outRect.Value = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
                stack.Close(viewModel);
                m_openDialogs.Remove(viewModel);
                if (m_openDialogs.Count == 0)
                    IsShowingDialogOrMessageBoxChanged?.Invoke(false);
            };

            // ShowDialog blocks until the window is closed, and the Closed handler has already run
            // by then, so Result and outRect are final here.
            if (modal)
                window.ShowDialog();
            else
                window.Show();
            return viewModel.Result;
        }

        /// <summary>
        /// Wraps a bare view, with its DataContext, in a new BaseDialogViewModel and shows it with
        /// the defaults: modal, not topmost, no timeout.
        /// </summary>
        public ButtonType ShowDialog(FrameworkElement view) => ShowDialogWindow(new BaseDialogViewModel(view.DataContext, view));

        public ButtonType ShowDialog(IDialogViewModel viewModel) => ShowDialogWindow(viewModel);

        /// <summary>
        /// This also opens its own window; only the modal choice differs from ShowDialog.
        /// </summary>
        public ButtonType ShowEmbeddedDialog(IDialogViewModel viewModel, bool modal = true) => ShowDialogWindow(viewModel, modal: modal);

        /// <summary>
        /// Maps the standard button sets to dialog buttons in the order shown. OK and any other
        /// value give a single OK button.
        /// </summary>
        private static IList<DialogButton> Buttons(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    return new List<DialogButton> { new DialogButton(ButtonType.OK), new DialogButton(ButtonType.Cancel) };
                case MessageBoxButton.YesNo:
                    return new List<DialogButton> { new DialogButton(ButtonType.Yes), new DialogButton(ButtonType.No) };
                case MessageBoxButton.YesNoCancel:
                    return new List<DialogButton> { new DialogButton(ButtonType.Yes), new DialogButton(ButtonType.No), new DialogButton(ButtonType.Cancel) };
                default:
                    return new List<DialogButton> { new DialogButton(ButtonType.OK) };
            }
        }

        public MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
            => ShowMessageBoxWithTimeout(title, text, messageBoxButton, icon);

        /// <summary>
        /// Without the owner's message box view model, this falls back to MessageBox.Show, with
        /// null texts replaced by empty strings, and the icon and timeout are not used. Otherwise
        /// the one shared view model is overwritten on each call and shown topmost, and the answer
        /// is read from its MessageBoxResult after the window closes, also when the timeout closes
        /// it.
        /// </summary>
        public MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null, TimeSpan? timeout = null)
        {
            var messageBox = DialogOwner?.MessageBoxViewModel;
            if (messageBox == null)
                return MessageBox.Show(text ?? string.Empty, title ?? string.Empty, messageBoxButton);
            messageBox.Title = title;
            messageBox.Text = text;
            messageBox.Icon = icon;
            messageBox.Buttons = Buttons(messageBoxButton);
            ShowDialogWindow(messageBox, timeout, topmost: true);
            return messageBox.MessageBoxResult;
        }

        public MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
            => ShowMessageBox(title, text, messageBoxButton, icon);

        /// <summary>
        /// Off the UI thread, Dispatcher.Invoke runs the box on the application's thread and blocks
        /// the caller until it closes. With no Application, the box runs on the caller's thread.
        /// </summary>
        public MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess()
                ? ShowMessageBox(title, text, messageBoxButton, icon)
                : dispatcher.Invoke(() => ShowMessageBox(title, text, messageBoxButton, icon));
        }

        /// <summary>
        /// Unlike ShowMessageBox there is no fallback: without the owner's message box view model
        /// the result is Undefined and nothing is shown.
        /// </summary>
        public ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null)
        {
            var messageBox = DialogOwner?.MessageBoxViewModel;
            if (messageBox == null)
                return ButtonType.Undefined;
            messageBox.Title = title;
            messageBox.Text = text;
            messageBox.Icon = icon;
            messageBox.Buttons = buttons;
            return ShowDialogWindow(messageBox, topmost: true);
        }

        /// <summary>
        /// text changes only when the dialog ends with OK. Any other result, or a missing input box
        /// view model, returns false and leaves the caller's text as it was.
        /// </summary>
        public bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null, UIElement icon = null)
        {
            var inputBox = DialogOwner?.InputBoxViewModel;
            if (inputBox == null)
                return false;
            inputBox.Text = text;
            inputBox.Title = title;
            inputBox.TextTitle = textTitle;
            inputBox.Validator = validator;
            inputBox.Icon = icon;
            if (ShowDialogWindow(inputBox) != ButtonType.OK)
                return false;
            text = inputBox.Text;
            return true;
        }

        /// <summary>
        /// Lookup order: a null view model stands for the root view model when it is an
        /// IWindowViewModel, then the cache, then the view model's own Window view, and, when
        /// create is set, a new instance of WindowsType. An existing DataContext is kept.
        /// </summary>
        private Window GetWindow(IWindowViewModel viewModel, bool create)
        {
            viewModel = viewModel ?? RootViewModel as IWindowViewModel;
            if (viewModel == null)
                return null;
            if (m_windows.TryGetValue(viewModel, out var window))
                return window;
            if (viewModel is IViewModel { View: Window view })
                window = view;
            else if (create && viewModel.WindowsType != null)
                window = (Window)Activator.CreateInstance(viewModel.WindowsType);
            if (window == null)
                return null;
            if (window.DataContext == null)
                window.DataContext = viewModel;
            m_windows[viewModel] = window;
            window.Closed += (s, e) =>
            {
                m_windows.Remove(viewModel);
                WindowShown?.Invoke(viewModel, false);
            };
            return window;
        }

        /// <summary>
        /// With no view model this shows the root window; WindowShown then reports RootViewModel.
        /// </summary>
        public void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null)
        {
            var window = GetWindow(viewModel, true);
            if (window == null)
                return;
            if (rect.HasValue)
                SetPosition(window, rect.Value);
            window.Show();
            WindowShown?.Invoke((object)viewModel ?? RootViewModel, true);
        }

        public void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose)
        {
            // The callback is given the window right after Show, and again with false when the
            // window closes.
            var window = GetWindow(viewModel, true);
            if (window == null)
                return;
            window.Closed += (s, e) => onOpenOrClose?.Invoke(window, false);
            window.Show();
            onOpenOrClose?.Invoke(window, true);
            WindowShown?.Invoke(viewModel, true);
        }

        /// <summary>
        /// Never creates a window. Hide does not raise Closed, so the window stays cached and a
        /// later ShowWindow shows the same instance.
        /// </summary>
        public void HideWindow(IWindowViewModel viewModel = null)
        {
            var window = GetWindow(viewModel, false);
            if (window == null)
                return;
            window.Hide();
            WindowShown?.Invoke((object)viewModel ?? RootViewModel, false);
        }

        /// <summary>
        /// Acts only on cached windows; their Closed handler then drops the cache entry and raises
        /// WindowShown with false.
        /// </summary>
        public void CloseWindow(IWindowViewModel viewModel)
        {
            if (viewModel != null && m_windows.TryGetValue(viewModel, out var window))
                window.Close();
        }

        public void BringToFront(IWindowViewModel viewModel)
        {
            var window = GetWindow(viewModel, false);
            if (window == null)
                return;
            // Activate alone does not undo minimizing, so the state is restored first.
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }

        public Rect GetPosition(FrameworkElement frameworkElement)
        {
            var window = frameworkElement as Window ?? Window.GetWindow(frameworkElement);
            // Rect.Empty when the element is in no window.
            return window == null ? Rect.Empty : new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }

        public Rect GetPosition(object viewModel)
        {
            // A window view model is looked up without creating a window; any other IViewModel
            // gives its View, whose window GetPosition(FrameworkElement) then finds.
            var window = viewModel is IWindowViewModel windowViewModel ? GetWindow(windowViewModel, false) : (viewModel as IViewModel)?.View;
            return window == null ? Rect.Empty : GetPosition(window);
        }

        public void SetPosition(object viewModel, Rect rect, bool setSize = true)
        {
            var window = viewModel is IWindowViewModel windowViewModel ? GetWindow(windowViewModel, false) : (viewModel as IViewModel)?.View;
            if (window != null)
                SetPosition(window, rect, setSize);
        }

        public void SetPosition(FrameworkElement frameworkElement, Rect rect, bool setSize = true)
        {
            var window = frameworkElement as Window ?? Window.GetWindow(frameworkElement);
            if (window == null)
                return;
            // Manual startup location makes the position hold for a window that is not shown yet;
            // otherwise WPF would recenter it on Show.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = rect.Left;
            window.Top = rect.Top;
            // The size is applied only when setSize is set and the rect is not empty; the corner
            // is always moved.
            if (setSize && !rect.IsEmpty)
            {
                window.Width = rect.Width;
                window.Height = rect.Height;
            }
        }

        /// <summary>
        /// Only the top (last opened) dialog sees the key; with no dialog open, or when the dialog
        /// does not handle the key, the result is false.
        /// </summary>
        public bool HandleKeyDown(Key key, bool repeat) => m_openDialogs.LastOrDefault()?.HandleKeyDown(key, repeat) ?? false;

        public bool HandleKeyUp(Key key) => m_openDialogs.LastOrDefault()?.HandleKeyUp(key) ?? false;
    }
}
