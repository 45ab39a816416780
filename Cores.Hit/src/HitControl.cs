namespace Cores.Hit
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Threading;
    using Common.Config.TestSettings.Hit;
    using Common.Interfaces.Core.Hit;
    using Common.Interfaces.Hardware;
    using Common.Interfaces.Playlists;
    using Cores.Hit.Tests;
    using Seldavex.MvvmTools.Helpers.Implementations;

    /// <summary>
    /// Runs the hearing instrument tests in the test box: owns the HIT core and one instance of each
    /// test, made on its first request, and hands on the property changes of every test.
    /// </summary>
    public class HitControl : PropertyChangeHelper
    {
        private static readonly Dictionary<Type, Func<HitControl, IHitTest>> s_testFactories = new Dictionary<Type, Func<HitControl, IHitTest>>
        {
            [typeof(IBasicFrequencyTest)] = c => new BasicFrequencyTest(c),
            [typeof(IOspl90Test)] = c => new Ospl90Test(c),
            [typeof(IFullOnGainTest)] = c => new FullOnGainTest(c),
            [typeof(IFrequencyResponseTest)] = c => new FrequencyResponseTest(c),
            [typeof(IInductionCoilTest)] = c => new InductionCoilTest(c),
            [typeof(IBatteryCurrentTest)] = c => new BatteryCurrentTest(c),
            [typeof(ICouplerFittingTest)] = c => new CouplerFittingTest(c),
            [typeof(IReferenceGainTest)] = c => new ReferenceGainTest(c),
            [typeof(IInputOutputTest)] = c => new InputOutputTest(c),
            [typeof(IHarmonicDistortionTest)] = c => new HarmonicDistortionTest(c),
            [typeof(IEquivalentInputNoiseTest)] = c => new EquivalentInputNoiseTest(c),
            [typeof(IAttackReleaseTest)] = c => new AttackReleaseTest(c),
        };

        private readonly HitSettings m_hitSettings;
        private readonly HitCore m_hitCore;
        private readonly Dictionary<Type, IHitTest> m_tests = new Dictionary<Type, IHitTest>();
        private IHitHearingAid m_hearingAid = new HitHearingAid();
        private bool m_isActive;
        private double? m_ospl90Hfa;
        private double? m_fogHfa;

        public HitControl(HitSettings hitSettings, IPlaylistManager playlistManager = null)
        {
            m_hitSettings = hitSettings;
            m_hitCore = new HitCore(hitSettings, playlistManager);
        }

        /// <summary>
        /// Raised with the property changes of every test made here.
        /// </summary>
        public event PropertyChangedEventHandler TestPropertyChanged;

        public HitSettings HitSettings => m_hitSettings;

        public HitCore HitCore => m_hitCore;

        public IHardware Hardware
        {
            get => m_hitCore.Hardware;
            set => m_hitCore.Hardware = value;
        }

        /// <summary>
        /// The dispatcher the core hands its measured data to.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get => m_hitCore.Dispatcher;
            set => m_hitCore.Dispatcher = value;
        }

        public HitStandard Standard
        {
            get => m_hitSettings.GeneralHitSettings.Standard;
            set => m_hitSettings.GeneralHitSettings.Standard = value;
        }

        public IHitHearingAid HearingAid
        {
            get => m_hearingAid;
            set => SetProperty(value, ref m_hearingAid);
        }

        public IHitBatteryPill BatteryPill => m_hitCore.BatteryPill;

        /// <summary>
        /// HFA of the OSPL90 curve [dB SPL], shared by the tests that measure or need it.
        /// </summary>
        public double? Ospl90Hfa
        {
            get => m_ospl90Hfa;
            set => SetProperty(value, ref m_ospl90Hfa);
        }

        /// <summary>
        /// HFA of the full-on gain [dB].
        /// </summary>
        public double? FogHfa
        {
            get => m_fogHfa;
            set => SetProperty(value, ref m_fogHfa);
        }

        public bool IsActive => m_isActive;

        public void Activate()
        {
            if (m_isActive)
                return;
            m_hitCore.Activate();
            m_isActive = true;
            OnPropertyChanged(nameof(IsActive));
        }

        /// <summary>
        /// A running test is stopped before the core is deactivated.
        /// </summary>
        public void Deactivate()
        {
            if (!m_isActive)
                return;
            foreach (var test in m_tests.Values)
            {
                if (test.IsRunning)
                    test.Stop();
            }
            m_hitCore.Deactivate();
            m_isActive = false;
            OnPropertyChanged(nameof(IsActive));
        }

        /// <summary>
        /// The test of the given kind; the same instance on every call. Null for a kind the box does not run.
        /// </summary>
        public T GetTest<T>() where T : IHitTest
        {
            if (!m_tests.TryGetValue(typeof(T), out var test))
            {
                if (!s_testFactories.TryGetValue(typeof(T), out var factory))
                    return default;
                test = factory(this);
                test.PropertyChanged += OnTestPropertyChanged;
                m_tests[typeof(T)] = test;
            }
            return (T)test;
        }

        private void OnTestPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            TestPropertyChanged?.Invoke(sender, args);
        }
    }
}
