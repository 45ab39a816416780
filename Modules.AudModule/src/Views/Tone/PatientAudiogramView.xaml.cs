/*
 * A styled window that shows a patient audiogram. It closes on Escape and takes its title-bar icon
 * from the suite configuration.
 */
using System.Windows;
using System.Windows.Input;
using Modules.AudModule.ViewModels.Tone;
using Common.SelviTixStyle.Controls;
using Common.SuiteTools;
using Common.Interfaces.Configuration;
using Common.Icons;

namespace Modules.AudModule.Views.Tone
{
    /// <summary>
    /// Interaction logic for PatientAudiogramView.xaml
    /// </summary>
    public partial class PatientAudiogramView : StyledWindow
    {
        public PatientAudiogramView()
        {
            InitializeComponent();

            // PreviewKeyDown is a tunneling event, so Escape reaches this handler before focused
            // child controls see it.
            this.PreviewKeyDown += (s, e) => HandleEsc(s, e);
        }

        public PatientAudiogramView(object context)
        {
            // Setting DataContext before InitializeComponent lets XAML bindings see the view model
            // when they are created.
            DataContext = context;
            InitializeComponent();

            this.PreviewKeyDown += (s, e) => HandleEsc(s, e);
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// Resolved again on each read; if no configuration resolves or it has no icon, a new
        /// SelviTixLogo is used.
        /// </summary>
        public UIElement TitleBarIcon
        {
            get
            {
                var configuration = SuiteProps.Resolve<IConfiguration>();
                return configuration?.TitleBarIcon ?? new SelviTixLogo();
            }
        }
    }
}
