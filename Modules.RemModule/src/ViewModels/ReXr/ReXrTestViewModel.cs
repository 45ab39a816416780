using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.ReXr;

namespace Modules.RemModule.ViewModels.ReXr
{
    /// <summary>
    /// The real-ear response test that the REUR, REAR, REOR and REIG entries share: it measures with
    /// the REM core, draws the running measurement live, keeps each finished one in the session's
    /// data set of the test (REIG measured against the ear's REUR) and draws the kept curves with
    /// the targets of the prescription at the target levels.
    /// </summary>
    public class ReXrTestViewModel : BaseRemTargetTestViewModel, IRemTest
    {
        private readonly RemCurveData[] m_liveCurveData = new RemCurveData[2];

        public ReXrTestViewModel(BaseRemViewModel remViewModel)
            : base(remViewModel, TestId.ReXr)
        {
        }

        #region Curve types

        /// <summary>
        /// The target a curve of the test is measured against: the REAR in SPL or as gain, the REIG
        /// as insertion gain; the other tests have none.
        /// </summary>
        public static FittingCurveType ToFittingCurveType(RemCurveType curveType, TestId testId)
        {
            switch (testId)
            {
                case TestId.REAR:
                    return curveType.ToDrawnCurveType() == RemCurveType.Gain ? FittingCurveType.REAG : FittingCurveType.REARSpl;
                case TestId.REIG:
                    return FittingCurveType.REIG;
                default:
                    return FittingCurveType.Undefined;
            }
        }

        protected override FittingCurveType FittingCurveType => ToFittingCurveType(CurveType, TestId);

        /// <summary>
        /// The kept curves hold the curve type they were made with, so they are made again.
        /// </summary>
        protected override void UpdateCurveType()
        {
            base.UpdateCurveType();
            if (m_isConstructed)
            {
                ReCreateVisibleCurves();
            }
        }

        #endregion

        #region Targets

        /// <summary>
        /// The targets a curve is measured against: the calculator's prescription and its target of
        /// the fitting curve type at each level. Null without a calculator or a target type.
        /// </summary>
        public static RemTargetData CreateTargetData(ITargetCalculator calculator, FittingCurveType fittingCurveType, IEnumerable<int> levels)
        {
            if (calculator == null || fittingCurveType == FittingCurveType.Undefined || levels == null)
            {
                return null;
            }

            var targets = new Dictionary<int, IList<GainPoint>>();
            foreach (var level in levels.Distinct())
            {
                var points = calculator.CalculateTarget(fittingCurveType, level);
                if (points != null && points.Count > 0)
                {
                    targets[level] = points.Where(p => p != null).Select(p => new GainPoint(p.Frequency, p.Gain)).ToList();
                }
            }

            return new RemTargetData
            {
                PrescriptionType = calculator.FittingType,
                PrescriptionName = calculator.Name,
                FittingType = fittingCurveType,
                Targets = targets
            };
        }

        #endregion

        #region Data

        private ReXrDataSet GetDataSet(Earside earside, TestId testId, bool create)
        {
            var session = GetSession(earside);
            if (session == null)
            {
                return null;
            }

            var dataSetId = testId.ToDataSetId();
            var dataSet = session.FirstOrDefault(n => n.TestId == dataSetId) as ReXrDataSet;
            if (dataSet == null && create)
            {
                dataSet = new ReXrDataSet(dataSetId);
                session.Add(dataSet);
            }

            return dataSet;
        }

        /// <summary>
        /// The ear's REUR: the last one measured.
        /// </summary>
        private RemCurveData GetReur(Earside earside) => GetDataSet(earside, TestId.REUR, false)?.LastOrDefault();

        /// <summary>
        /// A finished measurement is kept with the conditions it ran under and the targets it was
        /// measured against.
        /// </summary>
        protected override bool Save(Earside earside, ProbePoint[] points)
        {
            if (points == null || points.Length == 0)
            {
                return false;
            }

            var dataSet = GetDataSet(earside, TestId, true);
            if (dataSet == null)
            {
                return false;
            }

            var curveData = new RemCurveData
            {
                Points = points.Select(p => new ProbePoint(ref p)).ToArray(),
                TargetData = CreateTargetData(m_remViewModel.GetTargetCalculator(earside.Index()), FittingCurveType,
                    TargetLevels?.Select(l => l.Level))
            };
            SetCurveDataConditions(curveData, earside);
            dataSet.Add(curveData);
            return true;
        }

        public override bool CanClearData => true;

