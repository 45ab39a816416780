/*
 * Runs the RECD test screen. Ear and coupler measurements start from two commands, stream live
 * from RemCore while running, and are stored per ear when Stop saves the result; the RECD curve is
 * then drawn from the stored points. Coupler points and the signal level can be kept as
 * calibration in a JSON file keyed by hardware Id and insert output type, and UpdateCalibration
 * picks the matching entry and refills the coupler curves. Activate configures RemCore and hooks
 * its data events and the settings' change event; Deactivate unhooks them. The user can also
 * request predicted RECD curves or, in edit mode, add and delete RECD points snapped to a fixed
 * frequency list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Common;
using Common.Config.TestSettings.Rem.Recd;
using Common.Data.Rem.Common;
using Common.Data.Rem.Recd;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.SettingsUi;
using SeldavexAud = Common.Interfaces.Core.Common.AudConstants;
using Common.SuiteTools;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.Recd;
using Common.Data.Common;
using Newtonsoft.Json;
using Modules.BaseModule.ViewModels.Common;
using System.Windows.Media;
using Common.Icons;
using Modules.RemModule.Views.Recd.Sidepanels;

namespace Modules.RemModule.ViewModels.Recd
{
    /// <summary>
    /// The RECD test
    /// </summary>
    public class RecdTestViewModel : BaseRemTestViewModel, IRemDataEdit
    {
        /// <summary>
        /// Lower bound of the graph's Y axis, applied as StartY in CreateRemGraphViewModel.
        /// </summary>
        private const int GraphMinLevel = -40;

        /// <summary>
        /// Both start commands share one CanExecute rule, so neither can start while a measurement
        /// runs. UpdateCommands refreshes them when that state changes.
        /// </summary>
        public RecdTestViewModel(BaseRemViewModel remViewModel)
            : base(remViewModel, TestId.RECD)
        {
            m_testSettings.CurveType = RemCurveType.RemMeasure;
            m_recdSettings = RemSettings.RecdSettings;

            StartEarCommand = new ManualCommand(() => StartRecd(false), () => CanStart && !IsRunning);
            StartCouplerCommand = new ManualCommand(() => StartRecd(true), () => CanStart && !IsRunning);
            PredictCommand = new ManualCommand(PredictRecd);
            // The test level starts at the same value that Activate later gives RemCore.Level.
            m_level = c_targetLevel;
        }

        /// <summary>
        /// One persisted calibration entry: the signal level the coupler was measured at, plus the
        /// coupler curve as frequency/gain pairs. It is read and written as JSON through JsonTools.
        /// </summary>
        private class CalibrationData
        {
            public double SignalLevel
            {
                get;
                set;
            }

            public List<GainPoint> CouplerPoints
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Candidate frequencies that RoundFrequency snaps edited points to.
        /// </summary>
        private readonly int[] m_frequencies = SeldavexAud.Frequencies;
        /// <summary>
        /// One live curve shared by all live curve views. It is refilled by
        /// OnImmediateDataAvailable, and its points are dropped on Stop.
        /// </summary>
        private RemCurveData m_liveCurve;
        private readonly RecdSettings m_recdSettings;
        private const int c_targetLevel = 70;
        /// <summary>
        /// At most one of these two flags is set, and only while a measurement runs. Stop reads
        /// them to decide whether the result is an ear or a coupler curve.
        /// </summary>
        private bool m_isEarRunning;
        private bool m_isCouplerRunning;
        private bool m_isInEditMode;
        private bool m_useHitBox;
        private bool m_useHearingAid;
        /// <summary>
        /// All loaded calibration, keyed first by RemCore.Hardware.Id and then by insert output
        /// type. Null until LoadCalibration or SaveCalibration creates it.
        /// </summary>
        private Dictionary<string, Dictionary<OutputType, CalibrationData>> m_allCalData;
        /// <summary>
        /// The calibration entry that applies to the current hardware and insert output type, or
        /// null. It may be the same object held in m_allCalData.
        /// </summary>
        private CalibrationData m_calData;
        /// <summary>
        /// Signal level to replay on the next start. Null means no level is recorded yet, so
        /// OnStarted lets the regulator find the target level.
        /// </summary>
        private double? m_signalLevel;

        private Earside AskPredicted()
        {
            // Offers four buttons; the result is mapped below to an ear side.
            var result = SuiteProps.Dialog.ShowMessageDialog(
                SuiteProps.ResourceString("short_Common_Interfaces_Enums_TestId_RECD"),
                SuiteProps.ResourceString("Predicted_RECD_Quesition"),
                new List<DialogButton>
                {
                    new DialogButton(ButtonType.Left) { HorizontalAlignment = HorizontalAlignment.Left },
                    new DialogButton(ButtonType.Right) { HorizontalAlignment = HorizontalAlignment.Left },
                    new DialogButton(ButtonType.Both) { HorizontalAlignment = HorizontalAlignment.Center },
                    new DialogButton(ButtonType.No) { HorizontalAlignment = HorizontalAlignment.Right }
                }
            );

            switch (result)
            {
                case ButtonType.Left:
                    return Earside.Left;
                case ButtonType.Right:
                    return Earside.Right;
                case ButtonType.Both:
                    return Earside.Both;
            }

            // Undefined stands for "No" or a closed dialog; PredictRecd checks for it before using
            // the result.
            return Earside.Undefined;
        }

        /// <summary>
        /// Fills the predicted RECD for each ear the user chooses. A side whose target calculator
        /// gives no curve falls back to a new HalfGain calculator; if that also yields nothing,
        /// null is passed to SetPredictedRecd.
        /// </summary>
        private void PredictRecd()
        {
            var earside = AskPredicted();
            if (earside == Earside.Undefined)
            {
                return;
            }

            // Leaving edit mode first keeps the dot display and pen cursor from lingering on
            // curves that are about to be rebuilt.
            IsInEditMode = false;

            // Index 0 and 1 are the two ears, converted with ToEarside and tested with Includes.
            for (int i = 0; i < 2; ++i)
            {
                if (earside.Includes(i))
                {
                    var curve = m_remViewModel.GetTargetCalculator(i)?.CalculateTarget(FittingCurveType.PredictedRecd);
                    if (curve == null)
                    {
                        curve = m_remViewModel.CreateTargetCalculator(FittingPrescriptionType.HalfGain, i.ToEarside())?.CalculateTarget(FittingCurveType.PredictedRecd);
                    }
                    // Creates the side's curve data if it is missing, so a prediction can exist
                    // without any measurement.
                    var recdCurveData = GetStoredRecdCurveData(i.ToEarside());
                    recdCurveData.SetPredictedRecd(curve?.Select(p => (GainPoint)p)?.ToArray());
                }
            }

            UpdateVisibleCurves(earside);
        }

        protected override BaseRemGraphViewModel CreateRemGraphViewModel(Earside earside)
        {
            // Y axis starts at GraphMinLevel (-40).
            var result = new RemGraphViewModel(earside, this, EarsideController, this, RemSettings)
            {
                CurveTypeUnits = RemCurveType.RemMeasure,
                StartY = GraphMinLevel
            };

            return result;
        }

        protected override RemLegendViewModel CreateLegendViewModel(IRemCurveViewModel curve)
        {
            return new RemLegendViewModel(curve, DeleteCurveCommand, CopyToOppositeCommand);
        }

        /// <summary>
        /// Both settings changes stop a running measurement, saving what it has, before the output
        /// type and calibration are re-derived. An InsertOutputType change only matters while the
        /// measurement type is an insert type, because OutputType ignores it otherwise.
        /// </summary>
        private void OnRecdSettingsProperty(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(RecdSettings.MeasurementType):
                    Stop(true);
                    TestSignal.OutputType = OutputType;
                    UpdateCalibration();
                    UpdateVisibleCurves();
                    break;
                case nameof(RecdSettings.InsertOutputType):
                    Stop(true);
                    if (m_recdSettings.MeasurementType.IsInsert())
                    {
                        TestSignal.OutputType = OutputType;
                        UpdateCalibration();
                        UpdateVisibleCurves();
                    }
                    break;
            }
        }

        /// <summary>
        /// Load the calibration info from the file
        /// </summary>
        /// <returns><c>true</c> if successfully loaded; otherwise <c>false</c></returns>
        private bool LoadCalibration()
        {
            // With coupler storage switched off, no calibration is loaded and the method reports
            // false.
            if (!m_recdSettings.StoreCouplerData)
            {
                return false;
            }

            // Loading runs once: once the dictionary exists, later calls return true at once. A
            // failed load still leaves an empty dictionary behind, so that later call also returns
            // true without reloading.
            if (m_allCalData != null)
            {
                return true;
            }
            m_allCalData = new Dictionary<string, Dictionary<OutputType, CalibrationData>>();
            var path = Path.Combine(SuiteProps.Configuration.DataPath, "Calibration", "RecdCalibration.json");
            if (!JsonTools.Load(m_allCalData, path))
            {
                return false;
            }
            // True only when an entry for the current hardware and insert output type has coupler
            // points.
            if (UpdateCalibration())
            {
                UpdateVisibleCurves();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the whole dictionary back to the same path LoadCalibration reads. It does nothing
        /// if no calibration was ever loaded or created.
        /// </summary>
        private void SaveCalibrationFile()
        {
            if (m_allCalData != null)
            {
                JsonTools.Save(m_allCalData, Path.Combine(SuiteProps.Configuration.DataPath, "Calibration", "RecdCalibration.json"));
            }
        }

        /// <summary>
        /// Stores the current signal level and the given side's coupler points under this hardware
        /// Id and insert output type, then writes the file. m_signalLevel must already hold a
        /// value; Save sets it before calling here.
        /// </summary>
        private void SaveCalibration(Earside earside)
        {
            var recdCurveData = TryGetRecdCurveData(earside);

            if (m_allCalData == null)
            {
                m_allCalData = new Dictionary<string, Dictionary<OutputType, CalibrationData>>();
            }
            if (m_calData == null)
            {
                m_calData = new CalibrationData();
            }
            // m_calData can be the object already stored in m_allCalData, so the entry is updated
            // in place before being stored again.
            m_calData.SignalLevel = m_signalLevel.Value;

            // Only store coupler data if the switch is enabled
            if (m_recdSettings.StoreCouplerData)
            {
                // Each coupler point's Output becomes the stored Gain. UpdateCouplerCurves turns
                // them back into probe points.
                m_calData.CouplerPoints = recdCurveData.CouplerPoints.Select(p => new GainPoint(p.Frequency, p.Output)).ToList();
            }
            else // Otherwise, clear the value
            {
                m_calData.CouplerPoints = null;
            }

            if (!m_allCalData.ContainsKey(RemCore.Hardware.Id))
            {
                m_allCalData[RemCore.Hardware.Id] = new Dictionary<OutputType, CalibrationData>();
            }

            m_allCalData[RemCore.Hardware.Id][m_recdSettings.InsertOutputType] = m_calData;

            SaveCalibrationFile();
        }

        /// <summary>
        /// For each side in earside, replaces the coupler points with the calibration copy when one
        /// applies. Otherwise it clears any coupler points already on that side, measured or not.
        /// The return value tells whether any side changed, so callers redraw only then.
        /// </summary>
        private bool UpdateCouplerCurves(Earside earside = Earside.Both)
        {
            var refreshCurves = false;
            for (var currentEarside = Earside.Left; currentEarside <= Earside.Right; ++currentEarside)
            {
                if (earside.Includes(currentEarside))
                {
                    var recdCurveData = TryGetRecdCurveData(currentEarside);

                    // If "Store Coupler Data" is set to true and calibration data exists for the coupler
                    if (m_recdSettings.StoreCouplerData && m_calData?.CouplerPoints != null)
                    {
                        // Calibration can fill a side that has no data yet, creating its curve
                        // data and data set.
                        if (recdCurveData == null)
                        {
                            recdCurveData = GetStoredRecdCurveData(currentEarside);
                        }
                        recdCurveData.CouplerPoints = m_calData.CouplerPoints.Select(p => new ProbePoint(p.Frequency, 0, p.Gain)).ToArray();
                        refreshCurves = true;
                    }
                    else if (recdCurveData != null)
                    {
                        recdCurveData.CouplerPoints = null;
                        refreshCurves = true;
                    }
                }
            }

            return refreshCurves;
        }

        /// <summary>
        /// Applies calibration only when the data is loaded, the measurement is an insert type, and
        /// both the hardware Id and insert output type have an entry with coupler points. Then the
        /// stored signal level is reused for the next start. In every other case m_calData and
        /// m_signalLevel are reset to null, which also drops a level recorded from an earlier
        /// measurement.
        /// </summary>
        private bool UpdateCalibration()
        {
            Dictionary<OutputType, CalibrationData> options;
            CalibrationData data;
            if (m_allCalData != null && MeasurementType.IsInsert() &&
                m_allCalData.TryGetValue(RemCore.Hardware.Id, out options) &&
                options != null && options.TryGetValue(m_recdSettings.InsertOutputType, out data))
            {
                m_calData = data;
                // A stored entry saved while StoreCouplerData was off has CouplerPoints set to
                // null, and is treated as having no coupler points.
                if (m_calData != null && m_calData.CouplerPoints?.Any() == true)
                {
                    m_signalLevel = m_calData.SignalLevel;

                    if (UpdateCouplerCurves())
                    {
                        UpdateVisibleCurves();
                    }

                    return true;
                }
            }

            m_calData = null;
            m_signalLevel = null;
            if (UpdateCouplerCurves())
            {
                UpdateVisibleCurves();
            }

            return false;
        }

        /// <summary>
        /// Runs on RemCore's data before it is published. While the coupler is measured, each
        /// point's Input is overwritten in place with its Output value.
        /// </summary>
        private void OnProcessData(Earside earside, ProbePoint[] points)
        {
            if (m_isCouplerRunning)
            {
                // Replace the Input property with whatever is in the output
                for (int i = 0; i < points.Length; ++i)
                {
                    points[i].Input = points[i].Output;
                }
            }
        }

        private void OnImmediateDataAvailable(Earside earside, ProbePoint[] points)
        {
            if (m_liveCurve == null)
            {
                m_liveCurve = new RemCurveData();
            }
            // RemCore may hand back the same array it filled in place; only a change notification
            // is needed then, because assigning the same reference would not signal new values.
            if (m_liveCurve.Points == points)
            {
                m_liveCurve.NotifyPointsUpdated();
            }
            else
            {
                m_liveCurve.Points = points;
            }
        }

        /// <summary>
        /// With auto stop on, progress advances only once the regulator reports the level as
        /// reached.
        /// </summary>
        private void OnStableDataAvailable(Earside earside, ProbePoint[] points)
        {
            if (m_autoStop && LevelRegulator.State == RegulationState.LevelReached)
            {
                UpdateProgress();
            }
        }

        #region Overrides of BaseTestViewModel

        public override SignalType SignalType => SignalType.LevelString;

        /// <summary>
        /// Sets RemCore's averaging, signal type, level and weighting for this test before hooking
        /// its data events. The settings handler is removed before it is added, so repeated
        /// activation leaves a single subscription. Calibration is loaded before base.Activate
        /// runs.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            RemCore.AveragingMode = Common.Interfaces.Core.RemHit.AveragingMode.Stabilized;
            RemCore.AveragingTime = null;
            RemCore.TestSignal.SignalType = SignalType;
            RemCore.Level = c_targetLevel;
            RemCore.RmsWeightingType = GeneralRemSettings.RmsWeighting;
            RemCore.OnProcessData += OnProcessData;
            RemCore.OnImmediateData += OnImmediateDataAvailable;
            RemCore.OnStableData += OnStableDataAvailable;

            UseCoupler = false;
            m_isEarRunning = m_isCouplerRunning = false;
            m_recdSettings.PropertyChanged -= OnRecdSettingsProperty;
            m_recdSettings.PropertyChanged += OnRecdSettingsProperty;

            // LoadCalibration already applies calibration on its first successful load; this call
            // reapplies it on later activations, when the cached dictionary makes LoadCalibration
            // return true at once.
            if (LoadCalibration())
            {
                UpdateCalibration();
            }

            // The copy command is created once and then reused across activations.
            if (CopyToOppositeCommand == null)
            {
                CopyToOppositeCommand = new GenericCommand<IRemCurveViewModel>(CopyToOpposite);
            }

            base.Activate(loadDefaults);
        }

        /// <summary>
        /// Stop() saves a measurement still running before the handlers are removed. Clearing edit
        /// mode also resets the pen cursor.
        /// </summary>
        public override void Deactivate(bool resetTest)
        {
            Stop();
            RemCore.OnProcessData -= OnProcessData;
            RemCore.OnImmediateData -= OnImmediateDataAvailable;
            RemCore.OnStableData -= OnStableDataAvailable;
            LevelRegulator.UseProbeReference = false;
            IsInEditMode = false;

            m_recdSettings.PropertyChanged -= OnRecdSettingsProperty;

            base.Deactivate(resetTest);
        }

        #endregion

        /// <summary>
        /// Returns the side's RECD data set, or null when the session or the data set is missing.
        /// Nothing is created.
        /// </summary>
        private RecdDataSet TryGetDataSet(Earside earside)
        {
            var session = GetSession(earside);
            if (session == null)
            {
                return null;
            }

            var dataSet = session.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet;
            if (dataSet != null)
            {
                return dataSet;
            }

            return null;
        }

        /// <summary>
        /// Like TryGetDataSet, but adds a new empty RECD data set to the session when none exists.
        /// It still returns null when there is no session.
        /// </summary>
        private RecdDataSet GetDataSet(Earside earside)
        {
            var session = GetSession(earside);
            if (session == null)
            {
                return null;
            }
            var dataSet = session.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet;
            if (dataSet == null)
            {
                dataSet = new RecdDataSet();
                session.Add(dataSet);
            }

            return dataSet;
        }

        /// <summary>
        /// Only the first curve of the data set is used; the other methods keep at most one curve
        /// in it.
        /// </summary>
        private RecdCurveData TryGetRecdCurveData(Earside earside)
        {
            var dataSet = TryGetDataSet(earside);
            if (dataSet == null)
            {
                return null;
            }
            return dataSet.FirstOrDefault();
        }

        /// <summary>
        /// Returns the side's curve data, creating it when missing. The data set is cleared before
        /// the new curve is added, which keeps one curve per side, and the session's Group is set
        /// to RemCore.LastStopTime.
        /// </summary>
        private RecdCurveData GetStoredRecdCurveData(Earside earside)
        {
            var curveData = TryGetRecdCurveData(earside);
            if (curveData == null)
            {
                curveData = CreateRecdCurveData(earside);
                var dataSet = GetDataSet(earside);
                dataSet.Clear();
                dataSet.Add(curveData);
                GetSession(earside).Group = RemCore.LastStopTime;
            }

            return curveData;
        }

        private RecdCurveData CreateRecdCurveData(Earside earside)
        {
            var result = new RecdCurveData();
            SetCurveDataConditions(result, earside);
            return result;
        }

        /// <summary>
        /// Live curves are drawn as output curves; ear and coupler get a grey colour and a thinner
        /// line while running.
        /// </summary>
        private ReXrCurveViewModel CreateLiveRemCurveViewModel(RemCurveData dataCurve, Earside earside, RecdCurveType curveType)
        {
            var result = new ReXrCurveViewModel(dataCurve, RemCurveType.Output, earside, null, InterpolationMethod,
                GeneralRemSettings.SmoothIndex, null);

            if (curveType == RecdCurveType.Coupler || curveType == RecdCurveType.Ear)
            {
                result.Color = curveType == RecdCurveType.Coupler ? Colors.DarkGray : Colors.Gray;
                result.LineThickness = IsRunning ? 1 : 2;
            }

            return result;
        }

        /// <summary>
        /// Calculated curves (predicted or edited) use spline interpolation and no smoothing;
        /// measured ones use the general REM settings. Ear and coupler curves can be deleted or
        /// hidden but carry no comment.
        /// </summary>
        private RecdCurveViewModel CreateRecdCurveViewModel(RecdCurveData curveData, Earside earside, RecdCurveType curveType)
        {
            var result = new RecdCurveViewModel(curveData, curveType, earside, curveData.IsCalculated ? InterpolationMethod.Spline : GeneralRemSettings.InterpolationMethod,
                curveData.IsCalculated ? 0 : GeneralRemSettings.SmoothIndex);

            if (curveType == RecdCurveType.Coupler || curveType == RecdCurveType.Ear)
            {
                result.CanDelete = true;
                result.CanHide = true;
                result.CanEditComment = false;
                result.CanShowComment = false;
                result.Color = curveType == RecdCurveType.Coupler ? Colors.DarkGray : Colors.Gray;
                result.LineThickness = IsRunning ? 1 : 2;
            }

            // Dots are shown from the start only on a calculated RECD curve while editing, so its
            // points can be seen.
            if (curveType == RecdCurveType.RECD && curveData.IsCalculated && IsInEditMode)
            {
                result.ShowDots = true;
            }

            return result;
        }

        protected override void OnUpdateLiveCurves()
        {
            // Live curves are added only while a measurement runs, one per enabled ear, all
            // sharing m_liveCurve.
            if (!m_isRunning)
            {
                return;
            }

            for (int e = 0; e < 2; ++e)
            {
                if (IsEarsideEnabled(e))
                {
                    var earside = e.ToEarside();

                    if (m_liveCurve == null)
                    {
                        m_liveCurve = new RemCurveData();
                    }

                    // The running flag picks the curve type, and so the live curve's colour.
                    LiveRemCurves.Add(CreateLiveRemCurveViewModel(m_liveCurve, earside, m_isEarRunning ? RecdCurveType.Ear : RecdCurveType.Coupler));
                }
            }
        }

        /// <summary>
        /// A dual side is redrawn as two single sides. For one side, ear and coupler curves appear
        /// only for measured data, and the RECD curve whenever HaveRecd is true.
        /// </summary>
        protected override bool UpdateVisibleCurves(Earside earside)
        {
            if (earside.IsDualSide())
            {
                UpdateVisibleCurves(Earside.Left);
                UpdateVisibleCurves(Earside.Right);
                return true;
            }

            // Old curves are removed first so redraws do not stack duplicates.
            ClearVisibleCurves(earside, false);

            var curveData = TryGetRecdCurveData(earside);
            if (curveData != null)
            {
                if (!curveData.IsCalculated)
                {
                    if (curveData.HaveEar)
                    {
                        AddVisibleCurve(earside, CreateRecdCurveViewModel(curveData, earside, RecdCurveType.Ear), false);
                    }
                    if (curveData.HaveCoupler)
                    {
                        AddVisibleCurve(earside, CreateRecdCurveViewModel(curveData, earside, RecdCurveType.Coupler), false);
                    }
                }

                if (curveData.HaveRecd)
                {
                    AddVisibleCurve(earside, CreateRecdCurveViewModel(curveData, earside, RecdCurveType.RECD), false);
                }
            }

            return true;
        }

        /// <summary>
        /// Writing a measured ear or coupler curve clears IsCalculated, so the data counts as
        /// measured again.
        /// </summary>
        private void SaveCurve(Earside earside, RecdCurveType type, ProbePoint[] points)
        {
            var recdCurveData = GetStoredRecdCurveData(earside);
            recdCurveData.IsCalculated = false;
            if (type == RecdCurveType.Coupler)
            {
                recdCurveData.CouplerPoints = points;
            }
            else
            {
                recdCurveData.EarPoints = points;
            }
        }

        /// <summary>
        /// Stores RemCore's result for the side as an ear or coupler curve. It does nothing if
        /// there is no result. The first saved curve fixes m_signalLevel, so the next start replays
        /// that level.
        /// </summary>
        private void Save(Earside earside, RecdCurveType type)
        {
            var points = RemCore.GetResult(earside)?.Points;
            if (points == null)
            {
                return;
            }

            SaveCurve(earside, type, points);

            if (!m_signalLevel.HasValue)
            {
                // Record the signal level of the RECD
                var signalLevel = RemCore.GetResult(Earside).SignalLevel;
                m_signalLevel = signalLevel;
            }

            // If an Insert Measurement, copy the coupler curve to the opposite earside and calibrate
            if (MeasurementType.IsInsert() && type == RecdCurveType.Coupler)
            {
                SaveCurve(earside.Opposite(), type, (ProbePoint[])points.Clone());
                // The coupler is measured once for both ears: a copy of its points goes to the
                // opposite side (an edit of one ear's RECD clears that ear's coupler in place), and
                // they become the stored calibration.
                SaveCalibration(earside);
            }

            // A coupler save can touch both sides, so both are redrawn; an ear save redraws only
            // its own side.
            UpdateVisibleCurves(type == RecdCurveType.Coupler ? Earside.Both : earside);
        }

        /// <summary>
        /// Saving through the base path is disabled; results are stored by Save(earside, type) from
        /// Stop.
        /// </summary>
        protected override bool Save(Earside earside) => false;

        /// <summary>
        /// Clears both ears' RECD data and the recorded signal level. Rerunning UpdateCalibration
        /// afterwards can recreate curve data holding the stored coupler calibration.
        /// </summary>
        public override void ClearData()
        {
            (m_remViewModel.LeftSession?.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet)?.Clear();
            (m_remViewModel.RightSession?.FirstOrDefault(n => n.TestId == TestId) as RecdDataSet)?.Clear();

            UpdateVisibleCurves();
            UpdateCommands();
            m_colorPool.Reset();
            m_signalLevel = null;
            UpdateCalibration();
        }

        /// <summary>
        /// Removes one curve from a side and returns whether anything was removed. Ear and RECD
        /// both clear EarPoints. Deleting the coupler also drops m_calData and the matching
        /// calibration entry. Once a side holds neither curve, its data set is emptied and the
        /// signal level is reset.
        /// </summary>
        private bool Delete(Earside side, RecdCurveType type)
        {
            var curveData = TryGetRecdCurveData(side);
            if (curveData == null)
            {
                return false;
            }

            switch (type)
            {
                case RecdCurveType.Coupler:
                    if (curveData.CouplerPoints == null)
                    {
                        return false;
                    }
                    curveData.CouplerPoints = null;
                    m_calData = null;

                    if (m_allCalData != null && m_allCalData.TryGetValue(RemCore.Hardware.Id, out var options))
                    {
                        options.Remove(OutputType.Output());
                    }

                    break;
                case RecdCurveType.Ear:
                case RecdCurveType.RECD:
                    if (curveData.EarPoints == null)
                    {
                        return false;
                    }
                    curveData.EarPoints = null;
                    break;
            }

            if (curveData.CouplerPoints == null && curveData.EarPoints == null)
            {
                m_signalLevel = null;
                GetDataSet(side).Clear();
            }

            return true;
        }

        /// <summary>
        /// Delete the specified curve
        /// </summary>
        /// <param name="remCurveViewModel">The curve view model</param>
        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            // A coupler curve is deleted on both sides and the calibration file is rewritten.
            // Other curves are deleted on their own side, and also on the opposite side while Ctrl
            // is held.
            if (remCurveViewModel is RecdCurveViewModel recdCurveViewModel)
            {
                if (recdCurveViewModel.RecdCurveType == RecdCurveType.Coupler)
                {
                    var changed = Delete(recdCurveViewModel.Earside, recdCurveViewModel.RecdCurveType);
                    var changedOpposite = Delete(recdCurveViewModel.Earside.Opposite(), recdCurveViewModel.RecdCurveType);

                    if (changed || changedOpposite)
                    {
                        UpdateVisibleCurves(Earside.Both);
                    }

                    SaveCalibrationFile();
                }
                else
                {
                    if (Delete(recdCurveViewModel.Earside, recdCurveViewModel.RecdCurveType))
                    {
                        // Once the ear points are gone, the coupler points are either refilled
                        // from calibration or cleared.
                        UpdateCouplerCurves(recdCurveViewModel.Earside);
                        UpdateVisibleCurves(recdCurveViewModel.Earside);
                    }

                    if (KeyboardHelper.IsCtrlDown)
                    {
                        if (Delete(recdCurveViewModel.Earside.Opposite(), recdCurveViewModel.RecdCurveType))
                        {
                            UpdateCouplerCurves(recdCurveViewModel.Earside.Opposite());
                            UpdateVisibleCurves(recdCurveViewModel.Earside.Opposite());
                        }
                    }
                }
            }
        }

        private RecdMeasurementType MeasurementType => m_recdSettings.MeasurementType;

        /// <summary>
        /// Sets the running flag before Start, because OnProcessData and OnUpdateLiveCurves read
        /// it. If Start fails, both flags are reset so the start commands become usable again.
        /// </summary>
        private void StartRecd(bool coupler)
        {
            if (m_isEarRunning || m_isCouplerRunning)
            {
                return;
            }

            m_isCouplerRunning = coupler;
            m_isEarRunning = !coupler;
            TestSignal.OutputType = OutputType;
            IsInEditMode = false;
            if (!Start(Earside, true))
            {
                m_isCouplerRunning = m_isEarRunning = false;
            }
        }

        protected override void OnStarted(bool autoStop)
        {
            base.OnStarted(autoStop);
            // The regulator uses the probe reference only for insert measurements.
            LevelRegulator.UseProbeReference = MeasurementType.IsInsert();
            LevelRegulator.TargetLevel = Level;
            // With a recorded signal level the signal plays at that level, so the second curve of
            // a pair matches the first; otherwise the regulator brings it to the target level.
            if (m_signalLevel != null)
            {
                LevelRegulator.Mode = LevelRegulatorMode.TargetAndSignalConstant;
                TestSignal.Level = m_signalLevel.Value;
            }
            else
            {
                LevelRegulator.Mode = LevelRegulatorMode.Regulate;
            }
        }

        /// <summary>
        /// The curve type is read before the flags are cleared. The base is told not to save,
        /// because this class saves through Save(Earside, type). Live points are dropped so the
        /// live curve stops showing the last data.
        /// </summary>
        public override void Stop(bool saveData = true)
        {
            if (!IsRunning)
            {
                return;
            }
            var type = m_isEarRunning ? RecdCurveType.Ear : RecdCurveType.Coupler;
            m_isEarRunning = m_isCouplerRunning = false;
            base.Stop(false);
            if (saveData)
            {
                Save(Earside, type);
            }

            if (m_liveCurve != null)
            {
                m_liveCurve.Points = null;
            }
        }

        protected override void OnStopped(bool saveData)
        {
            base.OnStopped(saveData);
        }

        protected override bool IsSingleEarside => true;

        /// <summary>
        /// Insert measurements use the insert output type from the RECD settings; otherwise the
        /// free-field speaker output type is used. The Unlimited flag is always added.
        /// </summary>
        private OutputType OutputType => (MeasurementType.IsInsert() ? m_recdSettings.InsertOutputType : GeneralRemSettings.FFSpeakerSettings.OutputType) | OutputType.Unlimited;

        protected override void UpdateCommands()
        {
            StartEarCommand.Update();
            StartCouplerCommand.Update();
            StopCommand.Update();
        }

        public ManualCommand StartEarCommand { get; private set; }

        public ManualCommand StartCouplerCommand { get; private set; }

        public ManualCommand PredictCommand { get; private set; }

        #region Implementation of IRemDataViewModel

        /// <summary>
        /// False when the side has no RECD data.
        /// </summary>
        public bool HaveRecd(Earside earside) => TryGetRecdCurveData(earside)?.HaveRecd == true;

        /// <summary>
        /// Null when the side has no RECD data; otherwise the RECD as computed by the curve data.
        /// </summary>
        public GainPoint[] GetRecd(Earside earside) => TryGetRecdCurveData(earside)?.CalcRecd();

        #endregion

        #region Implementation of IRemDataEdit

        /// <summary>
        /// Turning edit mode on or off toggles dots on RECD curves whose ear points number fewer
        /// than 20; curves without ear points are left as they are. It also switches the pen cursor
        /// on or off.
        /// </summary>
        public bool IsInEditMode
        {
            get => m_isInEditMode;
            set
            {
                if (value == m_isInEditMode)
                {
                    return;
                }
                m_isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
                foreach (var curve in VisibleRemCurves)
                {
                    if (curve is RecdCurveViewModel curveViewModel)
                    {
                        if (curveViewModel.RecdCurveType == RecdCurveType.RECD)
                        {
                            if (curveViewModel.RecdCurveData.EarPoints?.Length < 20)
                            {
                                curve.ShowDots = m_isInEditMode;
                            }
                        }
                    }
                }
                MouseCursorHelper.Instance.Cursor = m_isInEditMode ? Cursors.Pen : (Cursor)null;
            }
        }

        /// <summary>
        /// Turning the hit box on also turns hearing aid mode on; turning it off leaves hearing aid
        /// mode unchanged.
        /// </summary>
        public bool UseHitBox
        {
            get => m_useHitBox;
            set
            {
                if (value == m_useHitBox)
                {
                    return;
                }
                m_useHitBox = value;
                if (m_useHitBox)
                {
                    UseHearingAid = true;    // Set hitbox mode must also set hearing aid mode
                }
                OnPropertyChanged(nameof(UseHitBox));
            }
        }

        public bool UseHearingAid
        {
            get => m_useHearingAid;
            set => SetProperty(value, ref m_useHearingAid, nameof(UseHearingAid));
        }

        /// <summary>
        /// The side is selected even when not editing. While editing, the frequency is snapped and
        /// the point is added to the side's RECD, creating the side's data if needed.
        /// </summary>
        public void StorePoint(Earside earside, int frequency, double level)
        {
            Earside = earside;
            if (!m_isInEditMode)
            {
                return;
            }
            frequency = RoundFrequency(frequency);
            var curveData = GetStoredRecdCurveData(earside);
            curveData.AddRecdPoint(new GainPoint(frequency, level));
            UpdateVisibleCurves(earside);
        }

        /// <summary>
        /// The side is selected even when not editing. Unlike StorePoint, no data is created; a
        /// missing curve or point leaves the graph untouched.
        /// </summary>
        public void DeletePoint(Earside earside, int frequency)
        {
            Earside = earside;
            if (!m_isInEditMode)
            {
                return;
            }

            frequency = RoundFrequency(frequency);
            var curveData = TryGetRecdCurveData(earside);
            if (curveData == null)
            {
                return;
            }

            if (curveData.DeleteRecdPoint(frequency))
            {
                UpdateVisibleCurves(earside);
            }
        }
        #endregion
        /// <summary>
        /// Clamps the value to 125..8000 and then picks the listed frequency nearest to it on a log
        /// scale, so the split between two neighbours lies at their geometric mean. For example,
        /// with 1000 and 2000 as neighbours, 1400 maps to 1000 because the midpoint is about 1414.
        /// Ties keep the earlier entry, and an empty list returns 0.
        /// </summary>
        internal int RoundFrequency(int value)
        {
            if (value < 125)
            {
                value = 125;
            }
            if (value > 8000)
            {
                value = 8000;
            }

            var result = 0;
            var min = double.MaxValue;
            var logValue = Math.Log(value);
            foreach (var frequency in m_frequencies)
            {
                var diff = Math.Abs(logValue - Math.Log(frequency));
                if (diff < min)
                {
                    min = diff;
                    result = frequency;
                }
            }

            return result;
        }
        /// <summary>
        /// A single controls panel is created, and it is made active.
        /// </summary>
        protected override void CreateSidePanels()
        {
            m_sidePanels.Clear();
            m_sidePanels.Add(new BaseSidePanel(new ControlsIcon(), new RecdControls(this)));
            ActiveSidePanel = m_sidePanels.FirstOrDefault();
        }

        /// <summary>
        /// Copies a curve's data to the opposite ear as a clone, so later edits on one side do not
        /// change the other. If the opposite ear already has data, the user must confirm first.
        /// </summary>
        private void CopyToOpposite(object curveObject)
        {
            if (!(curveObject is RecdCurveViewModel curveModel))
            {
                return;
            }
            var opposite = curveModel.Earside.Opposite();
            var dataSet = GetDataSet(opposite);
            if (dataSet.Any())
            {
                if (!SuiteProps.QuestionMessageBox(Resources.DataAlreadyExists, null, MessageBoxButton.YesNo))
                {
                    return;
                }
            }
            dataSet.Clear();
            dataSet.Add((RecdCurveData)curveModel.RecdCurveData.Clone());
            UpdateVisibleCurves(opposite);
        }

        public ICommand CopyToOppositeCommand { get; private set; }

        /// <summary>
        /// The setup uses the RECD settings and adds one fitting settings tab.
        /// </summary>
        protected override ISetup GenerateSetup() => new BaseSetupViewModel(SettingsResources.General_Group, m_moduleController.SettingsManager.GetSetting<RemSettings>().RecdSettings, TestId.RECD) {
            SetupTabs = {
                        new FittingSetupViewModel(FittingSettings, RemViewModel.ModuleController)
                    }
        };

        protected override FrameworkElement GenerateView() => new RecdView(this);
    }
}
