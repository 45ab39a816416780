/*
 * Two slots, one for each ear, carry the running measurement. OnCreateCurveData gives an empty
 * curve to each enabled ear before a run, the REM core's peak and result events fill the slot of
 * their ear while the run lasts, and OnUpdateLiveCurves redraws the slots as highlighted live
 * curves. Save appends the ear's slot to that ear's data set, making the set on demand, and the
 * visible curves are rebuilt from these sets. A change of curve type is pushed to every kept and
 * live curve and to the targets.
 */
using System.Linq;
using System.Windows;
using Common.Data.Rem.Lsm;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Modules.LsmModule.Views.LiveSpeechMap;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Modules.LsmModule.ViewModels.LiveSpeechMap
{
    /// <summary>
    /// The live speech map: measures speech in the ear with the REM core, draws the held peaks or
    /// the long-term average spectrum (LTAS) of the running measurement live, and keeps each
    /// finished measurement (peaks and LTAS) in the session's LSM data set of its ear. The curves
    /// and the targets follow the LSM curve type.
    /// </summary>
    public class LsmTestViewModel : BaseLsmTestViewModel
    {
        /// <summary>
        /// Indexed by earside.Index(); null means the ear takes no part in the current run.
        /// </summary>
        private readonly LsmCurveData[] m_liveCurveData = new LsmCurveData[2];
        private LsmCurveType m_lsmCurveType = LsmCurveType.Ltas;

        public LsmTestViewModel(LsmViewModel lsmViewModel)
            : base(lsmViewModel, TestId.LiveSpeechMap)
        {
        }

        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            set
            {
                // SetProperty returns false when the value is unchanged, so nothing is redrawn
                // then.
                if (!SetProperty(value, ref m_lsmCurveType))
                    return;
                // Only curves that implement ILsmCurveViewModel take the new type; other curves in
                // the collections are left alone.
                foreach (var curve in VisibleRemCurves.Concat(LiveRemCurves).OfType<ILsmCurveViewModel>())
                    curve.LsmCurveType = value;
                UpdateTargets();
            }
        }

        /// <summary>
        /// The targets are computed for the fitting curve type that matches the LSM curve type,
        /// which is why UpdateTargets follows every change of type.
        /// </summary>
        protected override FittingCurveType FittingCurveType => m_lsmCurveType.ToFittingCurveType();

        #region Data

        private LsmDataSet GetDataSet(Earside earside, bool create)
        {
            var session = GetSession(earside);
            // Without a session there is no data set even when create is true, so Save returns
            // false for that ear.
            if (session == null)
                return null;

            var dataSet = session.FirstOrDefault(n => n.TestId == TestId) as LsmDataSet;
            // With create, a missing set is added to the session, so later calls find it as the
            // first set of this test.
            if (dataSet == null && create)
            {
                dataSet = new LsmDataSet();
                session.Add(dataSet);
            }

            return dataSet;
        }

        /// <summary>
        /// The ear's measurement is kept when it has an LTAS, with the peaks it reached.
        /// </summary>
        protected override bool Save(Earside earside)
        {
            var curveData = m_liveCurveData[earside.Index()];
            var dataSet = GetDataSet(earside, true);
            // Peaks alone are not saved; a run that ends before any result data arrived leaves
            // Ltas null and nothing is stored.
            if (curveData?.Ltas == null || dataSet == null)
                return false;

            dataSet.Add(curveData);
            return true;
        }

        public override void ClearData()
        {
            // The run is stopped before the sets are emptied.
            Stop(false);
            for (var i = 0; i < 2; i++)
                GetDataSet(i.ToEarside(), false)?.Clear();

            m_colorPool.Reset();
            UpdateVisibleCurves();
        }

        protected override void DeleteCurve(IRemCurveViewModel remCurveViewModel)
        {
            // Only that ear's curves are rebuilt, and only when the delete succeeded.
            if (DeleteCurve<LsmDataSet, LsmCurveData>(remCurveViewModel))
                UpdateVisibleCurves(remCurveViewModel.Earside);
        }

        #endregion

        #region Curves

        private LsmCurveViewModel CreateCurveViewModel(LsmCurveData curveData, Earside earside)
        {
            return new LsmCurveViewModel(curveData, m_lsmCurveType, earside, InterpolationMethod, GeneralRemSettings.SmoothIndex);
        }

        protected override IObservableCollection<IRemCurveViewModel> CreateVisibleCurves(Earside earside)
        {
            var curves = new ObservableCollection<IRemCurveViewModel>();
            var dataSet = GetDataSet(earside, false);
            if (dataSet != null)
            {
                foreach (var curveData in dataSet)
                    curves.Add(CreateCurveViewModel(curveData, earside));
            }

            return curves;
        }

        protected override bool UpdateVisibleCurves(Earside earside)
        {
            // For both ears, or for no ear, the base rebuilds every curve.
            if (!earside.IsSingleSide())
                return base.UpdateVisibleCurves();

            // Each ear fills its own slot of the merging collection; an ear that is not available
            // gets null, which takes its curves off.
            MergingVisibleRemCurves.SetCollection(earside.Index(), AvailableEarside.Includes(earside) ? CreateVisibleCurves(earside) : null);
            return true;
        }

        /// <summary>
        /// A fresh curve for each ear that is measured.
        /// </summary>
        protected override void OnCreateCurveData()
        {
            for (var i = 0; i < 2; i++)
            {
                // Each slot is cleared first, so a disabled ear keeps no curve from an earlier
                // run.
                m_liveCurveData[i] = null;
                if (IsEarsideEnabled(i))
                {
                    m_liveCurveData[i] = new LsmCurveData();
                    SetCurveDataConditions(m_liveCurveData[i], i.ToEarside());
                }
            }
        }

        protected override void OnUpdateLiveCurves()
        {
            // The live curves are rebuilt from scratch, one highlighted curve for each filled
            // slot.
            ClearLiveCurves();
            for (var i = 0; i < 2; i++)
            {
                if (m_liveCurveData[i] != null)
                {
                    var curve = CreateCurveViewModel(m_liveCurveData[i], i.ToEarside());
                    curve.IsHighlighted = true;
                    LiveRemCurves.Add(curve);
                }
            }
        }

        private void OnPeakData(Earside earside, ProbePoint[] points)
        {
            // Data outside a run, for both ears at once, or for an ear without a slot is dropped;
            // each event replaces the peaks array as a whole.
            if (IsRunning && earside.IsSingleSide() && m_liveCurveData[earside.Index()] != null)
                m_liveCurveData[earside.Index()].Peaks = points;
        }

        private void OnResultData(Earside earside, ProbePoint[] points)
        {
            if (IsRunning && earside.IsSingleSide() && m_liveCurveData[earside.Index()] != null)
                m_liveCurveData[earside.Index()].Ltas = points;
        }

        protected override void SubscribeDataEvents()
        {
            // Removing before adding keeps a repeated subscribe from attaching each handler twice.
            RemCore.OnPeakData -= OnPeakData;
            RemCore.OnPeakData += OnPeakData;
            RemCore.OnResultData -= OnResultData;
            RemCore.OnResultData += OnResultData;
        }

        protected override void UnsubscribeDataEvents()
        {
            RemCore.OnPeakData -= OnPeakData;
            RemCore.OnResultData -= OnResultData;
        }

        #endregion

        protected override FrameworkElement GenerateView() => new LsmView(this);
    }
}
