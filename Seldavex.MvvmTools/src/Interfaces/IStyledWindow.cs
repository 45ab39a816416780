/*
 * Window contract exposing a XAML icon element, a help command and a WPF RenderMode setting.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;

namespace Seldavex.MvvmTools.Interfaces;

public interface IStyledWindow
{
    FrameworkElement XamlIcon       { get; set; }
    ICommand         HelpCommand    { get; set; }
    RenderMode       RenderMode     { get; set; }
}
