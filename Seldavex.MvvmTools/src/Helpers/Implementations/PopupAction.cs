/*
 * Enum of popup operations: toggle, open or close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public enum PopupAction { Toggle, Open, Close }
}
