/*
 * Contract for dialog and window management. PushView and PopView operate on view models alongside
 * RootViewModel. Modal dialogs return a ButtonType, and message boxes return a MessageBoxResult,
 * in inline, window, timeout and non-UI-thread variants. Non-dialog windows are shown, hidden,
 * closed and brought forward by their view model, and position helpers read or set their bounds.
 * IsDialogOrMessageBoxShown and its change event report modal state, and key presses are routed
 * through HandleKeyDown and HandleKeyUp.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Seldavex.MvvmTools.Controls;

namespace Seldavex.MvvmTools.Interfaces;

public interface IDialogHelper
{
    IViewModel RootViewModel                                     { get; }
    void       PushView(IViewModel view);
    void       PopView(IViewModel view = null);

    IDialogOwner   DialogOwner                                         { get; }
    /// <summary>
    /// outRect defaults to null, so StructRef&lt;Rect&gt; must be a reference type. That lets an
    /// optional argument carry a Rect back to the caller, which a ref or out parameter cannot do
    /// because it cannot take a default value.
    /// </summary>
    ButtonType     ShowDialogWindow(IDialogViewModel   viewModel,      TimeSpan?           timespan  = null,
                                    Rect?             rect     = null, bool              modal     = true, bool topmost = false,
                                    StructRef<Rect>   outRect  = null);
    ButtonType     ShowDialog(FrameworkElement         view);
    ButtonType     ShowDialog(IDialogViewModel         viewModel);
    MessageBoxResult  ShowMessageBox(string title, string text, MessageBoxButton messageBoxButton=MessageBoxButton.OK, UIElement icon = null);
    MessageBoxResult  ShowMessageBoxWithTimeout(string title, string text, MessageBoxButton messageBoxButton=MessageBoxButton.OK, UIElement icon = null, TimeSpan? timeout = null);
    MessageBoxResult  ShowMessageBoxWindow(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
    MessageBoxResult  ShowMessageBoxFromNonUiThread(string title, string text, MessageBoxButton messageBoxButton = MessageBoxButton.OK, UIElement icon = null);
    ButtonType     ShowMessageDialog(string title, string text, System.Collections.Generic.IList<DialogButton> buttons, UIElement icon = null);

    /// <summary>
    /// text is passed by ref, so it supplies the starting content and receives the value left after
    /// the call. validator, when given, maps the entered string to a bool.
    /// </summary>
    bool           ShowInputBox(ref string text, string title = null, string textTitle = null,
                                Func<string, bool> validator = null, UIElement icon = null);

    /// <summary>
    /// Subscribers receive the view model and a bool flag, following WindowShownDelegate.
    /// </summary>
    event WindowShownDelegate WindowShown;
    void ShowWindow(IWindowViewModel viewModel = null, Rect? rect = null, bool isModal = false);
    void ShowWindow(IWindowViewModel viewModel, Action<Window, bool> onOpenOrClose, bool isModal = false);
    void HideWindow(IWindowViewModel viewModel = null);
    void CloseWindow(IWindowViewModel viewModel);
    void BringToFront(IWindowViewModel viewModel);
    /// <summary>
    /// Each position helper has two overloads, one for a FrameworkElement and one for an arbitrary
    /// view-model object. setSize defaults to true.
    /// </summary>
    Rect GetPosition(FrameworkElement frameworkElement);
    Rect GetPosition(object viewModel);
    void SetPosition(object viewModel, Rect rect, bool setSize = true);
    void SetPosition(FrameworkElement frameworkElement, Rect rect, bool setSize = true);

    bool IsDialogOrMessageBoxShown { get; }
    bool IsMessageBoxShown { get; }
    event Action<bool>  IsShowingDialogOrMessageBoxChanged;
    /// <summary>
    /// Both key handlers return bool, so a caller can learn whether the key was taken.
    /// </summary>
    bool HandleKeyDown(     Key key, bool repeat);
    bool HandleKeyUp(       Key key);
}
