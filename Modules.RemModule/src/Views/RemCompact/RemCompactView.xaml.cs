/*
 * Styled window code-behind for the compact view, exposing the icon shown in its title bar.
 */
using System.Windows;
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.SelviTixStyle.Controls;
using Common.SuiteTools;

namespace Modules.RemModule.Views.RemCompact
{
    /// <summary>
    /// Interaction logic for RemCompactView.xaml
    /// </summary>
    public partial class RemCompactView : StyledWindow
    {
        public RemCompactView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses the configured icon, or a new SelviTixLogo on each read when no configuration
        /// resolves or it has no icon.
        /// </summary>
        public UIElement TitleBarIcon =>
            SuiteProps.Resolve<IConfiguration>()?.TitleBarIcon ?? new SelviTixLogo();
    }
}
