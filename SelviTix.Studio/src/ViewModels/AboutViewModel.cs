using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Common.Config.Suite;
using Common.Icons;
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Common.SuiteTools.UpdateManager;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.Views;

namespace SelviTix.Studio.ViewModels
{
    internal class AboutViewModel : BaseDialogViewModel
    {
        private readonly IList<HardwareItemViewModel> m_hardware;

        private string TechSupportURL { get; set; }

        public AboutViewModel(IModuleController moduleController, UpdateManager updateManager)
        {
            Configuration = moduleController.Configuration;
            UpdateManager = updateManager;
            HardwareManager = moduleController.HardwareManager;
            // The Ctrl state is read only here, so the extra features depend on whether Ctrl was
            // held while the dialog was being built, not while it is open.
            ShowExtraFeatures = KeyboardHelper.IsCtrlDown;

            moduleController.SettingsManager.GetSetting<HardwareSettings>();
            var shownModuleSettings = moduleController.SettingsManager.GetSetting<ShownModuleSettings>();
            var suiteSettings = moduleController.SettingsManager.GetSetting<SuiteSettings>();
            // The localized support address wins over the resource default; if
            // LocalizationSettings or its address is null, the resource string is used. A non-null
            // Configuration.TechnicalSupportUrl still overrides both in the support command.
            TechSupportURL = suiteSettings.LocalizationSettings?.TechnicalSupportURL ?? Resources.TechnicalSupportURL;

            // Device availability is refreshed before the hardware items below are built.
            HardwareManager.UpdateAvailableDevices();

            // Simulated devices are skipped, and a device is kept only if at least one of its
            // supported modules is shown.
            m_hardware = moduleController.SelectedHardware
                .Where(hw => !hw.Device.IsSimulated && hw.SupportedModules.Intersect(shownModuleSettings.ModuleIds).Any())
                .Select(hw => new HardwareItemViewModel(moduleController, hw))
                .ToList();

            m_title = Resources.About;
            m_icon = new AboutIcon();
            // Each link falls back when its configuration value is null: the manufacturer page to
            // the Studio resource, and the support page to the TechSupportURL chosen above.
            OpenManufacturerPageCommand = new Command(() => System.Diagnostics.Process.Start(Configuration.ManufacturerUrl ?? Studio.Properties.Resources.ManufacturerURL));
            OpenSupportPageCommand = new Command(() => System.Diagnostics.Process.Start(Configuration.TechnicalSupportUrl ?? TechSupportURL));
            // The can-execute check reads IsUpdateAvailable, so the update button is enabled only
            // while an update is reported.
            SoftwareUpdateCommand = new Command(() => UpdateManager.StartUpdate(), () => UpdateManager.IsUpdateAvailable);
            OpenErrorLogFolderCommand = new Command(OpenErrorLogFolder);

            // The default buttons are cleared, leaving exactly two: a left-aligned, icon-only
            // Custom1 button whose tooltip is the support address, and a right-aligned OK button.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Custom1, "")
            {
                Icon = new TechSupport(),
                IconHeight = 20,
                BorderThickness = new Thickness(0),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                MinWidth = 20,
                ToolTip = TechSupportURL,
            });
            Buttons.Add(new DialogButton(ButtonType.OK) { HorizontalAlignment = System.Windows.HorizontalAlignment.Right });
        }

        /// <summary>
        /// Gets whether the extra features should be shown
        /// </summary>
        public bool ShowExtraFeatures { get; }

        /// <summary>
        /// Gets the configuration
        /// </summary>
        private IConfiguration Configuration { get; }

        /// <summary>
        /// Gets the hardware manager
        /// </summary>
        public IHardwareManager HardwareManager { get; }

        /// <summary>
        /// Gets the hardware settings
        /// </summary>
        public HardwareSettings HardwareSettings { get; }

        /// <summary>
        /// Gets the update manager
        /// </summary>
        public UpdateManager UpdateManager { get; }

        /// <summary>
        /// Holding Alt when a binding reads these values gives the full version text and the
        /// upper-cased build id; without Alt, BuildId is null.
        /// </summary>
        public string VersionText => KeyboardHelper.IsAltDown ? Configuration.VersionTextFull : Configuration.VersionText;
        public string BuildId => KeyboardHelper.IsAltDown ? Configuration.BuildId.ToString().ToUpper() : null;
        public string CopyrightText { get { return Configuration.Copyright; } }
        public IList<HardwareItemViewModel> ConnectedHardware { get { return m_hardware; } }

        /// <summary>
        /// Custom1 is the support button added in the constructor, so pressing it opens the support
        /// page and then closes the dialog like any other button.
        /// </summary>
        public override void Close(ButtonType buttonType)
        {
            if (buttonType == ButtonType.Custom1)
                OpenSupportPageCommand.Execute(null);

            base.Close(buttonType);
        }

        /// <summary>
        /// Any exception from starting the error log path is not rethrown; its message and the path
        /// are shown in a warning box.
        /// </summary>
        private void OpenErrorLogFolder()
        {
            try
            {
                System.Diagnostics.Process.Start(SuiteProps.Configuration.ErrorLogPath);
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox(e.Message + "\n\n" + SuiteProps.Configuration.ErrorLogPath);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "No connectivity is a feasible scenario")]
        private void CheckTechSupportURL(Action<bool> onResponse)
        {
            if (string.IsNullOrEmpty(TechSupportURL))
            {
                onResponse(false);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    var uri = TechSupportURL;
                    if (uri.IndexOf("//") == -1)
                        uri = uri.Insert(0, "http://");

                    var request = (HttpWebRequest)WebRequest.Create(uri);
                    request.KeepAlive = false;
                    request.Timeout = 3000;
                    // Any response within the 3000 ms timeout counts as success, and the response
                    // is disposed. Timeouts, HTTP error statuses raised by GetResponse, and
                    // malformed addresses all fall through to report false.
                    using (request.GetResponse())
                    {
                        onResponse(true);
                        return;
                    }
                }
                catch (Exception) { }
                onResponse(false);
            });
        } // end private void CheckTechSupportURL()

        public ICommand OpenManufacturerPageCommand { get; }
        public ICommand OpenSupportPageCommand { get; }
        public ICommand SoftwareUpdateCommand { get; }
        public ICommand OpenErrorLogFolderCommand { get; }

        /// <summary>
        /// When the configuration supplies no logo, a new built-in logo element is created on each
        /// read.
        /// </summary>
        public UIElement LogoIcon { get { return Configuration.LogoIcon ?? new SelviTixStudioLogo(); } }

        protected override FrameworkElement GenerateView()
        {
            return new AboutView(this);
        }
    } // end internal class AboutViewModel : BaseDialogViewModel
} // end namespace SelviTix.Studio.ViewModels
