/*
 * Builds the printable graph of real-ear or live speech map measurements for one or both ears,
 * with target curves, audiogram overlays, MPO curves and a speech banana laid over them. Setting
 * Sessions picks the audiometry session and the left and right REM sessions, indexed 0 and 1 like
 * every per-ear array here. UpdateCurves then rebuilds the visible curves from those sessions for
 * each shown ear, creating target calculators when they are missing. Changing TestId rebuilds the
 * curve type choices, the calculators and the curves, in that order. Nothing is drawn until Load
 * has read the settings, because every rebuild returns early while RemSettings is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Lsm;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.Lsm;
using Common.Data.Rem.Mpo;
using Common.Data.Rem.ReXr;
using Common.Data.Rem.Recd;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Extensions;
using Common.TargetCalculator;
using Common.Data.Helpers.Calc;
using Newtonsoft.Json;
using Color = System.Windows.Media.Color;

namespace Common.Print.ViewModels.Rem
{
    /// <summary>
    /// Only members marked JsonProperty are written to a template: TestId, the active curve type
    /// and ShowMpo here, plus whatever the base classes mark.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public abstract class RemDataPrintElementViewModel : PrintElementEarsideViewModel, IRemDataViewModel
    {
        /// <summary>
        /// Three-state mode: false offers only REM tests, true offers only the live speech map, and
        /// null offers both.
        /// </summary>
        private readonly bool? m_supportLsm;
        /// <summary>
        /// The current test decides the curve type choices, which data set is drawn, which
        /// prescription is used and whether the overlays apply.
        /// </summary>
        protected TestId m_testId;
        /// <summary>
        /// The ten REM tests offered when the element is not limited to the live speech map. When
        /// the mode is null, the constructor appends LiveSpeechMap to this same list.
        /// </summary>
        private readonly List<TestId> m_remTestIds = new List<TestId>(10)
        {
            TestId.REUR,
            TestId.REUG,
            TestId.REIG,
            TestId.REAR,
            TestId.REAG,
            TestId.REOR,
            TestId.REOG,
            TestId.Rear_Both,
            TestId.RECD,
            TestId.MPO,
        };

        /// <summary>
        /// The list exposed through TestIds. It is fixed by the constructor, and CloneTo appends to
        /// it.
        /// </summary>
        private readonly List<TestId> m_testIds;

        protected RemCurveType m_remCurveType = RemCurveType.Gain;
        protected LsmCurveType m_lsmCurveType = LsmCurveType.Ltas;

        /// <summary>
        /// Session whose ModuleId is Aud; its tone audiometry data set feeds the targets, the
        /// audiogram overlays and the speech banana.
        /// </summary>
        protected ISession m_audSession;
        /// <summary>
        /// REM sessions per ear, index 0 left and 1 right. An entry stays null when Sessions has no
        /// REM session for that ear.
        /// </summary>
        protected ISession[] m_remSession = new ISession[2];
        /// <summary>
        /// One target calculator per ear, indexed like m_remSession. Replacing an entry through
        /// LeftTargetCalculator or RightTargetCalculator raises PropertyChanged, which refreshes
        /// that ear's targets.
        /// </summary>
        protected readonly ITargetCalculator[] m_targetCalculator = new ITargetCalculator[2];
        protected readonly ObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels = new ObservableCollection<AudiogramCurveViewModel>();
        protected SpeechBananaTransform m_speechBananaTransform;
        protected readonly ObservableCollection<IRemCurveViewModel> m_visibleRemCurves = new ObservableCollection<IRemCurveViewModel>();
        /// <summary>
        /// Per-ear target lists. Their base collection is the list of input levels taken from the
        /// target overlay settings, and each level is converted into one target curve view model.
        /// </summary>
        protected readonly ConverterObservableCollection<int, ITargetCurveViewModel>[] m_targets = new ConverterObservableCollection<int, ITargetCurveViewModel>[2];
        /// <summary>
        /// Joins both ears' target lists into the single collection exposed as Targets.
        /// </summary>
        protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;
        /// <summary>
        /// Hands out curve colors by creation time. It is reset at the start of every UpdateCurves,
        /// before new colors are assigned.
        /// </summary>
        protected readonly ColorPool m_colorPool = new ColorPool(1);
        /// <summary>
        /// Only true shows MPO curves; null and false both hide them.
        /// </summary>
        protected bool? m_showMpo;
        /// <summary>
        /// Tells the view whether the MPO switch applies. It is recomputed from the test and the
        /// curve type rather than serialized.
        /// </summary>
        protected bool m_useShowMpo;


        /// <summary>
        /// Called from Load only when not printing and no settings view exists yet.
        /// </summary>
        protected abstract Control CreateSettingsView();

        /// <summary>
        /// When true, the speech banana is removed from the graph.
        /// </summary>
        [CloneIgnore]
        protected abstract bool IsGainCurveType { get; }

        // Rem
        public RemDataPrintElementViewModel(bool? supportLsm = null)
        {
            // Placeholder choices; UpdateCurveTypes below replaces them with the choices of the
            // starting test.
            RemCurveTypes = new ObservableCollection<RemCurveType>
            {
                RemCurveType.Gain
            };

            LsmCurveTypes = new ObservableCollection<LsmCurveType>
            {
                LsmCurveType.Peaks,
                LsmCurveType.Ltas
            };

            // The level start is handed to the graph as StartY on every UpdateCurves.
            DefaultLevelStart = 20;
            DefaultLevelRange = 120;
            GroupId = PrintElementGroupId.Rem;
            m_supportLsm = supportLsm;

            // REM-only mode starts on REAR.
            if (m_supportLsm == false)
            {
                m_testId = TestId.REAR;
                m_testIds = m_remTestIds;
            }
            // LSM-only mode offers the live speech map alone.
            if (m_supportLsm == true)
            {
                m_testId = TestId.LiveSpeechMap;
                m_testIds = new List<TestId>(1)
                {
                    TestId.LiveSpeechMap
                };
            }
            // Mixed mode appends LiveSpeechMap to the REM list, making eleven choices, and starts
            // on REAR.
            if (!m_supportLsm.HasValue)
            {
                m_testIds = m_remTestIds;
                m_testIds.Add(TestId.LiveSpeechMap);
                m_testId = TestId.REAR;
            }

            m_earside = Earside.Left;

            // Each ear converts an input level into a target curve. TestId is read at conversion
            // time, so the current curve type is used. The base collection stays null until
            // UpdateCurves assigns the overlay's target levels.
            m_targets[0] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => CreateTargetCurveViewModel(ToFittingCurveType(TestId), Earside.Left, inputLevel));
            m_targets[1] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => CreateTargetCurveViewModel(ToFittingCurveType(TestId), Earside.Right, inputLevel));
            m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(new List<IObservableCollection<ITargetCurveViewModel>> { m_targets[0], m_targets[1] });

            // RemSettings is still null here, so the curve type setters this triggers reach
            // UpdateCurves, which returns before touching the speech banana transform created on
            // the next line.
            UpdateCurveTypes();
            m_speechBananaTransform = new SpeechBananaTransform();
            // Refreshes an ear's targets whenever its calculator property is replaced.
            PropertyChanged += OnRemPrintElementViewModelPropertyChanged;
            ToggleCurveTypeCommand = new ManualCommand(ToggleCurveType);
        }

        /// <summary>
        /// True in LSM-only and mixed modes.
        /// </summary>
        public bool SupportLsm => !m_supportLsm.HasValue || (m_supportLsm.HasValue && m_supportLsm.Value);

        /// <summary>
        /// True in REM-only and mixed modes.
        /// </summary>
        public bool SupportRem => !m_supportLsm.HasValue || (m_supportLsm.HasValue && !m_supportLsm.Value);

        public bool SupportRemLsm => !m_supportLsm.HasValue;

        /// <summary>
        /// Decided by the test alone, so switching TestId flips between the REM and LSM halves of
        /// every property below.
        /// </summary>
        public bool IsLsm => m_testId.IsFittingLSM();

        public bool IsRem => !IsLsm;

        [CloneIgnore]
        public RemGraphViewModel RemGraphViewModel { get; protected set; }

        [CloneIgnore] public ObservableCollection<RemCurveType> RemCurveTypes { get; }

        [CloneIgnore] public ObservableCollection<LsmCurveType> LsmCurveTypes { get; }

        // Written after TestId, so a template read back sets the test, whose setter resets the
        // type to the test's default, before the type.
        [JsonProperty(Order = 1)]
        public RemCurveType RemCurveType
        {
            get => m_remCurveType;
            set
            {
                // The early return on an equal value is why UpdateRemCurveTypes first sets
                // Undefined: re-picking the old type still rebuilds the curves.
                if (value == m_remCurveType)
                {
                    return;
                }

                m_remCurveType = value;

                // Curves are rebuilt with the new type first. Existing ReXr curves are then
                // switched as well, except MPO curves, which always stay drawn as SPL.
                UpdateCurves();

                foreach (var remCurveViewModel in m_visibleRemCurves)
                {
                    if (remCurveViewModel is ReXrCurveViewModel reXrCurveViewModel)
                    {
                        if (reXrCurveViewModel.TestId != TestId.MPO)
                            reXrCurveViewModel.CurveType = m_remCurveType.ToDrawnCurveType();
                    }
                }

                OnPropertyChanged();
            }
        }

        [JsonProperty]
        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            set
            {
                if (value == m_lsmCurveType)
                {
                    return;
                }
                m_lsmCurveType = value;

                // Rebuilds the curves, then switches any LSM curves still listed to the new LSM
                // curve type.
                UpdateCurves();

                foreach (var remCurveViewModel in VisibleRemCurves)
                {
                    if (remCurveViewModel is LsmCurveViewModel lsmCurveViewModel)
                    {
                        lsmCurveViewModel.LsmCurveType = m_lsmCurveType;
                    }
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Newtonsoft's ShouldSerialize convention writes only the curve type of the active mode.
        /// </summary>
        public bool ShouldSerializeLsmCurveType() => IsLsm;
        public bool ShouldSerializeRemCurveType() => IsRem;

        /// <summary>
        /// The LSM branch ignores the argument. The REM branch maps the REM curve type using the
        /// data set id of the given test. IsLsm is taken from the current test, not from the
        /// argument.
        /// </summary>
        protected FittingCurveType ToFittingCurveType(TestId testId) => IsLsm ? LsmCurveType.ToFittingCurveType() : RemCurveType.ToFittingCurveType(testId.ToDataSetId());

        protected virtual int DefaultLevelStart { get; }

        protected virtual int DefaultLevelRange { get; }

        public override bool Load(bool printing)
        {
            // The base load runs first; the settings read next make the early-return guards pass.
            base.Load(printing);

            RemSettings = SettingsManager.GetSetting<RemSettings>();
            AudSettings = SettingsManager.GetSetting<AudSettings>();
            FittingSettings = SettingsManager.GetSetting<FittingSettings>();

            // Can only switch MPO on: a setting that is off leaves a restored ShowMpo unchanged.
            if (MpoOverlaySettings?.ShowMpo == true)
            {
                ShowMpo = true;
            }

            // Graph, legend and curves are rebuilt now that the settings exist.
            UpdateGraphView();
            UpdateLegend();
            UpdateCurves();

            if (!printing)
            {
                if (SettingsView == null)
                    SettingsView = CreateSettingsView();
            }

            // UpdateCurveTypes resets the REM type to the test's default, so the deserialized type
            // is saved first. For example, REAR with Spl: the reset picks Gain, Spl is still
            // offered, so Spl is set back and UseShowMpo becomes true.
            var restoredRemCurveType = m_remCurveType;
            UpdateCurveTypes();
            if (IsRem && restoredRemCurveType != m_remCurveType && RemCurveTypes.Contains(restoredRemCurveType))
            {
                RemCurveType = restoredRemCurveType;
                UseShowMpo = TestId == TestId.REAR && RemCurveType.IsLikeSpl();
            }

            return true;
        }

        /// <summary>
        /// LiveRemCurves and MpoCurves below return null in this element.
        /// </summary>
        public IObservableCollection<IRemCurveViewModel> VisibleRemCurves => m_visibleRemCurves;

        public IObservableCollection<IRemCurveViewModel> LiveRemCurves => null;

        public IObservableCollection<ITargetCurveViewModel> Targets => m_mergedTargets;

        public IObservableCollection<AudiogramCurveViewModel> Audiograms => m_audiogramCurveViewModels;

        public IObservableCollection<IRemCurveViewModel> MpoCurves => null;

        protected override void OnEarsideChanged()
        {
            // Ignored until content and settings are loaded. After that, a new ear selection
            // redraws both the graph and the curves.
            if (Content == null || RemSettings == null)
            {
                return;
            }
            UpdateGraphView();
            UpdateCurves();
        }

        /// <summary>
        /// Refreshes only the ear whose calculator property changed.
        /// </summary>
        private void OnRemPrintElementViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(LeftTargetCalculator):
                    m_targets[0].Update();
                    break;

                case nameof(RightTargetCalculator):
                    m_targets[1].Update();
                    break;
            }
        }

        /// <summary>
        /// The first tone audiometry entry of the Aud session. It is null when there is no session
        /// or that entry is not an AudiometryDataSet.
        /// </summary>
        public AudiometryDataSet AudDataSet => m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as AudiometryDataSet;

        public ITargetCalculator LeftTargetCalculator
        {
            get
            {
                return m_targetCalculator[0];
            }
            protected set
            {
                // SetProperty raises the change that OnRemPrintElementViewModelPropertyChanged
                // turns into a refresh of the left targets.
                SetProperty(value, ref m_targetCalculator[0]);
            }
        }

        public ITargetCalculator RightTargetCalculator
        {
            get
            {
                return m_targetCalculator[1];
            }
            protected set
            {
                SetProperty(value, ref m_targetCalculator[1]);
            }
        }

        /// <summary>
        /// Side 0 is left; any other value sets the right ear.
        /// </summary>
        protected void SetTargetCalculator(int side, ITargetCalculator calc)
        {
            if (side == 0)
            {
                LeftTargetCalculator = calc;
            }
            else
            {
                RightTargetCalculator = calc;
            }
        }

        /// <summary>
        /// Only 0 and 1 are valid; any other index throws IndexOutOfRangeException.
        /// </summary>
        protected ITargetCalculator GetTargetCalculator(int side)
        {
            return m_targetCalculator[side];
        }

        /// <summary>
        /// Builds a fresh calculator per ear for the current configuration's prescription. A null
        /// result is stored too, which clears that ear's calculator.
        /// </summary>
        protected void UpdateTargetCalculators()
        {
            if (Content == null || RemSettings == null)
            {
                return;
            }

            for (int i = 0; i < 2; i++)
            {
                if (Content == null || RemSettings == null)
                {
                    return;
                }

                // PrescriptionTestId depends on the test, so the calculator type changes when
                // switching between REIG, LSM and the other REM tests.
                var targetCalculator = TargetCalculatorManager.CreateTargetCalculator(FittingSettings.GetPrescriptionType(PrescriptionTestId));
                if (targetCalculator != null)
                {
                    targetCalculator.Earside = i.ToEarside();
                    targetCalculator.Settings = FittingSettings;
                    targetCalculator.DataSet = AudDataSet;

                    // REUG for the target calculator comes from the first curve of this ear's
                    // REUR data set; with no REM session, no such data set or no curve,
                    // Reug is null.
                    targetCalculator.Reug = ((ReXrDataSet)m_remSession[i]?.FirstOrDefault(n => n.TestId == TestId.REUR))?.FirstOrDefault()?.Points.Select(p => new GainPoint(p.Frequency, p.Gain)).ToList();
                }
                // Goes through the property setter, so each ear's targets are refreshed right
                // away.
                SetTargetCalculator(i, targetCalculator);
            }
        }

        /// <summary>
        /// Empties both lists and refills only the one for the active mode, so the hidden mode's
        /// list stays empty.
        /// </summary>
        protected virtual void UpdateCurveTypes()
        {
            RemCurveTypes.Clear();
            LsmCurveTypes.Clear();

            if (IsRem)
            {
                UpdateRemCurveTypes();
                // Raised even when the value is unchanged, so bound selectors pick up the new
                // list.
                OnPropertyChanged(nameof(RemCurveType));
            }
            else
            {
                LsmCurveTypes.Add(LsmCurveType.Peaks);
                LsmCurveTypes.Add(LsmCurveType.Ltas);

                // Falls back to Ltas if the current LSM type is not one of the two offered.
                if (!LsmCurveTypes.Contains(LsmCurveType))
                    LsmCurveType = LsmCurveType.Ltas;

                OnPropertyChanged(nameof(LsmCurveType));
            }
        }

        /// <summary>
        /// Picks the REM curve types the current test supports and selects that test's default.
        /// </summary>
        private void UpdateRemCurveTypes()
        {
            RemCurveTypes.Clear();

            if (!IsRem || TestId == TestId.Undefined)
            {
                return;
            }

            // Resetting to Undefined first forces the setter to run again below even if the old type
            // is picked back, so curves are rebuilt with the new test.
            RemCurveType = RemCurveType.Undefined;

            // Both-ear and response tests offer gain and SPL; REOG, REUG and REAG offer gain only;
            // REIG and RECD offer gain difference; MPO offers SPL. Any other test id throws.
            switch (TestId)
            {
                case TestId.REUR:
                case TestId.REAR:
                case TestId.REOR:
                case TestId.Rear_Both:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    RemCurveTypes.Add(RemCurveType.Spl);
                    RemCurveType = RemCurveType.Gain;
                    break;

                case TestId.REOG:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    RemCurveType = RemCurveType.Gain;
                    break;

                case TestId.REUG:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    RemCurveType = RemCurveType.Gain;
                    break;

                case TestId.REAG:
                    RemCurveTypes.Add(RemCurveType.Gain);
                    RemCurveType = RemCurveType.Gain;
                    break;

                case TestId.REIG:
                case TestId.RECD:
                    RemCurveTypes.Add(RemCurveType.GainDiff);
                    RemCurveType = RemCurveType.GainDiff;
                    break;

                case TestId.MPO:
                    RemCurveTypes.Add(RemCurveType.Spl);
                    RemCurveType = RemCurveType.Spl;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Guards against a selected type that is not in the list by taking the first choice,
            // or the enum default if the list is empty.
            if (!RemCurveTypes.Contains(RemCurveType))
                RemCurveType = RemCurveTypes.FirstOrDefault();

            // The MPO toggle is offered only for the REAR with an SPL-like curve, where MPO curves
            // share the SPL axis.
            UseShowMpo = TestId == TestId.REAR && RemCurveType.IsLikeSpl();
        }

        /// <summary>
        /// REOR and REOG follow the REOR settings and REIG follows the REIG settings; every other
        /// test never shows REUR. Needs RemSettings to be loaded.
        /// </summary>
        protected bool ShowReur
        {
            get
            {
                switch (TestId)
                {
                    case TestId.REOR:
                    case TestId.REOG:
                        return RemSettings.ReorSettings.ShowReur;

                    case TestId.REIG:
                        return RemSettings.ReigSettings.ShowReur;
                }

                return false;
            }
        }

        /// <summary>
        /// Serialized; a change rebuilds the curves so MPO curves appear or disappear.
        /// </summary>
        [JsonProperty]
        public bool? ShowMpo
        {
            get => m_showMpo;
            set
            {
                if (SetProperty(value, ref m_showMpo))
                {
                    UpdateCurves();
                }
            }
        }

        public bool UseShowMpo
        {
            get => m_useShowMpo;
            set => SetProperty(value, ref m_useShowMpo);
        }

        /// <summary>
        /// Every REM test reads its threshold and UCL switches from the REAR settings; LSM reads
        /// them from the live speech map settings.
        /// </summary>
        protected IRemThresholdOverlaySettings ThresholdOverlaySettings => IsRem ? (IRemThresholdOverlaySettings) RemSettings.RearSettings : LsmSettings.LiveSpeechMapSettings;

        /// <summary>
        /// REIG has its own target settings, every other REM test uses the REAR ones, and LSM uses
        /// the live speech map ones.
        /// </summary>
        protected IRemTargetOverlaySettings TargetOverlaySettings => IsRem ? TestId == TestId.REIG ? (IRemTargetOverlaySettings) RemSettings.ReigSettings : (IRemTargetOverlaySettings) RemSettings.RearSettings: LsmSettings.LiveSpeechMapSettings;

        protected IRemMpoOverlaySettings MpoOverlaySettings => IsRem ? (IRemMpoOverlaySettings) RemSettings.RearSettings : RemSettings.RearSettings;

        /// <summary>
        /// The calculator is looked up by ear index when the view model is created. Speech-o-gram
        /// drawing is asked for only in LSM mode with that setting on.
        /// </summary>
        protected TargetCurveViewModel CreateTargetCurveViewModel(FittingCurveType curveType, Earside earside, int inputLevel)
        {
            return new TargetCurveViewModel(
                curveType,
                m_targetCalculator[earside.Index()],
                inputLevel,
                earside,
                isSpeechOGram: IsLsm && LsmSettings?.LiveSpeechMapSettings?.ShowSpeechOGram == true);
        }

        protected virtual void UpdateCurves()
        {
            // Before Load, RemSettings is null and nothing is rebuilt.
            if (Content == null || RemSettings == null)
            {
                return;
            }

            if (RemGraphViewModel != null)
            {
                RemGraphViewModel.RemSettings = RemSettings;
                RemGraphViewModel.StartY = DefaultLevelStart;
            }

            // Calculators are created lazily, only when either ear lacks one and the audiometry
            // data set holds at least one curve.
            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is AudiometryDataSet audiometryDataSet)
            {
                if (m_targetCalculator[0] == null || m_targetCalculator[1] == null)
                {
                    if (audiometryDataSet.FirstOrDefault() != null)
                    {
                        UpdateTargetCalculators();
                    }
                }
            }

            if (m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is AudiometryDataSet aDataSet)
            {
                // Threshold and UCL overlays are rebuilt for the ears currently shown.
                UpdateAudiometryCurves(aDataSet, AudSettings, ThresholdType.Threshold, ThresholdOverlaySettings.ShowThreshold, m_earside);
                UpdateAudiometryCurves(aDataSet, AudSettings, ThresholdType.UCL, ThresholdOverlaySettings.ShowUcl, m_earside);
            }

            // Curves are rebuilt from scratch every time, so curve view models are new objects
            // after each call.
            m_visibleRemCurves.Clear();

            m_colorPool.Reset();
            // draw all REM
            for (int earsideIndex = 0; earsideIndex < 2; earsideIndex++)
            {
                // Skips an ear the element does not show; Both includes both indices.
                if (!m_earside.Includes(earsideIndex))
                {
                    continue;
                }

                m_targets[earsideIndex].Update();

                // idx: 0 - L, 1 - R
                Earside curEarside = earsideIndex.ToEarside();

                // load REUR
                var reurCurveData = (ShowReur || m_testId.RequireReur()) ? (m_remSession[earsideIndex]?.FirstOrDefault(n => n.TestId == TestId.REUR) as ReXrDataSet)?.FirstOrDefault() : null;
                // The target levels set on the overlay become this ear's input levels, one target
                // curve per level.
                m_targets[earsideIndex].BaseCollection = TargetOverlaySettings.TargetLevels;

                // add REUR
                if (ShowReur && reurCurveData != null)
                {
                    // The REUR curve is drawn only when the settings ask for it and this ear has
                    // one.
                    m_visibleRemCurves.Add(CreateRemCurveViewModel(TestId.REUR, reurCurveData, curEarside));
                }

                // Tests that need REUR as a base are drawn only when an REUR curve exists; other
                // tests are drawn regardless.
                if (!m_testId.RequireReur() || reurCurveData != null)
                {
                    // add Other REM
                    IDataSet dataSet = m_remSession[earsideIndex]?.FirstOrDefault(n => n.TestId == m_testId.ToDataSetId());

                    // A data set that does not enumerate BaseRemCurveData draws nothing for this
                    // ear.
                    if (dataSet is IEnumerable<BaseRemCurveData> dataSetAsList)
                    {
                        foreach (BaseRemCurveData remCurveData in dataSetAsList)
                        {
                            // The REUR curve is passed as base gain; CreateRemCurveViewModel uses
                            // it only for REM tests other than REUR, REUG, MPO and RECD.
                            RemCurveViewModel curveViewModel = CreateRemCurveViewModel(TestId, remCurveData, curEarside, reurCurveData);

                            if (curveViewModel != null)
                                m_visibleRemCurves.Add(curveViewModel);
                        }
                    }

                    // MPO curves are only added for the REAR and Lsm, once per shown ear.
                    switch (m_testId)
                    {
                        case TestId.REAR:
                        case TestId.LiveSpeechMap:
                            UpdateMpoCurves(curEarside);
                            break;
                    }
                }
            }

            // Legend, banana and graph are refreshed last, after all curves and overlays are in
            // place.
            UpdateLegend();
            UpdateSpeechBanana(true);
            UpdateGraphView();
        }

        /// <summary>
        /// Returns null rather than an empty list when no curve was made. For both ears, it calls
        /// itself once per ear and joins the results, left first.
        /// </summary>
        protected IList<IRemCurveViewModel> CreateMpoCurves(Earside earside)
        {
            IList<IRemCurveViewModel> result = null;

            if (earside.IsBinaural())
            {
                for (int i = 0; i < 2; i++)
                {
                    IList<IRemCurveViewModel> curves = CreateMpoCurves(i.ToEarside());

                    if (curves != null)
                    {
                        if (result == null)
                        {
                            result = new List<IRemCurveViewModel>();
                        }

                        result.AddRange(curves);
                    }
                }
            }
            else
            {
                var idx = earside.Index();
                // Only MPO data sets of this ear's REM session that enumerate BaseRemCurveData
                // give curves.
                if (m_remSession[idx]?.FirstOrDefault(n => n.TestId == TestId.MPO) is IEnumerable<BaseRemCurveData> list)
                {
                    foreach (BaseRemCurveData item in list)
                    {
                        RemCurveViewModel curveViewModel = CreateRemCurveViewModel(TestId.MPO, item, earside);

                        if (curveViewModel != null)
                        {
                            if (result == null)
                            {
                                result = new List<IRemCurveViewModel>();
                            }

                            result.Add(curveViewModel);
                         }
                    }
                }
            }

            return result;
        }

        protected virtual void UpdateMpoCurves(Earside earside)
        {
            // Null and false both leave MPO curves out.
            if (ShowMpo == true)
            {
                IList<IRemCurveViewModel> curves = CreateMpoCurves(earside);
                if (curves != null)
                {
                    m_visibleRemCurves.AddRange(curves);
                }
            }
        }

        /// <summary>
        /// Picks the view model kind by test. RECD with RecdCurveData gives a RECD curve; MPO gives
        /// an SPL curve; REUR and REUG use the REUG form of the curve type; other REM tests use the
        /// current type with base gain; LSM gives an LSM curve. RECD data of another type falls
        /// through to the REM branch.
        /// </summary>
        protected RemCurveViewModel CreateRemCurveViewModel(TestId testId, BaseRemCurveData curveData, Earside earside, RemCurveData baseGain = null)
        {
            RemCurveViewModel result;

            // create RecdCurveViewModel
            if (testId == TestId.RECD)
            {
                if (curveData is RecdCurveData recdCurveData)
                {
                    result = new RecdCurveViewModel(
                       recdCurveData,
                       RecdCurveType.RECD,
                       earside,
                       GeneralRemSettings.InterpolationMethod,
                       GeneralRemSettings.SmoothIndex);
                    return result;
                }
            }

            if (testId == TestId.MPO)
            {
                // MPO curves use log interpolation, show dots and are colored by signal level,
                // with 90 used when the conditions or the level are missing.
                result = new ReXrCurveViewModel(
                    (curveData as RemCurveData),
                    RemCurveType.Spl.ToDrawnCurveType(),
                    earside,
                    TestId.MPO.ToShortString(),
                    InterpolationMethod.Log,
                    0,
                    (RemCurveData)null)
                {
                    ShowDots = true,
                    Color = MpoCurveData.GetMpoColor(curveData.Conditions?.SignalLevel ?? 90d)
                };
                return result;
            }

            if (IsRem)
            {
                var remCurveData = curveData as RemCurveData;
                if (testId == TestId.REUR || testId == TestId.REUG)
                {
                    // REUR curves use the REUG form of the current curve type; a gain type is
                    // labeled REUG, otherwise REUR.
                    result = new ReXrCurveViewModel(remCurveData, RemCurveType.ToREUG().ToDrawnCurveType(), earside, RemCurveType.ToREUG().IsGain() ? TestId.REUG : TestId.REUR, GeneralRemSettings.InterpolationMethod, RemSettings.GeneralRemSettings.SmoothIndex, null);
                    // A color already set by the view model is kept; otherwise the pool picks one
                    // by the curve's creation time.
                    if (!result.Color.HasValue)
                        result.Color = m_colorPool.GetColor(curveData.CreateTime);
                }
                else
                {
                    result = new ReXrCurveViewModel(remCurveData, RemCurveType.ToDrawnCurveType(), earside, testId, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex, baseGain);
                    if (!result.Color.HasValue)
                        result.Color = m_colorPool.GetColor(curveData.CreateTime);
                }
            }
            else
            {
                // Uses the shared LSM curve type so all LSM curves switch together when it
                // changes.
                result = new LsmCurveViewModel((curveData as LsmCurveData), LsmCurveType, earside, GeneralRemSettings.InterpolationMethod, GeneralRemSettings.SmoothIndex);

                if (!result.Color.HasValue)
                    result.Color = m_colorPool.GetColor(curveData.CreateTime);
            }


            return result;
        }

        protected void UpdateAudiometryCurves(AudiometryDataSet audiometryDataSet, AudSettings audSettings, ThresholdType thresholdType, bool show, Earside showEarside = Earside.Both)
        {
            // Removes the old curves of this threshold type for the affected ears first, so
            // repeated calls never stack duplicates. With show false, they simply stay removed.
            m_audiogramCurveViewModels.RemoveAll(c => c.AudiometryCurveData.ThresholdType == thresholdType && showEarside.Includes(c.AudiometryCurveData.Earside));

            if (show)
            {
                AudiometryCurveData audiometryCurveData = null;
                for (var earsideIdx = 0; earsideIdx < 2; earsideIdx++)
                {
                    if (showEarside.Includes(earsideIdx))
                    {
                        Earside earside = earsideIdx.ToEarside();
                        audiometryCurveData = null;
                        // For SPL prescriptions the HL audiogram is converted to SPL; for other
                        // types thresholds and UCL come from the target calculator in dB SPL.
                        if (FittingSettings.GetPrescriptionType(PrescriptionTestId) == FittingPrescriptionType.Spl)
                        {
                            // With an SPL prescription, the HL audiogram is converted to SPL. A
                            // missing UCL is predicted from the HL threshold.
                            audiometryCurveData = audiometryDataSet?.GetCommonAudiogram(earside, null, thresholdType, AudioMode.HL);
                            if (audiometryCurveData != null)
                            {
                                audiometryCurveData = HL2SPLCalculator.HL2SPL(audiometryCurveData);
                            }
                            else if (thresholdType == ThresholdType.UCL)
                            {
                                audiometryCurveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(earside, null, ThresholdType.Threshold, AudioMode.HL));
                            }
                        }
                        else
                        {
                            var targetCalculator = GetTargetCalculator(earsideIdx);
                            // Thresholds ask the calculator for the AC curve in SPL and UCL asks
                            // for the UCL curve in SPL. A missing calculator or an empty result
                            // gives no curve.
                            FittingCurveType curveType = thresholdType ==
                                                         ThresholdType.Threshold
                                ? FittingCurveType.AcInSpl
                                : FittingCurveType.UclInSpl;
                            IList<FittingPoint> targetCurve = targetCalculator?.CalculateTarget(curveType);

                            if (targetCurve?.Count > 0)
                            {
                                audiometryCurveData = new AudiometryCurveData
                                {
                                    Earside = earside,
                                    ThresholdType = thresholdType
                                };
                                foreach (FittingPoint item in targetCurve)
                                {
                                    // Gains are rounded away from zero to whole dB: 62.5 gives 63
                                    // and -2.5 gives -3. Every point is marked as heard.
                                    audiometryCurveData.Add(new AudiometryDataPoint
                                    {
                                        Frequency = item.Frequency,
                                        Level = (int)Math.Round(item.Gain, MidpointRounding.AwayFromZero),
                                        Status = AudStatus.Heard
                                    });
                                }
                            }
                            else if (thresholdType == ThresholdType.UCL)
                            {
                                // A UCL that the calculator cannot give is predicted from the HL
                                // threshold instead.
                                audiometryCurveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(earside, null, ThresholdType.Threshold, AudioMode.HL));
                            }
                        }

                        // The audiogram overlay is shown only for the REAR and Lsm, though the old
                        // curves above are removed for every test.
                        if (m_testId == TestId.REAR || m_testId == TestId.LiveSpeechMap)
                        {
                            if (audiometryCurveData != null)
                            {
                                m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(audiometryCurveData, audSettings, null));
                            }
                        }
                    }
                }
            }

            
            // The banana is recomputed, since it depends on the audiogram shown.
            UpdateSpeechBanana(true);
        }

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                // Sessions are found by module and ear. The first match is used, and a missing one
                // gives null.
                base.Sessions = value;

                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                    m_remSession[0] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Left);
                    m_remSession[1] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Rem && n.Earside == Earside.Right);
                }
                // Curves are redrawn at once from the new sessions.
                UpdateCurves();
            }
        }

        [JsonIgnore]
        [CloneIgnore]
        public RemSettings RemSettings { get; protected set; }

        [JsonIgnore]
        [CloneIgnore]
        public GeneralRemSettings GeneralRemSettings => RemSettings?.GeneralRemSettings;

        [JsonIgnore]
        [CloneIgnore]
        public LsmSettings LsmSettings => RemSettings?.LsmSettings;

        [JsonIgnore]
        [CloneIgnore]
        public AudSettings AudSettings { get; protected set; }

        [JsonIgnore]
        [CloneIgnore]
        public FittingSettings FittingSettings { get; protected set; }

        /// <summary>
        /// Curve types go first so the type fits the new test. Calculators come next, because the
        /// prescription depends on the test. Curves are drawn last with both in place.
        /// </summary>
        private void UpdateTestId()
        {
            UpdateCurveTypes();
            UpdateTargetCalculators();
            UpdateCurves();

            OnPropertyChanged(nameof(IsRem));
            OnPropertyChanged(nameof(IsLsm));
        }

        [JsonProperty]
        public TestId TestId
        {
            get => m_testId;
            set
            {
                if (value == m_testId)
                {
                    return;
                }
                m_testId = value;

                // Clears the banana's audiogram so it is not kept for a test without a banana;
                // UpdateSpeechBanana sets it again where it applies.
                m_speechBananaTransform.AudiometryDataSet = null;
                UpdateTestId();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the live list, so CloneTo's AddRange on a clone appends to that clone's own
        /// list.
        /// </summary>
        [CloneIgnore] public List<TestId> TestIds => m_testIds;

        /// <summary>
        /// The fitting settings keep one prescription per configuration: LSM, REIG, and REAR for
        /// every other REM test.
        /// </summary>
        private TestId PrescriptionTestId => IsLsm ? TestId.HeadphoneLsmConfiguration : m_testId == TestId.REIG ? TestId.ReigConfiguration : TestId.RearConfiguration;

        /// <summary>
        /// The LTAS LSM view shifts the banana down by 10 dB; every other view uses no
        /// offset.
        /// </summary>
        [CloneIgnore]
        protected int SpeechBananaOffset => IsLsm && LsmCurveType == LsmCurveType.Ltas ? -10 : 0;

        /// <summary>
        /// Hook for subclasses; it does nothing here.
        /// </summary>
        protected virtual void UpdateGraphView()
        {
        }

        protected virtual void UpdateLegend()
        {
        }

        /// <summary>
        /// Returns whether the banana is shown. It is set up and attached for REAR or LSM with an
        /// SPL prescription and a non-gain curve type; otherwise it is detached from the graph.
        /// </summary>
        protected virtual bool UpdateSpeechBanana(bool recalculate = false)
        {
            bool isSpeechBananaCurveType = false;

            // The banana is shown only for the REAR or Lsm with an SPL prescription and a non-gain
            // curve type; otherwise it is removed from the graph.
            if (TestId == TestId.REAR || TestId == TestId.LiveSpeechMap)
            {
                if (FittingSettings.GetPrescriptionType(PrescriptionTestId) == FittingPrescriptionType.Spl)
                {
                    if (!IsGainCurveType)
                    {
                        isSpeechBananaCurveType = true;
                    }
                }
            }

            if (isSpeechBananaCurveType)
            {
                // The offset is refreshed each time, because the LSM curve type may have changed.
                m_speechBananaTransform.Offset = SpeechBananaOffset;
                m_speechBananaTransform.AudiometryDataSet = AudDataSet;

                if (RemGraphViewModel != null)
                {
                    RemGraphViewModel.SpeechBananaTransform = m_speechBananaTransform;
                }

                // Recomputation is done only on request. Without it, the transform is only
                // reattached with its new offset and data.
                if (recalculate)
                    m_speechBananaTransform.Update();

                return true;
            }

            if (RemGraphViewModel != null)
            {
                RemGraphViewModel.SpeechBananaTransform = null;
            }

            return false;
        }

        protected override void CloneTo(PrintElementViewModel clone)
        {
            // TestId is copied first because its setter resets the curve types. The saved type and
            // its list are then set on top of that. The same audiogram and curve view model
            // objects are added to the clone, not copies.
            base.CloneTo(clone);

            if (clone is RemDataPrintElementViewModel remClone)
            {
                remClone.TestId = TestId;
                remClone.TestIds.AddRange(TestIds);
                remClone.Audiograms.AddRange(m_audiogramCurveViewModels);
                remClone.VisibleRemCurves.AddRange(m_visibleRemCurves);
                if (LiveRemCurves != null)
                {
                    remClone.LiveRemCurves.AddRange(LiveRemCurves);
                }

                if (IsRem)
                {
                    remClone.RemCurveType = m_remCurveType;
                    remClone.RemCurveTypes.AddRange(RemCurveTypes);
                }
                else
                {
                    remClone.LsmCurveType = m_lsmCurveType;
                    remClone.LsmCurveTypes.AddRange(LsmCurveTypes);
                }
            }
        }

        /// <summary>
        /// Steps to the next curve type of the element's list (the REM or the LSM one) and wraps to
        /// the first after the last, as the REM module's tests do.
        /// </summary>
        private void ToggleCurveType()
        {
            // Example: choices Gain and Spl with Spl selected: (1 + 1) % 2 = 0, so Gain. A type
            // missing from the list gives IndexOf -1, so the first choice is picked.
            if (IsRem)
                RemCurveType = RemCurveTypes[(RemCurveTypes.IndexOf(RemCurveType) + 1) % RemCurveTypes.Count];
            else
                LsmCurveType = LsmCurveTypes[(LsmCurveTypes.IndexOf(LsmCurveType) + 1) % LsmCurveTypes.Count];
        }

        /// <summary>
        /// Created once in the constructor and bound to ToggleCurveType.
        /// </summary>
        public ICommand ToggleCurveTypeCommand { get; }
    }
}
