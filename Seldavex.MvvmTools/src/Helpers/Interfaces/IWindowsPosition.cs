/*
 * Holds a window's bounds as a Rect and whether it is maximized.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IWindowsPosition
    {
        Rect Position { get; set; }
        bool IsMaximized { get; set; }
    }
}
