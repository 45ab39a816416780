/*
 * Window frame contract exposing a settable XAML icon element and help command.
 */
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface IStyledWindowFrame
    {
        FrameworkElement XamlIcon { get; set; }
        ICommand HelpCommand { get; set; }
    }
}
