using System.Windows;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// A window's stored place: its normal bounds and whether it was maximized. An empty
    /// (default) Position means nothing was stored yet.
    /// </summary>
    public class WindowsPosition : IWindowsPosition
    {
        public Rect Position { get; set; }
        public bool IsMaximized { get; set; }
    }
}