        public override void ClearData()
        {
            ClearData(TestId);
        }

        /// <summary>
        /// Empties the test's data set of both ears.
        /// </summary>
        public void ClearData(TestId testId)
        {
            Stop(false);
            for (int i = 0; i < 2; i++)
            {
                GetDataSet(i.ToEarside(), testId, false)?.Clear();
            }

            m_colorPool.Reset();
            UpdateVisibleCurves();
        }

        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            if (remCurveViewModel is ReXrCurveViewModel curve && curve.TestId == TestId
                && DeleteCurve<ReXrDataSet, RemCurveData>(remCurveViewModel))
            {
                UpdateVisibleCurves(remCurveViewModel.Earside);
            }
        }

        #endregion

        #region Curves

        /// <summary>
        /// A curve drawn in the test's curve type; named by the test unless a name is given.
        /// </summary>
        private ReXrCurveViewModel CreateCurveViewModel(RemCurveData curveData, Earside earside, string name = null)
        {
            var drawnType = CurveType.ToDrawnCurveType();
            var baseGain = drawnType == RemCurveType.BaseRemtarget ? m_reurCurve[earside.Index()] : null;
            return name == null
                ? new ReXrCurveViewModel(curveData, drawnType, earside, TestId, InterpolationMethod, GeneralRemSettings.SmoothIndex, baseGain)
                : new ReXrCurveViewModel(curveData, drawnType, earside, name, InterpolationMethod, GeneralRemSettings.SmoothIndex, baseGain) { TestId = TestId };
        }

        protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            var curves = new ObservableCollection<IRemCurveViewModel>();
            var index = earside.Index();
            m_reurCurve[index] = GetReur(earside);

            // A test that needs the REUR shows nothing on an ear without one.
            if (RequireReur && m_reurCurve[index] == null)
            {
                return curves;
            }

            if (TestId != TestId.REUR && m_reurCurve[index] != null && m_testSettings?.ReurOverlaySettings?.ShowReur == true)
            {
                curves.Add(new ReXrCurveViewModel(m_reurCurve[index], RemCurveType.Output, earside, TestId.REUR, InterpolationMethod,
                    GeneralRemSettings.SmoothIndex) { CanDelete = false });
            }

            var dataSet = GetDataSet(earside, TestId, false);
            if (dataSet != null)
            {
                foreach (var curveData in dataSet)
                {
                    curves.Add(CreateCurveViewModel(curveData, earside));
                }
            }

            return curves;
        }

        protected override bool UpdateVisibleCurves(Earside earside)
        {
            if (!earside.IsSingleSide())
            {
                return base.UpdateVisibleCurves();
            }

            MergingVisibleRemCurves.SetCollection(earside.Index(), AvailableEarside.Includes(earside) ? CreateVisibleCurves(earside) : null);
            return true;
        }

        /// <summary>
        /// A fresh live curve for each ear that is measured.
        /// </summary>
        protected override void OnCreateCurveData()
        {
            for (int i = 0; i < 2; i++)
            {
                m_liveCurveData[i] = null;
                if (IsEarsideEnabled(i))
                {
                    m_liveCurveData[i] = new RemCurveData();
                    SetCurveDataConditions(m_liveCurveData[i], i.ToEarside());
                }
            }
        }

        protected override void OnUpdateLiveCurves()
        {
            ClearLiveCurves();
            for (int i = 0; i < 2; i++)
            {
                if (m_liveCurveData[i] != null)
                {
                    var curve = CreateCurveViewModel(m_liveCurveData[i], i.ToEarside(), CurveName);
                    curve.CanDelete = false;
                    curve.IsHighlighted = true;
                    LiveRemCurves.Add(curve);
                }
            }
        }

        private void OnImmediateData(Earside earside, ProbePoint[] points)
        {
            if (!IsRunning || !earside.IsSingleSide())
            {
                return;
            }

            m_liveCurveData[earside.Index()]?.SetPoints(points);
        }

        #endregion

        #region Activation

        public override void Activate(bool loadDefaults = true)
        {
            RemCore.ProcessImmediateData = true;
            RemCore.OnImmediateData -= OnImmediateData;
            RemCore.OnImmediateData += OnImmediateData;
            base.Activate(loadDefaults);
        }

        public override void Deactivate(bool resetTest)
        {
            base.Deactivate(resetTest);
            RemCore.OnImmediateData -= OnImmediateData;
            RemCore.ProcessImmediateData = null;
        }

        #endregion

        protected override FrameworkElement GenerateView() => new ReXrView(this);
    }
}
