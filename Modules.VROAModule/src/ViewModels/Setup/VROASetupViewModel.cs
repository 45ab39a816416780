/*
 * Builds the setup screen for the VROA and traditional VRA tests: setup tabs, screen assignment, a
 * camera list and the local IPv4 addresses. The constructor wires the commands first, then fills
 * the camera list, then builds the test tabs. It appends the shown-tests tab last and selects the
 * first tab. Most properties read and write straight through to the VRACommonSettings and
 * VROASettings taken from the given VROAViewModel. FilterSetups rebuilds the test tabs after the
 * set of shown tests changes.
 */
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Setup;
using Modules.VROAModule.Base;
using Modules.VROAModule.Views.Setup;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VROASetupViewModel : BaseSetupViewModel
    {
        /// <summary>
        /// Static, so each construction overwrites it and PlaylistManager reads the view model set
        /// last.
        /// </summary>
        private static VROAViewModel m_vroaViewModel;
        private readonly VROASettings m_vroaSettings;
        private readonly VRACommonSettings m_vraCommonSettings;
        private readonly IObservableCollection<IPAddressInformation> m_IPAddressInformation = new ObservableCollection<IPAddressInformation>();
        private readonly string m_noneName = $"({Resources.None})";
        private readonly IObservableCollection<string> m_cameras = new ObservableCollection<string>();
        /// <summary>
        /// Display labels for the screen-side choices; Left | Right is a combined flag value with
        /// its own label.
        /// </summary>
        public Dictionary<ScreenSide, string> ScreenSides { get; } = new Dictionary<ScreenSide, string>
        {
            {ScreenSide.Undefined, Resources.Unused},
            {ScreenSide.Center, Resources.Center},
            {ScreenSide.Left, Resources.Left},
            {ScreenSide.Right, Resources.Right},
            {ScreenSide.Left | ScreenSide.Right, $"{Resources.Left}/{Resources.Right}"},
            {ScreenSide.All, Resources.Any}
        };

        public VROASetupViewModel(VROAViewModel vroaViewModel) : base(TestId.VROA)
        {
            m_vroaViewModel = vroaViewModel;
            m_vroaSettings = vroaViewModel.VROASettings;
            m_vraCommonSettings = vroaViewModel.VRACommonSettings;
            ClearScreenCommand = new ManualCommand(ResetScreens);
            IdentifyScreenCommand = new ManualCommand(IdentifyScreens);
            IdentifyIPAddressCommand = new ManualCommand(IdentifyIPAddress);
            PlaylistSetupCommand = new ManualCommand(PlaylistSetup);
            VideoSetupCommand = new ManualCommand(VideoSetup);
            RefreshDevicesCommand = new ManualCommand(RefreshDevices);

            m_vroaSettings.PropertyChanged += OnVROASettingsPropertyChanged;
            m_vraCommonSettings.PropertyChanged += OnVROASettingsPropertyChanged;

            LoadCameraList();
            // Both test tabs are inserted at index 0 and the shown-tests tab is added after them,
            // so the first tab selected below is the VROA tab if shown, else the traditional tab,
            // else the shown-tests tab.
            CreateTestSetupTabs();

            m_setupTabs.Add(new ShownTestsViewModel(m_vroaSettings.ShownTestSettings, m_vroaViewModel.Tests.Select(test => test.TestId)));
            SelectedSetupTab = m_setupTabs.First();
        }

        public VRAPlaylistManager PlaylistManager => m_vroaViewModel.VraPlaylistManager;

        public object AvailableValueNames => null;

        public VRAScreenSettings ScreenSettings => m_vraCommonSettings.ScreenSettings;

        public override bool IsShown { get => true; set { } }

        /// <summary>
        /// Always the first screen in AllScreens.
        /// </summary>
        public static System.Windows.Forms.Screen DeafultScreen => System.Windows.Forms.Screen.AllScreens[0];


        public bool IsLocalPresentation
        {
            get => m_vraCommonSettings.IsLocalPresentation;
            set
            {
                // Returning on an equal value avoids a change notification and a settings write
                // when nothing changed.
                if (value == m_vraCommonSettings.IsLocalPresentation)
                    return;
                m_vraCommonSettings.IsLocalPresentation = value;
                OnPropertyChanged();
            }
        }

        public bool IsTraditionalSetup => SelectedSetupTab?.TestId == TestId.TraditionalVRA;

        public override ISetupTab SelectedSetupTab
        {
            get => base.SelectedSetupTab;
            set
            {
                base.SelectedSetupTab = value;
                // IsTraditionalSetup depends on the selected tab, so bindings to it must be told
                // whenever the selection changes.
                OnPropertyChanged(nameof(IsTraditionalSetup));
            }
        }

        public int NumberOfScreens => m_vraCommonSettings.ScreenSettings.Screens.Count;
        public IObservableCollection<IPAddressInformation> IPAddressesInformation => m_IPAddressInformation;

        public IObservableCollection<string> Cameras => m_cameras;

        public string SelectedCamera
        {
            get => m_vraCommonSettings.MonitorCamera;
            set
            {
                if (value == m_vraCommonSettings.MonitorCamera)
                    return;
                m_vraCommonSettings.MonitorCamera = value;
                OnPropertyChanged();
            }
        }

        public VROASettings VROASettings => m_vroaSettings;

        public VRACommonSettings VRACommonSettings => m_vraCommonSettings;

        /// <summary>
        /// Read from the environment on each access; it is null if the variable is not set.
        /// </summary>
        public string ComputerName => System.Environment.GetEnvironmentVariable("COMPUTERNAME");



        #region Private Methods
        private void ResetScreens()
        {
            // NumberOfScreens is only re-raised when Refresh returns true.
            if (ScreenSettings.Refresh())
                OnPropertyChanged(nameof(NumberOfScreens));
            foreach (var screeImage in ScreenSettings.Screens)
                screeImage.ScreenSide = ScreenSide.Undefined;
            // All sides are first cleared to Undefined; holding Ctrl skips auto-assignment and
            // leaves every screen unused.
            if (!KeyboardHelper.IsCtrlDown)
                ScreenSettings.AutoAssign();
        }

        private void IdentifyScreens()
        {
            IdentifyScreenHelper.IdentifyScreens();
        }

        private void IdentifyIPAddress()
        {
            // Clearing first keeps repeated presses from listing the same interfaces twice.
            m_IPAddressInformation.Clear();
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Takes only the first DNS-eligible IPv4 unicast address of each interface;
                // interfaces without one get no row.
                var ipAddress =
                    networkInterface.GetIPProperties().UnicastAddresses?.Where(x =>
                            x.IsDnsEligible && x.Address.AddressFamily ==
                            System.Net.Sockets.AddressFamily.InterNetwork)?.Select(y => y.Address)?.FirstOrDefault()
                        ?.ToString();
                if (ipAddress != null)
                    m_IPAddressInformation.Add(new IPAddressInformation { Name = networkInterface.Name, IPAddress = ipAddress});
            }
        }

        private void VideoSetup()
        {
            SuiteProps.Dialog.ShowDialog(new VRAVideoSetupViewModel(PlaylistManager));
        }
        private void PlaylistSetup()
        {
            SuiteProps.Dialog.ShowDialog(new VRAPlaylistSetupViewModel());
        }

        private void RefreshDevices()
        {
            // LoadCameraList appends, so the list must be cleared first or every entry would
            // appear twice.
            m_cameras.Clear();
            LoadCameraList();
        }

        private void LoadCameraList()
        {
            var devices = global::WDM.WdmDevice.EnumerateDevices();
            // The "(None)" entry always comes first, ahead of the enumerated device names.
            m_cameras.Add(m_noneName);
            foreach (var device in devices)
                m_cameras.Add(device.Name);
            // An empty stored camera maps to the "(None)" entry. A stored name with no matching
            // device makes FirstOrDefault return null, and the setter then writes null into
            // MonitorCamera. For example, a stored "CamA" with only "CamB" attached leaves no
            // camera selected.
            SelectedCamera = string.IsNullOrEmpty(VRACommonSettings.MonitorCamera)?m_noneName: m_cameras.FirstOrDefault(s => s.Equals(VRACommonSettings.MonitorCamera));

        }

        private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(VRACommonSettings.PortNumber))
                return;
        }

        private void CreateTestSetupTabs()
        {
            // The existence checks let FilterSetups call this again without adding duplicate tabs.
            if (m_vroaSettings.ShownTestSettings.TestsToShow.Contains(TestId.TraditionalVRA))
            {
                // The traditional VRA tab edits both settings objects, while the VROA tab below
                // edits only the common settings.
                if (!m_setupTabs.Any(t => t.TestId == TestId.TraditionalVRA))
                    m_setupTabs.Insert(0,
                        new GenericSetupTabViewModel(EnumLocalizationConverter.Convert(TestId.TraditionalVRA, "short"), null,
                            new SettingsIcon(),
                            new ObservableCollection<ISettings> { m_vraCommonSettings, m_vroaSettings },
                            null, true)
                        {
                            TestId = TestId.TraditionalVRA,
                            ExtraView = new VROASetupView(this)
                        });
            }

            if (m_vroaSettings.ShownTestSettings.TestsToShow.Contains(TestId.VROA))
            {
                // Inserted at index 0 after the traditional tab, so this General tab ends up ahead
                // of it.
                if (!m_setupTabs.Any(t => t.TestId == TestId.VROA))
                    m_setupTabs.Insert(0, new GenericSetupTabViewModel(SettingsResources.General_Group, "General",
                        new GlobalSettingsIcon(),
                        new ObservableCollection<ISettings> { m_vraCommonSettings },
                        null, true)
                    {
                        TestId = TestId.VROA,
                        ExtraView = new VROASetupView(this)
                    });
            }
        }

        public void FilterSetups()
        {
            // Tabs with TestId.Undefined, such as the shown-tests tab, are never removed. Test tabs
            // that are no longer shown are dropped, and any tabs that are now enabled are
            // recreated.
            SetupTabs.RemoveAll(t =>
                t.TestId != TestId.Undefined && !m_vroaSettings.ShownTestSettings.TestsToShow.Contains(t.TestId));
            CreateTestSetupTabs();
        }
        #endregion

        #region Commands

        public ManualCommand ClearScreenCommand { get; }
        public ManualCommand IdentifyScreenCommand { get; }
        public ManualCommand IdentifyIPAddressCommand { get; }
        public ManualCommand PlaylistSetupCommand { get; }
        public ManualCommand VideoSetupCommand { get; }
        public ManualCommand RefreshDevicesCommand { get; }



        #endregion

        #region Public Properties

        /// <summary>
        /// One row of the IP address list: the interface name and its IPv4 address as text.
        /// </summary>
        public class IPAddressInformation
        {
            public string Name { get; set; }
            public string IPAddress { get; set; }
        }
        #endregion


    }
}
