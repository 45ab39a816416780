/*
 * Builds the tympanogram graph of one earside, with pressure from −400 to 200 daPa on X and
 * compliance from 0 on Y. Two filtered views of the data view model's curve and overlay
 * collections keep only the curves on this side, and a change of Earside re-filters both. The Y
 * maximum is recomputed at construction and whenever the main curve view changes. It comes either
 * from a fixed scale in the settings or, with Auto or without settings, from the highest impedance
 * of the shown curves. Overlay curves do not enter the scale.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Common.Config.TestSettings.Impedance;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Impedance.Tymp
{
    /// <summary>
    /// Tympanogram of one earside: the curves (and overlay curves) of that side, compliance (ml)
    /// over pressure (daPa). The compliance axis reaches the scale factor of the settings, or with
    /// Auto the highest point of the curves rounded up to 0.5 ml.
    /// </summary>
    public class TympGraphViewModel : BaseGraphViewModel, IDisposable
    {
        /// <summary>
        /// UpdateScale indexes this table by the TympScaleFactor value cast to int, so entry n is
        /// the maximum for factor value n.
        /// </summary>
        private static readonly double[] s_scales = { 0, 0.5, 1, 1.5, 2, 2.5, 3, 3.5, 4, 4.5, 5 };
        /// <summary>
        /// Auto scaling never goes below this value, so empty or flat data still shows 0 to 1.5 ml.
        /// </summary>
        private const double c_minAutoScale = 1.5;

        private readonly TympSettings m_tympSettings;
        private readonly FilteredObservableCollection<TympCurveViewModel> m_curves;
        private readonly FilteredObservableCollection<TympCurveViewModel> m_overlayCurves;
        private Earside m_earside;

        public TympGraphViewModel(Earside earside, ITympDataViewModel tympDataViewModel, TympSettings tympSettings, bool asIcon = false)
        {
            m_earside = earside;
            m_tympSettings = tympSettings;
            IsIcon = asIcon;
            m_curves = new FilteredObservableCollection<TympCurveViewModel>(tympDataViewModel?.TympCurveViewModels, IsOnSide);
            m_overlayCurves = new FilteredObservableCollection<TympCurveViewModel>(tympDataViewModel?.OverlayCurveViewModels, IsOnSide);
            m_curves.CollectionChanged += OnCurvesCollectionChanged;

            m_minX = -400;
            m_maxX = 200;
            m_unitsX = Resources.daPa;
            m_unitsY = Resources.MilliLitre_Symbol;
            UpdateScale();
        }

        /// <summary>
        /// Both filters use this method. It reads m_earside on each call, so the Update calls in
        /// the Earside setter apply the new side.
        /// </summary>
        private bool IsOnSide(TympCurveViewModel curve) => curve != null && m_earside.IncludesOrUndefined(curve.Earside);

        public Earside Earside
        {
            get => m_earside;
            set
            {
                // If the value is unchanged, re-filtering is skipped.
                if (!SetProperty(value, ref m_earside))
                    return;
                m_curves.Update();
                m_overlayCurves.Update();
            }
        }

        public IObservableCollection<TympCurveViewModel> TympCurveViewModels => m_curves;

        public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels => m_overlayCurves;

        public bool ShowNorm => m_tympSettings?.ShowNorm ?? false;

        private void OnCurvesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateScale();

        private void UpdateScale()
        {
            // Without settings, the scale is treated as Auto.
            var scaleFactor = m_tympSettings?.ScaleFactor ?? TympScaleFactor.Auto;
            MinY = 0;
            if (scaleFactor != TympScaleFactor.Auto)
            {
                MaxY = s_scales[(int)scaleFactor];
                return;
            }

            // Takes the impedance of every point of the filtered curves, skipping curves without
            // data. DefaultIfEmpty(0) keeps Max from throwing when there are no points.
            var max = m_curves.Where(c => c.TympCurveData != null).SelectMany(c => c.TympCurveData).Select(p => p.Impedance).DefaultIfEmpty(0).Max();
            // Rounds up to the next 0.5 ml. A maximum of 1.73 gives Ceiling(3.46)/2 = 2.0. A
            // maximum of 0.9 gives 1.0, which is then raised to 1.5.
            MaxY = Math.Max(c_minAutoScale, Math.Ceiling(max * 2) / 2);
        }

        public void Dispose()
        {
            // The handler is detached before the collection is disposed, so no scale update runs
            // during or after the disposal.
            m_curves.CollectionChanged -= OnCurvesCollectionChanged;
            m_curves.Dispose();
            m_overlayCurves.Dispose();
        }
    }
}
