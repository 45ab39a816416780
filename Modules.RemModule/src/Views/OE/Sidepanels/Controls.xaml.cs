using System.Windows.Controls;

namespace Modules.RemModule.Views.OE.Sidepanels
{
    /// <summary>
    /// Interaction logic for controls.xaml
    /// </summary>
    public partial class Controls : UserControl
    {
        /// <summary>
        /// Only a parameterless constructor, so the data context comes from the parent.
        /// </summary>
        public Controls()
        {
            InitializeComponent();
        }
    }
}
