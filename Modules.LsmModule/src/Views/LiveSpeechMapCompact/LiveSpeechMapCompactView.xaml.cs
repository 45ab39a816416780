/*
 * A styled window whose state list offers the audiogram, peaks and LTAS, and whose title bar shows
 * the configured icon or else the logo.
 */
using System.Windows;
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.SelviTixStyle.Controls;
using Common.SuiteTools;
using Modules.LsmModule.ViewModels.LsmCompact;

namespace Modules.LsmModule.Views.LiveSpeechMapCompact
{
    /// <summary>
    /// The always-on-top window of the live speech map.
    /// </summary>
    public partial class LiveSpeechMapCompactView : StyledWindow
    {
        public LiveSpeechMapCompactView()
        {
            InitializeComponent();
            // Undefined is left out, so it cannot be chosen.
            States.ItemsSource = new[] { LsmCompactState.Aud, LsmCompactState.Peaks, LsmCompactState.Ltas };
        }

        /// <summary>
        /// A missing configuration or a missing icon falls back to a new logo, built again on each
        /// read.
        /// </summary>
        public UIElement TitleBarIcon =>
            SuiteProps.Resolve<IConfiguration>()?.TitleBarIcon ?? new SelviTixLogo();
    }
}
