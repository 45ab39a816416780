/*
 * Contract for a service that shows view models in several ways: in a pushed view stack, as
 * embedded dialogs, as separate windows, or as message and input boxes. Dialog calls return a
 * ButtonType or MessageBoxResult. Window calls are keyed by IWindowViewModel. Positions can be
 * read and set per view model or per element. Events announce window visibility changes and
 * changes in whether any dialog or message box is showing.
 */
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Services.Interfaces
{
    /// <summary>
    /// Handler signature that receives the view model and a flag for whether its window is now
    /// shown.
    /// </summary>
    public delegate void WindowShownDelegate(object viewModel, bool shown);

    public interface IDialogHelper
    {
        bool IsWindowed { get; }
        IViewModel RootViewModel { get; }
        void PushView(IViewModel view, bool windowed = false);
        void PopView(IViewModel view = null);
        IDialogOwner DialogOwner { get; }
        ButtonType ShowDialogWindow(IDialogViewModel viewModel, TimeSpan? timespan = null, Rect? rect = null, bool modal = true, bool topmost = false, StructRef<Rect> outRect = null);
        ButtonType ShowDialog(FrameworkElement view);
        ButtonType ShowDialog(IDialogViewModel viewModel);
        ButtonType ShowEmbeddedDialog(IDialogViewModel viewModel, bool modal = true);
        MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
        MessageBoxResult ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null, TimeSpan? timeout = null);
        MessageBoxResult ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
        MessageBoxResult ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
        ButtonType ShowMessageDialog(string title, string text, IList<DialogButton> buttons, UIElement icon = null);
        /// <summary>
        /// The text is passed by ref, so the implementation can hand an edited value back alongside
        /// the bool result.
        /// </summary>
        bool ShowInputBox(ref string text, string title = null, string textTitle = null, Func<string, bool> validator = null, UIElement icon = null);
        event WindowShownDelegate WindowShown;
        void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null);
        void ShowWindow(IWindowViewModel viewModel, System.Action<Window, bool> onOpenOrClose);
        void HideWindow(IWindowViewModel viewModel = null);
        void CloseWindow(IWindowViewModel viewModel);
        void BringToFront(IWindowViewModel viewModel);
        Rect GetPosition(FrameworkElement frameworkElement);
        Rect GetPosition(object viewModel);
        void SetPosition(object viewModel, Rect rect, bool setSize = true);
        void SetPosition(FrameworkElement frameworkElement, Rect rect, bool setSize = true);
        bool IsDialogOrMessageBoxShown { get; }
        bool IsMessageBoxShown { get; }
        event System.Action<bool> IsShowingDialogOrMessageBoxChanged;
        bool HandleKeyDown(Key key, bool repeat);
        bool HandleKeyUp(Key key);
    }
}
