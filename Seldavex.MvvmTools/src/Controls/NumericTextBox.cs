/*
 * TextBox that swallows every key press outside a small allowed set before the text box acts on
 * it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Controls
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox() : base()
        {
            PreviewKeyDown += NumericTextBox_PreviewKeyDown;
        }

        void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Top-row digits pass only when the modifiers are not exactly Shift; numpad digits,
            // period, Decimal and the editing, navigation, Space, Return, Escape and Tab keys pass
            // whatever the modifiers.
            if ((e.KeyboardDevice.Modifiers != ModifierKeys.Shift) &&
                (e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4
                 || e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 || e.Key == Key.D9)
                || e.Key == Key.Back || e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Space
                || e.Key == Key.Delete || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Tab
                || e.Key == Key.OemPeriod || e.Key == Key.Decimal
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                return;

            e.Handled = true;
        }
    }
}
