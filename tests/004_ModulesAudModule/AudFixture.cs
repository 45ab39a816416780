using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Modules.AudModule.ViewModels;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.CommonImc;
using Tests.CommonSuiteTools;
using Tests.HardwareSimulatedHardware;

namespace Tests.AudModule
{
    /// <summary>
    /// The module's test screens on the shipped simulated device (Simulated.hw). The module view
    /// model (AudViewModel) cannot be built under Mono: its base constructor (BaseModuleViewModel)
    /// creates the action icons, WPF controls that load XAML. So it is made without running its
    /// constructor and given the members the test screens read (module controller, hardware,
    /// settings); each test screen's view model is then built by its own constructor.
    /// </summary>
    internal class AudFixture : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "AudModule_" + Guid.NewGuid().ToString("N"));

        public AudFixture()
        {
            Directory.CreateDirectory(m_root);
            var configuration = new FakeConfiguration(m_root);
            SeldavexServiceProvider.Register<IConfiguration>(configuration);
            SuiteProps.Configuration = configuration;

            Hardware = DescribedHardware.LoadShipped().Single();
            Hardware.Device.Open(false);

            Controller = new AudModuleController(new FakeSettingsManager(AudSettings, GeneralSettings, new SuiteSettings()));
            // Started as by the "calibrate" command line, the tests skip the calibration and
            // maintenance checks, which the module queues on the dispatcher (BeginInvoke, not in
            // Mono's WindowsBase).
            Controller.SelectedModule = Tests.AudBaseModule.Fake<IModule>.Create(new System.Collections.Generic.Dictionary<string, object> { ["Parameters"] = "calibrate" });
            Session = (TestSession)Controller.Database.CreateSession(ModuleId.Aud, Earside.Right);
            Controller.Sessions.Add(Session);

            AudViewModel = (AudViewModel)FormatterServices.GetUninitializedObject(typeof(AudViewModel));
            Set(typeof(Modules.BaseModule.ViewModels.BaseModuleViewModel), "m_moduleController", Controller);
            Set(typeof(Modules.AudBaseModule.ViewModels.BaseAudViewModel), "m_hardware", Hardware);
            Set(typeof(Modules.AudBaseModule.ViewModels.BaseAudViewModel), "m_audSettings", AudSettings);
            Set(typeof(Modules.AudBaseModule.ViewModels.BaseAudViewModel), "m_generalSettings", GeneralSettings);
            Set(typeof(Modules.AudBaseModule.ViewModels.BaseAudViewModel), "m_calibrationSettings", new CalibrationSettings());

            // As the module does when its hardware is assigned: the core reads the device's
            // transducers and the audiometer is activated.
            AudCore = global::Cores.Core.Aud.AudCore.Register();
            AudCore.Hardware = Hardware;
            Set(typeof(Modules.AudBaseModule.ViewModels.BaseAudViewModel), "m_audCore", AudCore);
            AudViewModel.Audiometer.Activate();
            AudViewModel.PatientResponse = new Modules.AudBaseModule.ViewModels.SoftPatientResponse(AudViewModel.Audiometer.PatientResponse);
        }

        /// <summary>
        /// A tone threshold on the session's audiogram, as the tone audiometry test stores it: on
        /// the curve of the ear and air conduction transducer, one point per frequency.
        /// </summary>
        public AudiometryCurveData StoreThreshold(Earside earside, int frequency, int level)
        {
            if (Session.FirstOrDefault(d => d.TestId == TestId.ToneAudiometry) is not AudiometryDataSet dataSet)
                Session.Add(dataSet = new AudiometryDataSet());
            var curve = dataSet.FirstOrDefault(c => c.Earside == earside);
            if (curve == null)
            {
                curve = dataSet.CreateCurve();
                curve.Earside = earside;
                curve.AudioMode = AudioMode.HL;
                curve.ThresholdType = ThresholdType.Hearing;
                curve.TransducerData = new TransducerData(AudCore.TransducerManager.FindTransducer("DD45"), earside);
                dataSet.Add(curve);
            }

            var point = curve.FirstOrDefault(p => p.Frequency == frequency);
            if (point == null)
                curve.Add(new AudiometryDataPoint(frequency, level));
            else
                point.SetThreshold(level, AudStatus.Heard);
            return curve;
        }

        public IAudCore AudCore { get; }

        public AudSettings AudSettings { get; } = new AudSettings();
        public GeneralSettings GeneralSettings { get; } = new GeneralSettings();
        public DescribedHardware Hardware { get; }
        public AudModuleController Controller { get; }
        public TestSession Session { get; }
        public AudViewModel AudViewModel { get; }

        private void Set(Type type, string field, object value) =>
            type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(AudViewModel, value);

        public void Dispose()
        {
            AudViewModel.Audiometer.Deactivate();
            AudCore.Hardware = null;
            SuiteProps.Configuration = null;
            SeldavexServiceProvider.UnRegister<IConfiguration>();
            try { Directory.Delete(m_root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The Studio's module controller as the test screens see it: its sessions, database, settings
    /// and ear side.
    /// </summary>
    internal class AudModuleController : FakeModuleController, IModuleController
    {
        public AudModuleController(ISettingsManager settings) : base(null, settings) { }

        public new IObservableCollection<ISession> Sessions { get; } = new ObservableCollection<ISession>();

        public new IEarsideController EarsideController { get; } = new TestEarsideController();

        public new IKeyboardOverrider KeyboardOverrider { get; } = Tests.AudBaseModule.Fake<IKeyboardOverrider>.Create(new System.Collections.Generic.Dictionary<string, object>());
    }

    internal class TestEarsideController : IEarsideController
    {
        private Earside m_earside = Earside.Right;

        public event PropertyChangedEventHandler PropertyChanged;

        public Earside Earside
        {
            get => m_earside;
            set { m_earside = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Earside))); }
        }

        public bool SupportDualEarside { get; set; } = true;
        public Earside DefaultEarside => Earside.Right;
        public Earside SingleEarside => m_earside == Earside.Left ? Earside.Left : Earside.Right;
        public Earside MakeDefaultEarside() => Earside = DefaultEarside;
        public Earside MakeSingleEarside() => Earside = SingleEarside;
        public bool IsBothDisabled { get; set; }
        public bool EarsidesSwapped => false;
        public event Action<bool, Earside> EarsideChanging { add { } remove { } }
        public Earside Toggle(bool supportDualEarside = false) => Earside = Earside == Earside.Left ? Earside.Right : Earside.Left;
    }
}
