/*
 * Table icon control with no properties of its own; the constructor just loads the XAML, and
 * DataContext is inherited from the parent.
 */
namespace Common.Icons
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;

    [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "WPF triggers compiler warnings")]
    [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "WPF triggers compiler warnings")]
    public partial class TableIcon : UserControl
    {
        public TableIcon()
        {
            this.InitializeComponent();
        }
    }
}
