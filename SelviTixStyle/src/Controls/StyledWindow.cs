using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Seldavex.MvvmTools;

namespace Common.SelviTixStyle.Controls
{
    /// <summary>
    /// The suite's window. Its default style (Themes/Generic.xaml) takes the theme brushes and shows
    /// XamlIcon and a help button for HelpCommand above the content; both are dependency properties
    /// here so the views can bind them. Subclasses see the window messages through WinProc.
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
