/*
 * Stored window placement: bounds rectangle, maximized flag and an int monitor-layout hash.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Interfaces;

public interface IWindowsPosition
{
    Rect   Position           { get; set; }
    bool   IsMaximized        { get; set; }
    int    MonitorLayoutHash  { get; set; }
}
