using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Stores where a window stands and puts it back there. A stored place that lies wholly
    /// off the screens (a monitor since removed) is not recalled: the window keeps its own.
    /// </summary>
    public static class WindowsPositionHelper
    {
        /// <summary>
        /// The window's normal bounds (the bounds it returns to when maximized or minimized).
        /// </summary>
        public static Rect StorePosition(Window window)
        {
            return window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
        }

        public static void StorePosition(IWindowsPosition position, Window window)
        {
            position.Position = StorePosition(window);
            position.IsMaximized = window.WindowState == WindowState.Maximized;
        }

        /// <summary>
        /// Places the window at the rect; with restoreSize false only its top-left corner moves.
        /// </summary>
        public static void RecallPosition(Rect rect, Window window, bool restoreSize = true)
        {
            if (rect.IsEmpty || rect.Equals(default(Rect)) || !IsOnScreen(rect))
                return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = rect.Left;
            window.Top = rect.Top;
            if (restoreSize && rect.Width > 0 && rect.Height > 0)
            {
                window.Width = rect.Width;
                window.Height = rect.Height;
            }
        }

        public static void RecallPosition(IWindowsPosition position, Window window, bool restoreSize = true)
        {
            if (position == null)
                return;
            RecallPosition(position.Position, window, restoreSize);
            if (position.IsMaximized)
                window.WindowState = WindowState.Maximized;
        }

        private static bool IsOnScreen(Rect rect)
        {
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            return screen.IntersectsWith(rect);
        }
    }
}
