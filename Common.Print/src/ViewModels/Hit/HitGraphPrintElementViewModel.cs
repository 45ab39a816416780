/*
 * Builds a printable HIT graph element from stored sessions. On Load it reads the HIT, REM and
 * fitting settings, builds a HitGraphViewModel and a legend view over itself, then fills the
 * curves. The Sessions setter caches the audiometry session and one HIT session per ear.
 * UpdateCurves takes the data set matching TestId from each shown ear's session, wraps each curve
 * in a view model chosen by test, fits the Y axis and fills the legend. Per-ear target calculators
 * feed two target collections keyed by input level, refreshed when a calculator or CurveType
 * changes. Nothing is drawn until Load has set Content and HitSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Hit;
using Common.Config.TestSettings.Hit.Common;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.Common;
using Common.Data.Hit.EquivInputNoise;
using Common.Data.Hit.FrequencyResponse;
using Common.Data.Hit.HarmonicDistortion;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Hit;
using Common.TargetCalculator;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.EquivalentInputNoise;
using Common.ElvaNia.Module.ViewModels.Hit.FrequencyResponse;
using Common.ElvaNia.Module.ViewModels.Hit.HarmonicDistortion;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Hit
{
    /// <summary>
    /// HIT Printing
    /// </summary>
    /// <seealso cref="Common.Print.ViewModels.Standard.PrintElementEarsideViewModel" />
    /// <seealso cref="Common.ElvaNia.Module.ViewModels.Hit.IHitDataViewModel" />
    /// <seealso cref="Common.ElvaNia.Module.ViewModels.Hit.IHitTargetViewModel" />
    [JsonObject(MemberSerialization.OptIn)]
    public class HitGraphPrintElementViewModel : PrintElementEarsideViewModel, IHitDataViewModel,
                                                 IHitTargetViewModel
    {
        #region Members

        /// <summary>
        /// Default HIT Graph Width
        /// </summary>
        public const double HitDefaultWidth = 400.0;
        /// <summary>
        /// Default Hit Height
        /// </summary>
        public const double HitDefaultHeight = 405.0;

        /// <summary>
        /// Starts as OutputDistortion, the first entry UpdateCurveTypes picks for the starting test
        /// HitGraph; the target converters read it each time they build a curve.
        /// </summary>
        private HitCurveType m_curveType = HitCurveType.OutputDistortion;
        private TestId m_testId = TestId.HitGraph;
        /// <summary>
        /// HIT sessions per ear: slot 0 holds the Left session and slot 1 the Right one, as
        /// assigned in the Sessions setter; UpdateCurves indexes it with the same side loop.
        /// </summary>
        private readonly ISession[] m_hitSession = new ISession[2];
        private ObservableCollection<LegendItemViewModel> m_hitPrintGraphLegendViewModels;
        /// <summary>
        /// First session with the Aud module id; AudDataSet and UpdateCurves search it for the tone
        /// audiometry data set.
        /// </summary>
        private ISession m_audSession;

        #endregion

        #region Calculators

        /// <summary>
        /// Calculator
        /// </summary>
        protected readonly ITargetCalculator[] m_targetCalculator = new ITargetCalculator[2];

        /// <summary>
        /// Targets
        /// </summary>
        protected readonly ConverterObservableCollection<int, ITargetCurveViewModel>[] m_targets =
            new ConverterObservableCollection<int, ITargetCurveViewModel>[2];

        /// <summary>
        /// Merged target curves
        /// </summary>
        protected MergingObservableCollection<ITargetCurveViewModel> m_mergedTargets;

        #endregion

        #region Curve Members

        /// <summary>
        /// Emptied and refilled by every UpdateCurves run that gets past its guard; the legend is
        /// built from it in the same order.
        /// </summary>
        private readonly IObservableCollection<IHitCurveViewModel> m_hitCurveViewModels =
            new ObservableCollection<IHitCurveViewModel>();
        private readonly IObservableCollection<IHitCurveViewModel> m_measurementCurves =
            new ObservableCollection<IHitCurveViewModel>();
        /// <summary>
        /// Exposed as CurveTypes; UpdateCurveTypes clears it and puts in the types allowed for the
        /// current test.
        /// </summary>
        private readonly IObservableCollection<HitCurveType> m_curveTypes =
            new ObservableCollection<HitCurveType> { HitCurveType.InputLevel, HitCurveType.OutputDistortion };
        /// <summary>
        /// Only filled by UpdateAudiometryCurves, and only while the test is SpecialDistortion.
        /// </summary>
        private readonly ObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels =
            new ObservableCollection<AudiogramCurveViewModel>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public HitGraphPrintElementViewModel()
        {
            // Tests this element can show; the TestId setter sends each of them to a case in
            // UpdateCurveTypes, and any other id makes that method throw.
            this.TestIds = new List<TestId>
            {
                TestId.HitGraph, TestId.NearHighLevelClippingIntensity, TestId.NearFrequencyResponse, TestId.NearEquivalentInputNoise,
                TestId.NearHarmonicDistortion, TestId.NearHighLevelClippingFrequency, TestId.SpecialDistortion
            };
            this.Name = PrintModuleResources.HITGraphHeader;
            this.GroupId = PrintElementGroupId.Hit;
            this.StatusText = this.Name;
            this.Earside = Earside.Left;

            // The base collection stays null until UpdateCurves assigns the target levels. Each
            // input level then becomes a left-ear target curve. The lambda reads the curve type
            // and the left calculator when it runs, not when it is created, so later changes show
            // up after Update is called.
            this.m_targets[0] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => new TargetCurveViewModel(
                                                                                                   this.m_curveType.FittingCurveType(), this.LeftTargetCalculator,
                                                                                                   inputLevel, Earside.Left, false,
                                                                                                   this.CurveType == HitCurveType.OutputDistortion));
            // Same as the left collection, but built on the right calculator and Earside.Right.
            this.m_targets[1] = new ConverterObservableCollection<int, ITargetCurveViewModel>(null, inputLevel => new TargetCurveViewModel(
                                                                                                   this.m_curveType.FittingCurveType(), this.RightTargetCalculator,
                                                                                                   inputLevel, Earside.Right, false,
                                                                                                   this.CurveType == HitCurveType.OutputDistortion));
            // Joins both ears' target collections into the single list that Targets exposes.
            this.m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(new List<IObservableCollection<ITargetCurveViewModel>> { this.m_targets[0], this.m_targets[1] });

            // Hooks this element's own change notifications so that calculator and curve type
            // changes refresh the target collections.
            this.PropertyChanged += this.OnHitPrintElementViewModelPropertyChanged;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets the default width.
        /// </summary>
        /// <value>
        /// The default width.
        /// </value>
        public override double? DefaultWidth => HitDefaultWidth;

        /// <summary>
        /// Gets the default height.
        /// </summary>
        /// <value>
        /// The default height.
        /// </value>
        public override double? DefaultHeight => HitDefaultHeight;

        /// <summary>
        /// Updates the graph view.
        /// </summary>
        private void UpdateGraphView()
        {
            // This element is passed as two of the constructor's arguments; it implements both
            // IHitDataViewModel and IHitTargetViewModel, whose curve, audiogram and target
            // collections it exposes.
            this.GraphViewModel = new HitGraphViewModel(this.Earside, this, null, this)
                                      {
                                          IsIcon = true,
                                          IsPrinting = true
                                      };
            // Setting Content comes before any curve work, because UpdateCurves and
            // UpdateTargetCalculators return at once while Content is null.
            this.Content = new PrintHitGraphnLegendView(this);
        }

        /// <summary>
        /// Loads
        /// </summary>
        /// <param name="printing"></param>
        /// <returns></returns>
        public override bool Load(bool printing)
        {
            // The base load runs first; after it come the settings that UpdateCurves and the
            // target calculators depend on.
            base.Load(printing);

            
            this.HitSettings = SettingsManager.GetSetting<HitSettings>();
            this.RemSettings = SettingsManager.GetSetting<RemSettings>();
            this.FittingSettings = SettingsManager.GetSetting<FittingSettings>();
            // A fresh legend collection is set through SetProperty, so bound views see the new
            // instance before UpdateCurves fills it.
            this.HitPrintGraphLegendViewModels = new ObservableCollection<LegendItemViewModel>();
            // Must come before UpdateCurves: the graph view model receives MaxFrequency and the Y
            // range, and Content must be set for the guard in UpdateCurves to pass.
            this.UpdateGraphView();
            this.UpdateCurves();
            if (!printing)
            {
                // The settings view is only created for on-screen editing; a print load skips it.
                this.SettingsView = new HitGraphPrintSettingsView(this);
            }

            // Reports success no matter whether any curve data was found.
            return true;
        }

        /// <summary>
        /// Gets the curve view models.
        /// </summary>
        /// <value>
        /// The curve view models.
        /// </value>
        [JsonIgnore]
        public IObservableCollection<IHitCurveViewModel> VisibleHitCurves => this.m_hitCurveViewModels;

        /// <summary>
        /// Live Hit Curves
        /// </summary>
        [JsonIgnore]
        public IObservableCollection<IHitCurveViewModel> LiveHitCurves => this.m_measurementCurves;

        /// <summary>
        /// Targets.
        /// </summary>
        [JsonIgnore]
        public IObservableCollection<ITargetCurveViewModel> Targets => this.m_mergedTargets;

        /// <summary>
        /// Gets or sets the left target calculator.
        /// </summary>
        /// <value>
        /// The left target calculator.
        /// </value>
        public ITargetCalculator LeftTargetCalculator
        {
            get => this.m_targetCalculator[0];
            // SetProperty raises a change for LeftTargetCalculator, which makes the handler call
            // Update on the left target collection.
            private set => this.SetProperty(value, ref this.m_targetCalculator[0]);
        }

        /// <summary>
        /// Gets or sets the right target calculator.
        /// </summary>
        /// <value>
        /// The right target calculator.
        /// </value>
        public ITargetCalculator RightTargetCalculator
        {
            get => this.m_targetCalculator[1];
            // The change notification makes the handler call Update on the right target
            // collection.
            private set => this.SetProperty(value, ref this.m_targetCalculator[1]);
        }

        /// <summary>
        /// Updates the target calculators.
        /// </summary>
        protected void UpdateTargetCalculators()
        {
            // Side 0 is left and side 1 is right, matching SetTargetCalculator and the two target
            // arrays.
            for (var i = 0; i < 2; i++)
            {
                // Before Load, when Content and HitSettings are still unset, this returns without
                // touching either calculator.
                if (this.Content == null || this.HitSettings == null)
                {
                    return;
                }

                // Both sides get the calculator type named by the prescription in the coupler
                // configuration settings. If the factory returns null, null is still stored below,
                // which clears that side's calculator and its targets.
                var calc = TargetCalculatorManager.CreateTargetCalculator(this.FittingSettings.GetPrescriptionType(TestId.CouplerConfiguration));
                if (calc != null)
                {
                    calc.Earside = i.ToEarside();
                    calc.Settings = this.FittingSettings;
                    // The calculator reads the current tone audiometry data set; this is null when
                    // no Aud session or tone audiometry result is present.
                    calc.DataSet = this.AudDataSet;
                }

                this.SetTargetCalculator(i, calc);
            }
        }

        /// <summary>
        /// Sets the target calculator of a side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="calc">The target calculator.</param>
        public void SetTargetCalculator(int side, ITargetCalculator calc)
        {
            // Any value other than 0 goes to the right side, while GetTargetCalculator indexes the
            // array directly and only accepts 0 or 1.
            if (side == 0)
            {
                this.LeftTargetCalculator = calc;
            }
            else
            {
                this.RightTargetCalculator = calc;
            }
        }

        /// <summary>
        /// Gets the target calculator.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public ITargetCalculator GetTargetCalculator(int side)
        {
            // Indexes the array directly, so only 0 and 1 are valid; any other side throws
            // IndexOutOfRangeException.
            return this.m_targetCalculator[side];
        }

        /// <summary>
        /// Audiometry data set.
        /// </summary>
        public AudiometryDataSet AudDataSet => this.m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) as AudiometryDataSet;

        /// <summary>
        /// Updates the audiogram.
        /// </summary>
        /// <param name="audiometryDataSet">The audiometry data set.</param>
        /// <param name="audSettings">The aud settings.</param>
        /// <param name="thresholdType">Type of the threshold.</param>
        /// <param name="show">if set to <c>true</c> [show].</param>
        /// <param name="earside">The earside.</param>
        protected void UpdateAudiometryCurves(AudiometryDataSet audiometryDataSet, AudSettings audSettings,
                                              ThresholdType thresholdType, bool show, Earside earside = Earside.Both)
        {
            // Existing curves of this threshold type for the affected ears are removed first, so
            // repeated calls replace curves instead of stacking them.
            this.m_audiogramCurveViewModels.RemoveAll(c => c.AudiometryCurveData.ThresholdType == thresholdType &&
                                                                 earside.Includes(c.AudiometryCurveData.Earside));

            // With show false the call only removes; this hides a threshold type that was switched
            // off.
            if (!show)
            {
                return;
            }

            for (var side = 0; side < 2; side++)
            {
                // Sides outside the requested earside are skipped, e.g. Earside.Left runs only
                // side 0.
                if (!earside.Includes(side))
                {
                    continue;
                }

                // Each pass starts empty, so a side without data adds nothing.
                AudiometryCurveData curveData = null;

                // With a pure-tone prescription the measured audiogram is used directly; any other
                // prescription takes its curves from the target calculator.
                if (this.FittingSettings.GetPrescriptionType(TestId.CouplerConfiguration) == FittingPrescriptionType.PureTone)
                {
                    // Each pass builds the common audiogram of its own side.
                    curveData = audiometryDataSet?.GetCommonAudiogram(side.ToEarside(), null, thresholdType, AudioMode.HL);

                    if (curveData != null)
                    {
                        // The common audiogram is in HL and is converted to SPL to match the
                        // graph's SPL scale.
                        curveData = HL2SPLCalculator.HL2SPL(curveData);
                    }
                    else if (thresholdType == ThresholdType.UCL)
                    {
                        // When no measured UCL exists, a predicted UCL is derived from the same
                        // side's hearing threshold in HL.
                        curveData = PredictedUCL.CalcPredictedUCL(audiometryDataSet?.GetCommonAudiogram(side.ToEarside(), null, ThresholdType.Threshold, AudioMode.HL));
                    }
                }
                else
                {
                    // Each pass reads the calculator of its own side.
                    var calculator = this.GetTargetCalculator(side);
                    // Threshold requests the AC-in-SPL curve; every other threshold type, such as
                    // UCL, requests UCL-in-SPL.
                    var curveType = thresholdType == ThresholdType.Threshold
                                        ? FittingCurveType.AcInSpl
                                        : FittingCurveType.UclInSpl;

                    // A missing calculator gives null, and then this side adds no curve.
                    var fittingPoints = calculator?.CalculateTarget(curveType);

                    if (fittingPoints != null && fittingPoints.Count != 0)
                    {
                        curveData = new AudiometryCurveData { ThresholdType = thresholdType, Earside = side.ToEarside() };

                        foreach (var fittingPoint in fittingPoints)
                        {
                            // Gains are rounded away from zero to whole levels, e.g. 42.5 becomes
                            // 43 and -42.5 becomes -43; each point is marked with the normal
                            // status.
                            curveData.Add(new AudiometryDataPoint
                                              {
                                                  Frequency = fittingPoint.Frequency,
                                                  Level = (int)Math.Round(fittingPoint.Gain, MidpointRounding.AwayFromZero),
                                                  Status = AudStatus.Normal
                                              });
                        }
                    }
                }

                // Audiogram curves are only added when the test is SpecialDistortion, the only
                // test that UpdateCurves shows them for.
                if (this.m_testId != TestId.SpecialDistortion || curveData == null)
                {
                    continue;
                }

                // The AudSettings passed in go to each curve view model.
                this.m_audiogramCurveViewModels.Add(new AudiogramCurveViewModel(curveData, audSettings, null));
            }
        }

        /// <summary>
        /// Gets the audiograms.
        /// </summary>
        /// <value>
        /// The audiograms.
        /// </value>
        [JsonIgnore]
        public IObservableCollection<AudiogramCurveViewModel> Audiograms => this.m_audiogramCurveViewModels;

        /// <summary>
        /// Called when [earside changed].
        /// </summary>
        protected override void OnEarsideChanged()
        {
            // The graph view model takes the earside in its constructor, so it is rebuilt before
            // the curves are refilled for the new side.
            this.UpdateGraphView();
            this.UpdateCurves();
        }

        /// <summary>
        /// Called when [HIT print element view model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnHitPrintElementViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Runs after a new calculator is set for the left ear.
                case nameof(LeftTargetCalculator):
                    this.m_targets[0]?.Update();
                    break;
                case nameof(RightTargetCalculator):
                    this.m_targets[1]?.Update();
                    break;
                // Curve type affects both ears' targets, since both converters read it.
                case nameof(CurveType):
                    this.m_targets[0]?.Update();
                    this.m_targets[1]?.Update();
                    break;
            }
        }

        #endregion

        #region Frequency Response

        /// <summary>
        /// Updates the curves.
        /// </summary>
        private void UpdateCurves()
        {
            // Before Load has set Content and HitSettings, session and test changes are only
            // stored; Load later runs this method with everything in place.
            if (this.Content == null || this.HitSettings == null)
            {
                return;
            }

            var hitSettings = this.HitSettings.GeneralHitSettings;
            var measurementSettings = this.HitSettings.MeasurementSettings;

            if (this.GraphViewModel != null)
            {
                // The X axis ends at the measurement's maximum frequency.
                this.GraphViewModel.MaxFrequency = measurementSettings.MaxFrequency;
            }


            if (this.m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is AudiometryDataSet audiometryDataSet)
            {
                // Calculators are only created here when one is missing and the audiometry data
                // set holds at least one item; existing calculators are kept. The TestId setter
                // rebuilds them without this check.
                if (this.m_targetCalculator[0] == null || this.m_targetCalculator[1] == null)
                {
                    if (audiometryDataSet.FirstOrDefault() != null)
                    {
                        this.UpdateTargetCalculators();
                    }
                }
            }

            if (this.m_audSession?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is AudiometryDataSet aDataSet)
            {
                // Audiogram overlays belong to SpecialDistortion only; whether threshold and UCL
                // curves appear follows the REM settings.
                if (this.TestId == TestId.SpecialDistortion)
                {
                    var audSettings = SettingsManager.GetSetting<AudSettings>();
                    this.UpdateAudiometryCurves(aDataSet, audSettings, ThresholdType.Threshold, this.RemSettings.RearSettings.ShowThreshold, this.m_earside);
                    this.UpdateAudiometryCurves(aDataSet, audSettings, ThresholdType.UCL, this.RemSettings.RearSettings.ShowUcl, this.m_earside);
                }
            }

            // Curves and legend are rebuilt from scratch on every run, so they always match the
            // current test, sides and curve type.
            this.m_hitCurveViewModels.Clear();
            this.HitPrintGraphLegendViewModels.Clear();

            for (int i = 0; i < 2; i++)
            {
                // Ears not covered by the element's earside get no curves, e.g. Left skips side 1.
                if (!this.m_earside.Includes(i))
                {
                    continue;
                }

                var earside = i.ToEarside();

                // Giving the target collection its input levels lets the converter create one
                // target curve per level for this ear.
                this.m_targets[i].BaseCollection = this.HitSettings?.HitFittingSettings?.TargetLevels;

                switch (this.m_testId)
                {
                    case TestId.NearHarmonicDistortion:
                        // Each ear's session is searched for the data set of the current test;
                        // each item is cast to the test's curve data type, so a data set holding
                        // another type throws InvalidCastException.
                        if (this.m_hitSession[i]?.FirstOrDefault(n => n.TestId == this.m_testId) is HitDataSet<IHitCurveData> distortionDataSet)
                        {
                            foreach (var curveData in distortionDataSet)
                            {
                                var data = (HarmonicDistortionCurveData)curveData;
                                this.m_hitCurveViewModels.Add(new HarmonicDistortionCurveViewModel(data, earside));
                            }
                        }

                        break;
                    case TestId.NearEquivalentInputNoise:
                        if (this.m_hitSession[i]?.FirstOrDefault(n => n.TestId == this.m_testId) is HitDataSet<IHitCurveData> inputDataSet)
                        {
                            foreach (var curveData in inputDataSet)
                            {
                                var data = (EquivInputNoiseCurveData)curveData;
                                // Equivalent input noise curves also get the current curve type
                                // and the interpolation and smoothing settings.
                                this.m_hitCurveViewModels.Add(new EquivInputNoiseCurveViewModel(data, this.m_curveType, earside, hitSettings.Interpolate, hitSettings.SmoothIndex));
                            }
                        }

                        break;
                    case TestId.NearFrequencyResponse:
                        if (this.m_hitSession[i]?.FirstOrDefault(n => n.TestId == this.m_testId) is HitDataSet<IHitCurveData> freqRespDataSet)
                        {
                            foreach (var curveData in freqRespDataSet)
                            {
                                var data = (FrequencyResponseCurveData)curveData;
                                // Frequency response curves also get the HFA frequencies from the
                                // hearing aid settings.
                                this.m_hitCurveViewModels.Add(new FrequencyResponseCurveViewModel(data, this.m_curveType, earside, hitSettings.Interpolate, hitSettings.SmoothIndex)
                                                                  { HfaFrequencies = this.HitSettings.HearingAidSettings.HfaFrequencies });
                            }
                        }

                        break;
                    case TestId.NearHighLevelClippingFrequency:
                    case TestId.NearHighLevelClippingIntensity:
                    // These probe-based tests share one curve view model, which is also given the
                    // test id so it can tell them apart.
                    case TestId.HitGraph:
                    case TestId.SpecialDistortion:
                        if (this.m_hitSession[i]?.FirstOrDefault(n => n.TestId == this.m_testId) is HitDataSet<IHitCurveData> probeDataSet)
                        {
                            foreach (var curveData in probeDataSet)
                            {
                                var data = (HitProbeCurveData)curveData;
                                this.m_hitCurveViewModels.Add(new FrequencyCurveViewModel(data, this.m_testId, this.m_curveType, earside, hitSettings.Interpolate, hitSettings.SmoothIndex)
                                                                  { HfaFrequencies = this.HitSettings.HearingAidSettings.HfaFrequencies });
                            }
                        }

                        break;
                }
            }

            // Empty or missing Y arrays give double.MaxValue for the minimum and double.MinValue
            // for the maximum, so they do not move the range. E.g. yMin 43 and yMax 97: StartY =
            // round(4.3)*10-10 = 30, RangeY = max(100, round(9.7)*10-30+10) = 100. Math.Round
            // rounds halves to even, so 45 gives 40.
            if (this.m_hitCurveViewModels.Count > 0)
            {
                var yMin = this.m_hitCurveViewModels.Min(n => n.Y?.Length > 0 ? n.Y.Min() : double.MaxValue);
                var yMax = this.m_hitCurveViewModels.Max(n => n.Y?.Length > 0 ? n.Y.Max() : double.MinValue);
                this.GraphViewModel.StartY = (int)(Math.Round(yMin / 10) * 10 - 10);
                this.GraphViewModel.RangeY = (int)Math.Max(100, (Math.Round(yMax / 10) * 10 - this.GraphViewModel.StartY) + 10);
            }

            foreach (var curveViewModel in this.m_hitCurveViewModels)
            {
                // One legend entry per visible curve, in the same order as the curves.
                this.HitPrintGraphLegendViewModels.Add(this.CreateLegendLine(curveViewModel));
            }

            // A new merged collection is built over the same two target collections each run.
            this.m_mergedTargets = new MergingObservableCollection<ITargetCurveViewModel>(new List<IObservableCollection<ITargetCurveViewModel>> { this.m_targets[0], this.m_targets[1] });
        }

        /// <summary>
        /// Updates the curve types.
        /// </summary>
        private void UpdateCurveTypes()
        {
            // Cleared first, so the list only holds the types allowed for the new test.
            this.m_curveTypes.Clear();

            switch (this.m_testId)
            {
                case TestId.HitGraph:
                case TestId.NearFrequencyResponse:
                    this.m_curveTypes.AddRange(new List<HitCurveType> { HitCurveType.OutputDistortion, HitCurveType.InputLevel });
                    // Each test except SpecialDistortion forces its default type, and doing so
                    // runs UpdateCurves through the CurveType setter.
                    this.CurveType = HitCurveType.OutputDistortion;
                    break;

                case TestId.NearHighLevelClippingIntensity:
                    this.m_curveTypes.AddRange(new List<HitCurveType> { HitCurveType.FrequencyResponse });
                    this.CurveType = HitCurveType.FrequencyResponse;
                    break;

                case TestId.SpecialDistortion:
                    this.m_curveTypes.AddRange(new List<HitCurveType> { HitCurveType.FrequencyResponse, HitCurveType.OutputDistortion});
                    // SpecialDistortion keeps the current type unless it is Unknown. In that case
                    // it uses the fitting settings' default, or FrequencyResponse when that is
                    // missing.
                    if (this.CurveType == HitCurveType.Unknown)
                    {
                        this.CurveType = this.HitSettings?.HitFittingSettings?.DefaultCurveType ?? HitCurveType.FrequencyResponse;
                    }

                    break;

                case TestId.NearHarmonicDistortion:
                case TestId.NearHighLevelClippingFrequency:
                    this.m_curveTypes.AddRange(new List<HitCurveType> { HitCurveType.InputLevel });
                    this.CurveType = HitCurveType.InputLevel;
                    break;

                case TestId.NearEquivalentInputNoise:
                    this.m_curveTypes.AddRange(new List<HitCurveType> { HitCurveType.FrequencyResponse, HitCurveType.InputLevel });
                    this.CurveType = HitCurveType.InputLevel;
                    break;

                default:
                    // Any test id without a case here throws, so a new entry in TestIds needs a
                    // case as well.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Creates the legend line.
        /// </summary>
        /// <param name="hitCurveViewModel">The HIT curve.</param>
        /// <returns></returns>
        public LegendItemViewModel CreateLegendLine(IHitCurveViewModel hitCurveViewModel)
        {
            // Color is read with .Value, so every curve must have a color set or the call throws
            // InvalidOperationException.
            return new LegendItemViewModel(hitCurveViewModel)
                       {
                           Description = hitCurveViewModel.Description,
                           LineColor = hitCurveViewModel.Color.Value,
                           Comment = hitCurveViewModel.Comment
                       };
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the sessions.
        /// </summary>
        /// <value>
        /// The sessions.
        /// </value>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                // The base stores the list first, and the cached sessions below are looked up from
                // it.
                base.Sessions = value;

                if (this.Sessions != null)
                {
                    // The first Aud session and the first HIT session for each ear are cached.
                    // With a null list the earlier cached sessions stay in place.
                    this.m_audSession = this.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                    this.m_hitSession[0] = this.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Left);
                    this.m_hitSession[1] = this.Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Hit && n.Earside == Earside.Right);
                }

                // Curves are rebuilt at once, or skipped by the guard when Load has not run yet.
                this.UpdateCurves();
            }
        }

        /// <summary>
        /// Gets or sets the type of the curve.
        /// </summary>
        /// <value>
        /// The type of the curve.
        /// </value>
        // Written after TestId, so a template read back sets the test, whose setter resets the
        // type to the test's default, before the type.
        [JsonProperty(Order = 1)]
        public HitCurveType CurveType
        {
            get => this.m_curveType;
            set
            {
                // Setting the same type again does nothing, so there is no extra redraw or
                // notification.
                if (value == this.m_curveType)
                {
                    return;
                }

                this.m_curveType = value;

                // The field is set first, so the rebuilt curves and the target converters use the
                // new type.
                this.UpdateCurves();

                foreach (var curveViewModel in this.m_hitCurveViewModels)
                {
                    if (curveViewModel is HitCurveViewModel hitCurveViewModel)
                    {
                        // Curve view models of type HitCurveViewModel also receive the type
                        // directly.
                        hitCurveViewModel.CurveType = this.m_curveType;
                    }
                }

                // Notifying CurveType makes the handler refresh both ears' target collections.
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggles the curve type command.
        /// </summary>
        public void ToggleCurveType()
        {
        }

        /// <summary>
        /// Gets or sets the test id.
        /// </summary>
        /// <value>
        /// The test id.
        /// </value>
        [JsonProperty]
        public TestId TestId
        {
            get => this.m_testId;
            set
            {
                // Setting the same test again does nothing; a new element starts at HitGraph, so
                // that value never runs the steps below.
                if (value == this.m_testId)
                {
                    return;
                }

                this.m_testId = value;
                // Curve types come first; this may change CurveType, which already runs
                // UpdateCurves once.
                this.UpdateCurveTypes();
                // Calculators are rebuilt for every test change, even if both already exist.
                this.UpdateTargetCalculators();
                this.UpdateCurves();
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the test ids.
        /// </summary>
        /// <value>
        /// The test ids.
        /// </value>
        [CloneIgnore]
        public List<TestId> TestIds { get; }

        /// <summary>
        /// Gets the curve types.
        /// </summary>
        /// <value>
        /// The curve types.
        /// </value>
        [CloneIgnore]
        public IList<HitCurveType> CurveTypes => this.m_curveTypes;

        #endregion

        #region View Standard Properties

        /// <summary>
        /// Gets the hit settings.
        /// </summary>
        /// <value>
        /// The hit settings.
        /// </value>
        public HitSettings HitSettings { get; private set; }

        /// <summary>
        /// Gets the rem settings.
        /// </summary>
        /// <value>
        /// The rem settings.
        /// </value>
        public RemSettings RemSettings { get; private set; }

        /// <summary>
        /// Gets the fitting settings.
        /// </summary>
        /// <value>
        /// The fitting settings.
        /// </value>
        public FittingSettings FittingSettings { get; private set; }

        /// <summary>
        /// Gets the graph view model.
        /// </summary>
        /// <value>
        /// The graph view model.
        /// </value>
        [CloneIgnore]
        public HitGraphViewModel GraphViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the HIT graph legend view models.
        /// </summary>
        /// <value>
        /// The HIT graph legend view models.
        /// </value>
        public ObservableCollection<LegendItemViewModel> HitPrintGraphLegendViewModels
        {
            get => this.m_hitPrintGraphLegendViewModels;
            set => this.SetProperty(value, ref this.m_hitPrintGraphLegendViewModels);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Sessions is assigned before TestId and CurveType, so their setters rebuild curves
            // against the copied sessions. TestId comes before CurveType, as its setter resets the
            // curve type to the test's default. The copy shares Content, views and curve objects
            // with this instance.
            var instance = new HitGraphPrintElementViewModel
                               {
                                   Content = this.Content,
                                   HasUnsavedData = this.HasUnsavedData,
                                   Sessions = this.Sessions,
                                   Client = this.Client,
                                   User = this.User,
                                   MinWidth = this.MinWidth,
                                   MinHeight = this.MinHeight,
                                   SettingsView = this.SettingsView,
                                   View  = this.View,
                                   GroupId = this.GroupId,
                                   Name = this.Name,
                                   Earside = this.m_earside,
                                   TestId = this.m_testId,
                                   CurveType = this.m_curveType
                               };

            // The constructor already filled these lists, so they are cleared before the source's
            // items are added.
            instance.CurveTypes.Clear();
            // No Load runs on the copy, so its HitSettings is null and the setters above skip
            // UpdateCurves; the copied curves below are its only curves.
            instance.CurveTypes.AddRange(this.m_curveTypes);
            instance.VisibleHitCurves.Clear();
            instance.VisibleHitCurves.AddRange(this.m_hitCurveViewModels);
            instance.TestIds.Clear();
            // The copied list has the same entries as the constructor's list unless the source's
            // list was changed.
            instance.TestIds.AddRange(this.TestIds);
            return instance;
        }

        #endregion
    }
}
