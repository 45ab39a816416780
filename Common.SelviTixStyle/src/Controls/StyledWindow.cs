using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Seldavex.MvvmTools;

namespace Common.SelviTixStyle.Controls
{
    /// <summary>
    /// The suite's window. Its default style (Themes/Generic.xaml) takes the theme brushes and shows
    /// XamlIcon and a help button for HelpCommand above the content; both are dependency properties
    /// here so the views can bind them. Subclasses see the window messages through WinProc. The
    /// window's keys and its closing go to the members of its DataContext that the programs' main
    /// view models hold (KeyPreviewDownFunction, KeyDownFunction, KeyPreviewUpFunction,
    /// KeyUpFunction, Closing): a key that one handles stops there, and Closing returning false
    /// keeps the window open.
    /// </summary>
    public class StyledWindow : BaseStyledWindow
    {
        static StyledWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StyledWindow), new FrameworkPropertyMetadata(typeof(StyledWindow)));
        }

        public static readonly DependencyProperty XamlIconProperty =
            DependencyProperty.Register(nameof(XamlIcon), typeof(FrameworkElement), typeof(StyledWindow));

        public static readonly DependencyProperty HelpCommandProperty =
            DependencyProperty.Register(nameof(HelpCommand), typeof(ICommand), typeof(StyledWindow));

        public override FrameworkElement XamlIcon
        {
            get => (FrameworkElement)GetValue(XamlIconProperty);
            set => SetValue(XamlIconProperty, value);
        }

        public override ICommand HelpCommand
        {
            get => (ICommand)GetValue(HelpCommandProperty);
            set => SetValue(HelpCommandProperty, value);
        }

        T Function<T>(string name) where T : class => DataContext?.GetType().GetProperty(name)?.GetValue(DataContext) as T;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            e.Handled = e.Handled || Function<Func<Key, bool, bool>>("KeyPreviewDownFunction")?.Invoke(e.Key, e.IsRepeat) == true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            e.Handled = e.Handled || Function<Func<Key, bool, bool>>("KeyDownFunction")?.Invoke(e.Key, e.IsRepeat) == true;
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            e.Handled = e.Handled || Function<Func<Key, bool>>("KeyPreviewUpFunction")?.Invoke(e.Key) == true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            e.Handled = e.Handled || Function<Func<Key, bool>>("KeyUpFunction")?.Invoke(e.Key) == true;
        }

        /// <summary>
        /// A hidden window has been closed by its view model already (the Studio's own close hides
        /// it before Application.Shutdown closes it), so only a shown one asks.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = e.Cancel || IsVisible && Function<Func<bool>>("Closing")?.Invoke() == false;
        }

        /// <summary>
        /// The window procedure is hooked as soon as the window has its handle (also through
        /// WindowInteropHelper.EnsureHandle before Show).
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WinProc);
        }

        /// <summary>
        /// Sees every message of the window; the base leaves them all unhandled.
        /// </summary>
        protected virtual IntPtr WinProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }
    }
}
