/*
 * Provides the base for a test screen's view model: a name, keyboard handling, a setup page, side
 * panels, and start and end telemetry. The constructor looks up a per-test key map and builds a
 * keyboard handler that routes commands to the overridable CommandExecuter. Activate and
 * Deactivate must alternate. Activate sets IsActive, subscribes to the shared earside controller,
 * builds side panels and starts a telemetry event; Deactivate undoes the subscription and ends the
 * event. Setup is generated lazily and follows IsShown, and ActiveSidePanel keeps exactly the
 * chosen panel active while switching the module's keyboard overrider.
 */
using Common.Config.Suite;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace Modules.BaseModule.ViewModels
{
    public class BaseTestViewModel : BaseViewModel, ITest
    {
        #region Fields

        /// <summary>
        /// Per-ear arrays of the tests are indexed by Earside.Index(): 0 left, 1 right.
        /// </summary>
        protected const int NumberOfSides = 2;
        private TestId m_testId;
        protected readonly IModuleController m_moduleController;
        protected bool m_isActive;
        protected string m_name;
        protected IKeyboardHandler m_keyboardHandler;
        protected readonly IList<ISidePanel> m_sidePanels = new ObservableCollection<ISidePanel>();
        protected IList<IAction> m_actions = new List<IAction>();
        private ISetup m_setup;
        protected string m_helpFile;
        private bool m_isShown = true;
        protected ISidePanel m_activeSidePanel;

        #endregion Fields


        #region Constructor

        public BaseTestViewModel(IModuleController moduleController, TestId testId, string name = null, string helpfile = null)
        {
            m_testId = testId;
            m_helpFile = helpfile;
            // Without an explicit name, the test id's short localized text is used.
            m_name = name ?? EnumLocalizationConverter.Convert(m_testId, "short");
            m_moduleController = moduleController;
            KeyMap customMap = null;
            // If the settings, their key map table or an entry for this test is missing, customMap
            // stays null and the handler is built with no custom map.
            SuiteProps.Resolve<KeyMapSettings>()?.TestKeyMaps?.TryGetValue(testId, out customMap);
            // Key commands come back through CommandExecuter, so derived tests handle keys by
            // overriding it rather than replacing the handler.
            m_keyboardHandler = new BaseKeyboardHandler(customMap, CommandExecuter);
        }

        #endregion Constructor


        #region Misc Methods

        /// <summary>
        /// The base handles no command and returns false for every one.
        /// </summary>
        public virtual bool CommandExecuter(Commands command)
        {
            return false;
        }
        public virtual bool CommandExecuter(Commands command, bool repeat)
        {
            // Repeated key events are refused here without reaching the single-argument overload;
            // for example, repeat = true gives false, and repeat = false gives whatever
            // CommandExecuter(command) returns.
            return !repeat && CommandExecuter(command);
        }

        #endregion Misc Methods


        #region Test Config

        public virtual void Activate(bool resetTest = true)
        {
            // The assert flags a double activation in debug builds; the early return stops a
            // second activation from adding side panels again or opening a second telemetry event.
            Debug.Assert(!IsActive);
            if (IsActive)
            {
                return;
            }

            IsActive = true;
            // Required for handling earside changes when tests are active and "hidden", hence previously unmonitored.
            EarsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;
            EarsideController.PropertyChanged += OnEarsideControllerPropertyChanged;
            // Runs on every activation, after the earside subscription is in place.
            CreateSidePanels();

            SendTelemetry(true);
        }

        public virtual void Deactivate(bool resetTest = true)
        {
            // Mirrors Activate: a deactivation without a matching activation is flagged in debug
            // builds and ignored otherwise.
            Debug.Assert(IsActive);
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            EarsideController.PropertyChanged -= OnEarsideControllerPropertyChanged;
            // Ends the telemetry event that Activate started for this test id.
            SendTelemetry(false);
        }

        protected virtual void SendTelemetry(bool onActivate)
        {
            // Telemetry is skipped when there is no telemetry control or no selected module, in
            // both the start and the end case.
            if (TelemetryControl == null || ModuleController?.SelectedModule == null)
            {
                return;
            }

            if (onActivate)
            {
                var testState = new Dictionary<string, object>
                {
                    { "Module", ModuleController.SelectedModule.ModuleId }
                };
                var hw = ModuleController.GetHardware(ModuleController.SelectedModule.ModuleId.HardwareNeeded());
                // Hardware id and serial are recorded only for a real device; a simulated or
                // absent device leaves only the module entry in the state.
                if (hw?.Device != null && !hw.Device.IsSimulated)
                {
                    testState["Hardware"] = hw.Id;
                    testState["Serial"] = hw.Device.Serial;
                }

                TelemetryControl.EventStart("TestRun", m_testId.ToString(), testState);
            }
            else
            {
                // The end event carries TelemetryMetrics, which is null unless a derived test
                // overrides it.
                TelemetryControl.EventEnd("TestRun", m_testId.ToString(), TelemetryMetrics, TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Get-only and never set here, so the base returns null.
        /// </summary>
        protected virtual IList<(string key, object value)> TelemetryMetrics { get; }

        public virtual bool CanClearData => true;

        public virtual void ClearData()
        {
        }

       public virtual void UpdateDataSet(ISession session = null)
        {
        }

        public virtual string Name => m_name;
        public virtual TestId TestId
        {
            get => m_testId;
            set => SetProperty(value, ref m_testId);
        }

        /// <summary>
        /// The setup is created on first access and its IsShown is seeded from this test. Because
        /// GenerateSetup returns null in the base, every access calls it again while it keeps
        /// returning null.
        /// </summary>
        public ISetup Setup
        {
            get
            {
                if (m_setup == null)
                {
                    m_setup = GenerateSetup();
                    if (m_setup != null)
                    {
                        m_setup.IsShown = m_isShown;
                    }
                }
                return m_setup;
            }
        }

        public virtual void OnSetup(bool setupShown)
        {
        }

        /// <summary>
        /// Every change is pushed to the setup, so Setup.IsShown follows the test when it is
        /// shown or hidden.
        /// </summary>
        public bool IsShown
        {
            get => m_isShown;
            set
            {
                if (value == m_isShown)
                {
                    return;
                }

                m_isShown = value;
                // Reading Setup here can create the setup, which then picks up the new m_isShown
                // value.
                if (Setup != null)
                {
                    Setup.IsShown = m_isShown;
                }

                OnPropertyChanged(nameof(IsShown));
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            set => SetProperty(value, ref m_isActive);
        }

        public IModuleController ModuleController => m_moduleController;

        public ITelemetryControl TelemetryControl => m_moduleController?.TelemetryControl;

        public IConfiguration Configuration => m_moduleController.Configuration;

        public IKeyboardHandler KeyboardHandler => m_keyboardHandler;

        /// <summary>
        /// Without an explicit help file, the name is built from the selected module id and the
        /// test id, for example module M and test T give "M.T". This needs a selected module.
        /// </summary>
        public virtual string HelpFile => m_helpFile ?? $"{m_moduleController.SelectedModule.ModuleId}.{TestId}";

        public IList<IAction> Actions => m_actions;

        public virtual bool IsFeatureAllowed => true;

        /// <summary>
        /// The ear side is not stored here; it is read from and written to the shared earside
        /// controller.
        /// </summary>
        public virtual Earside Earside
        {
            get => EarsideController.Earside;
            set => EarsideController.Earside = value;
        }

        public virtual IEarsideController EarsideController => m_moduleController.EarsideController;

        protected virtual void OnEarsideChanged()
        { }

        private void OnEarsideControllerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Earside changes are forwarded: this view model raises its own Earside
            // notification before the derived hook runs.
            if (args.PropertyName == nameof(Earside))
            {
                OnPropertyChanged(nameof(Earside));
                OnEarsideChanged();
            }
        }

        protected virtual void CreateSidePanels()
        {
        }

        public virtual IList<ISidePanel> SidePanels => m_sidePanels;

        /// <summary>
        /// The old panel is deactivated before the new one is activated, so at most one panel is
        /// active. Setting null only deactivates the current panel.
        /// </summary>
        public virtual ISidePanel ActiveSidePanel
        {
            get => m_activeSidePanel;
            set
            {
                if (value == m_activeSidePanel)
                {
                    return;
                }

                if (m_activeSidePanel != null)
                {
                    m_activeSidePanel.IsActive = false;
                }

                m_activeSidePanel = value;
                if (m_activeSidePanel != null)
                {
                    m_activeSidePanel.IsActive = true;
                }

                // The module's keyboard overrider is disabled while the active panel needs
                // keyboard input, and re-enabled when the panel does not or when no panel is
                // active.
                ModuleController.KeyboardOverrider.Disable = m_activeSidePanel?.NeedsKeyboardInput ?? false;

                OnPropertyChanged(nameof(ActiveSidePanel));
            }
        }

        protected virtual ISetup GenerateSetup()
        {
            return null;
        }

        #endregion Test Config
    }
}
