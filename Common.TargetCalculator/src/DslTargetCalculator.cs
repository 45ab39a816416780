/*
 * Computes prescribed hearing-aid target curves for one ear by feeding audiometry, measured or
 * predicted RECD/REUG values and DSL settings into a DslWrapper and reading its curves back.
 * Setters for Recd, Reug, Settings and Earside, plus the client and hearing-aid-setting hooks,
 * push each change into the wrapper right away, so its inputs stay current. CalculateTarget is the
 * entry point: target and REM curve types go through GetTarget, which reloads the audiogram, AC,
 * BC and UCL curves from m_dataSet before each lock-guarded wrapper call. Changes to the DSL
 * settings object are forwarded as settings-changed notifications until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Aud.Audiometry;
using Common.Data.Helpers;
using Common.Fitting;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using JetBrains.Annotations;

namespace Common.TargetCalculator
{
    internal class DslTargetCalculator : BaseTargetCalculator
    {
        #region DatapointCalculation consts

        /// <summary>
        /// Nineteen frequencies in ascending order, 125 to 8000, looked up by index 0 to 18 in
        /// GetFrequencyByIndex19.
        /// </summary>
        private static readonly short[] c_freqs = new short[] { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000};

        #endregion

        /// <summary>
        /// Measured values set through Recd and Reug; while these are null, the wrapper is given
        /// its own predicted values instead.
        /// </summary>
        private IList<GainPoint> m_recd;
        private IList<GainPoint> m_reug;

        private readonly DslWrapper m_dslWrapper;

        [UsedImplicitly]
        public DslTargetCalculator()
            : base(new List<FittingCurveType>
                   {
                       FittingCurveType.DslTarget_HTL_50_80,
                       FittingCurveType.DslTarget_LTASS_50_80,
                       FittingCurveType.DslTarget_LTASS_60_95,
                       FittingCurveType.DslTarget_LTASS_45_65_75_95_OutputLimited,
                       FittingCurveType.DslTarget_IIF_45_65_75_95_OutputLimited,
                       FittingCurveType.DslTarget_HTL_45_65_75_95_OutputLimited,
                       FittingCurveType.DslTarget_LTASS_Loudspeaker,
                       FittingCurveType.DslTarget_HTL_Fitting_Polar
                   })
        {
            // The wrapper is given the directory of the executing assembly as its install path.
            m_dslWrapper = new DslWrapper
            {
                ApplicationInstallPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)
            };
        }

        public override FittingPrescriptionType FittingType { get { return FittingPrescriptionType.Dsl; } }

        private void UpdateAudiometryData()
        {
            // Air-conduction thresholds come from the common audiogram for the current ear and
            // transducer, in HL.
            AudiometryCurveData fittingACAudiogramCurve = m_dataSet?.GetCommonAudiogram(Earside, Transducer, ThresholdType.Threshold, AudioMode.HL);
            // Each of the three lists is empty, not null, when no data set or matching curve
            // exists, so the wrapper always gets a list.
            var acAudiogramPoints = new List<GainPoint>();
            if (fittingACAudiogramCurve != null)
            {
                acAudiogramPoints.AddRange(from AudiometryDataPoint audiometryDataPoint in fittingACAudiogramCurve
                                           where audiometryDataPoint.Status.CanUseForFitting()
                                           select new GainPoint(audiometryDataPoint.Frequency, audiometryDataPoint.Level));
            }

            var bcAudiogramPoints = new List<GainPoint>();
            // Bone-conduction points are read only when the output settings enable them; otherwise
            // the wrapper gets an empty BC list.
            if (FittingSettings.FittingOutputSettings.UseBone)
            {
                // The first curve on this ear with a BC transducer and threshold type Threshold is
                // used; later matches are ignored.
                var fittingBCAudiogramCurve = m_dataSet?.FirstOrDefault(audiometryCurveData => audiometryCurveData.TransducerData?.Transducer?.Type == TransducerType.BC && audiometryCurveData.Earside == Earside && audiometryCurveData.ThresholdType == ThresholdType.Threshold);
                if (fittingBCAudiogramCurve != null)
                {
                    foreach (var audiometryDataPoint in fittingBCAudiogramCurve)
                    {
                        if (audiometryDataPoint.Status.CanUseForFitting())
                            bcAudiogramPoints.Add(new GainPoint(audiometryDataPoint.Frequency, audiometryDataPoint.Level));
                    }
                }
            }

            // The UCL curve is matched on ear and threshold type only, with no transducer filter.
            AudiometryCurveData measuredUclCurve = m_dataSet?.FirstOrDefault(n => n.Earside == Earside && n.ThresholdType == ThresholdType.UCL);

            var measuredUcl = new List<GainPoint>();
            if (measuredUclCurve != null)
            {
                foreach (AudiometryDataPoint point in measuredUclCurve)
                {
                    // As with AC and BC, only points whose status allows fitting are passed on;
                    // the rest are dropped.
                    if (point.Status.CanUseForFitting())
                        measuredUcl.Add(new GainPoint(point.Frequency, point.Level));
                }
            }

            m_dslWrapper.ACAudiogram = acAudiogramPoints;
            m_dslWrapper.BCAudiogram = bcAudiogramPoints;
            m_dslWrapper.UCLAudiogram = measuredUcl;
        }

        private IList<FittingPoint> GetTarget(int inputLevel, FittingCurveType fittingCurveType)
        {
            // With no data set there is nothing to prescribe from, so null is returned before the
            // wrapper is touched.
            if (m_dataSet == null)
                return null;

            // The audiogram is reloaded on every call, so a target always reflects the current
            // data set.
            UpdateAudiometryData();

            lock (this)
            {
                // Most cases pass their own curve type through unchanged; LTASS_60_95 is the
                // exception and is requested from the wrapper as the LTASS 45/65/75/95
                // output-limited curve.
                switch (fittingCurveType)
                {
                    case FittingCurveType.DslTarget_HTL_50_80:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_HTL_50_80, inputLevel);
                    case FittingCurveType.DslTarget_LTASS_50_80:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_LTASS_50_80, inputLevel);
                    case FittingCurveType.DslTarget_LTASS_60_95:
                    case FittingCurveType.DslTarget_LTASS_45_65_75_95_OutputLimited:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_LTASS_45_65_75_95_OutputLimited, inputLevel);
                    case FittingCurveType.DslTarget_IIF_45_65_75_95_OutputLimited:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_IIF_45_65_75_95_OutputLimited, inputLevel);
                    case FittingCurveType.DslTarget_HTL_45_65_75_95_OutputLimited:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_HTL_45_65_75_95_OutputLimited, inputLevel);
                    case FittingCurveType.DslTarget_LTASS_Loudspeaker:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_LTASS_Loudspeaker, inputLevel);
                    case FittingCurveType.DslTarget_HTL_Fitting_Polar:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_HTL_Fitting_Polar, inputLevel);
                    // The curves the REM and LSM tests measure against: the aided response in SPL,
                    // the aided gain and the insertion gain.
                    case FittingCurveType.REARSpl:
                    case FittingCurveType.REAREqSpl:
                    case FittingCurveType.PeakSpl:
                    case FittingCurveType.LtasSpl:
                    case FittingCurveType.REAG:
                    case FittingCurveType.REIG:
                        return m_dslWrapper.GetTargetCurve(fittingCurveType, inputLevel);
                    // The MPO curve is always requested at input level 90, whatever inputLevel
                    // holds.
                    case FittingCurveType.DslTarget_LKO_MPO:
                        return m_dslWrapper.GetTargetCurve(FittingCurveType.DslTarget_LKO_MPO, 90);
                    // These types are served by CalculateTarget's own methods, so here they fall
                    // through to the null return below.
                    case FittingCurveType.Undefined:
                    case FittingCurveType.PredictedRecd:
                    case FittingCurveType.PredictedReug:
                    case FittingCurveType.AcInSpl:
                    case FittingCurveType.UclInSpl:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("fittingCurveType");
                }
            }
            return null;
        }

        private IList<FittingPoint> PredictedRecdValues()
        {
            // Each GainPoint is cast to a FittingPoint; null from the wrapper is passed on as
            // null, not as an empty list.
            var predicted = m_dslWrapper.PredictedRECDValues;
            if (predicted == null)
                return null;

            var points = predicted.Select(p => (FittingPoint) p);
            return points?.ToList();
        }

        private IList<FittingPoint> PredictedReugValues()
        {
            var predicted = m_dslWrapper.PredictedREUGValues;
            if (predicted == null)
                return null;

            var points = predicted.Select(p => (FittingPoint) p);
            return points?.ToList();
        }

        private IList<FittingPoint> ACAudiogramInSpl()
        {
            // Unlike the predicted RECD/REUG readers, the SPL audiogram readers refresh the
            // audiometry first, since the conversion depends on the current AC and UCL lists.
            UpdateAudiometryData();
            var predicted = m_dslWrapper.ACAudiogramInSPL;
            if (predicted == null)
                return null;

            var points = predicted.Select(p => (FittingPoint) p);
            return points?.ToList();
        }

        private IList<FittingPoint> UclAudiogramInSpl()
        {
            UpdateAudiometryData();
            var predicted = m_dslWrapper.UCLAudiogramInSPL;
            if (predicted == null)
                return null;

            var points = predicted.Select(p => (FittingPoint) p);
            return points?.ToList();
        }

        protected override void UpdateHearingAidSetting()
        {
            base.UpdateHearingAidSetting();

            // After the base refresh, measured RECD/REUG values are reapplied, falling back to the
            // wrapper's predictions when none were set; nothing is pushed without settings.
            if (FittingSettings != null)
            {
                m_dslWrapper.RECDValues = m_recd ?? m_dslWrapper.PredictedRECDValues;
                m_dslWrapper.REUGValues = m_reug ?? m_dslWrapper.PredictedREUGValues;
            }
        }
        
        private int ConvertDateOfBirth(FittingAge age)
        {
            DateTime dateOfBirth = age.ToDateOfBirth();
            // Packs the date as a decimal number with four digits each for year and month plus
            // day, e.g. year Y, month 3, day 7 gives Y*10000 + 307.
            return dateOfBirth.Year*10000 + dateOfBirth.Month*100 + dateOfBirth.Day;
        }

        private int GetFrequencyByIndex19(int idx)
        {
            // Out-of-range indices yield 125, the same as index 0; e.g. index 3 gives 250, and
            // index 19 or -1 gives 125.
            if (idx < 0 || idx >= 19)
                return 125;

            return c_freqs[idx];
        }

        public override IList<GainPoint> Recd
        {
            get { return m_recd; }
            set
            {
                // Reference equality: assigning the same list instance does nothing, while an
                // equal but distinct list is reapplied.
                if (m_recd == value)
                    return;

                m_recd = value;
                // Setting null makes the wrapper fall back to its predicted RECD values.
                m_dslWrapper.RECDValues = m_recd ?? m_dslWrapper.PredictedRECDValues;
            }
        }

        public override IList<GainPoint> Reug
        {
            get { return m_reug; }
            set
            {
                if (m_reug == value)
                    return;

                m_reug = value;
                m_dslWrapper.REUGValues = m_reug ?? m_dslWrapper.PredictedREUGValues;
            }
        }

        public override ISettings Settings
        {
            get { return base.Settings; }
            set
            {
                if (base.Settings == value)
                    return;

                // The wrapper takes the new value before the base setter runs; a value that is not
                // FittingSettings reaches it as null.
                m_dslWrapper.PrescriptionSetting = value as FittingSettings;

                if (FittingSettings?.FittingDslSettings != null)
                {
                    // The handler must leave the old DSL settings before base.Settings replaces
                    // them, and FittingSettings still refers to the old object here; otherwise the
                    // old object would keep raising changes into this calculator.
                    FittingSettings.FittingDslSettings.PropertyChanged -= OnDslSettingsPropertyChanged;
                }

                base.Settings = value;

                if (FittingSettings?.FittingDslSettings != null)
                {
                    FittingSettings.FittingDslSettings.PropertyChanged += OnDslSettingsPropertyChanged;
                }
            }
        }

        void OnDslSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Any property change on the DSL settings is treated as a change to the settings as a
            // whole.
            OnSettingsChanged();
        }

        public override Earside Earside
        {
            get { return base.Earside; }
            set
            {
                if (base.Earside == value)
                    return;

                // The wrapper is switched first, so it already holds the new ear when the base
                // setter runs.
                m_dslWrapper.EarSide = value;
                base.Earside = value;
            }
        }

        protected override void UpdateTargets(List<FittingCurveType> changedCurves = null)
        {
            // While target notifications are blocked, nothing is reported, even for an explicit
            // list of curves.
            if (!CanInvokeTargetsUpdated)
                return;

            // Null means every curve may have changed; the default list holds 15 types and leaves
            // out the loudspeaker, MPO and SPL audiogram curves.
            if (changedCurves == null)
            {
                changedCurves = new List<FittingCurveType>
                {
                    FittingCurveType.PredictedRecd,
                    FittingCurveType.PredictedReug,
                    FittingCurveType.DslTarget_HTL_50_80,
                    FittingCurveType.DslTarget_LTASS_50_80,
                    FittingCurveType.DslTarget_HTL_Fitting_Polar,
                    FittingCurveType.DslTarget_IIF_45_65_75_95_OutputLimited,
                    FittingCurveType.DslTarget_LTASS_60_95,
                    FittingCurveType.DslTarget_HTL_45_65_75_95_OutputLimited,
                    FittingCurveType.DslTarget_LTASS_45_65_75_95_OutputLimited,
                    FittingCurveType.REIG,
                    FittingCurveType.REAG,
                    FittingCurveType.REARSpl,
                    FittingCurveType.REAREqSpl,
                    FittingCurveType.LtasSpl,
                    FittingCurveType.PeakSpl
                };
            }
            InvokeTargetsUpdated(Earside, changedCurves);
        }

        protected override void OnClientChanged()
        {
            // Measured or predicted RECD/REUG values are reapplied before the base hook runs, so
            // any work it triggers sees the new client's values.
            m_dslWrapper.RECDValues = m_recd ?? m_dslWrapper.PredictedRECDValues;
            m_dslWrapper.REUGValues = m_reug ?? m_dslWrapper.PredictedREUGValues;
            base.OnClientChanged();
        }

        public override IList<FittingPoint> CalculateTarget(FittingCurveType fittingCurveType, int inputLevel)
        {
            // The DSL target and REM curves go through GetTarget, so they share its null-data-set
            // return and its audiogram refresh.
            switch (fittingCurveType)
            {
                case FittingCurveType.DslTarget_HTL_50_80:
                case FittingCurveType.DslTarget_LTASS_50_80:
                case FittingCurveType.DslTarget_LTASS_60_95:
                case FittingCurveType.DslTarget_LTASS_45_65_75_95_OutputLimited:
                case FittingCurveType.DslTarget_IIF_45_65_75_95_OutputLimited:
                case FittingCurveType.DslTarget_HTL_45_65_75_95_OutputLimited:
                case FittingCurveType.REARSpl:
                case FittingCurveType.REAREqSpl:
                case FittingCurveType.PeakSpl:
                case FittingCurveType.LtasSpl:
                case FittingCurveType.REAG:
                case FittingCurveType.REIG:
                    return GetTarget(inputLevel, fittingCurveType);
                case FittingCurveType.PredictedRecd:
                    return PredictedRecdValues();
                case FittingCurveType.PredictedReug:
                    return PredictedReugValues();
                case FittingCurveType.AcInSpl:
                    return ACAudiogramInSpl();
                case FittingCurveType.UclInSpl:
                    return UclAudiogramInSpl();
                case FittingCurveType.DslTarget_LTASS_Loudspeaker:
                case FittingCurveType.DslTarget_HTL_Fitting_Polar:
                    return GetTarget(inputLevel, fittingCurveType);
                case FittingCurveType.DslTarget_LKO_MPO:
                    // MPO is always computed at input level 90, whatever inputLevel holds.
                    return GetTarget(90, fittingCurveType);
                case FittingCurveType.GainFromInputConvertIIAdv:
                    // This curve type is accepted but yields null, unlike Undefined, which yields an
                    // empty list.
                    return null;
                // Any type not listed above throws; Undefined, listed after default, yields an
                // empty list.
                default:
                    throw new ArgumentOutOfRangeException("fittingCurveType");
                case FittingCurveType.Undefined:
                    return new List<FittingPoint>();
            }
        }

        public override void Dispose()
        {
            // Detaches from the current DSL settings so they no longer hold a reference to this
            // calculator once it is disposed.
            if (FittingSettings?.FittingDslSettings != null)
            {
                FittingSettings.FittingDslSettings.PropertyChanged -= OnDslSettingsPropertyChanged;
            }
            base.Dispose();
        }
    }
}
