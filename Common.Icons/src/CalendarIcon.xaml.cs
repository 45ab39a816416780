/*
 * Calendar icon control drawn by the paired XAML; the constructor sets the control as its own
 * DataContext before loading that markup.
 */
namespace Common.Icons
{
    using System.Windows.Controls;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "WPF triggers compiler warnings")]
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "WPF triggers compiler warnings")]
    public partial class CalendarIcon : UserControl
    {
        public CalendarIcon()
        {
            // Source-less bindings in the XAML resolve against this control itself.
            this.DataContext = this;
            this.InitializeComponent();
        }
    }
}
