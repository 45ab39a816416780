/*
 * Sets up an input/output graph. The input axis is fixed at 40 to 100 dB with grid points every 10
 * dB, and the output axis runs from StartY to StartY + RangeY, with its grid levels rebuilt on
 * each change of either value. Curves come from the data view model's visible curves, filtered by
 * earside, and setting Earside re-runs that filter. Dispose releases the filtered collection.
 */
using System;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Hit.InputOutput
{
    /// <summary>
    /// Graph of input/output curves: output level (StartY over RangeY) against input level, for the
    /// curves of its earside.
    /// </summary>
    public class InputOutputGraphViewModel : BaseGraphViewModel, IHitGraphViewModel, IDisposable
    {
        private readonly FilteredObservableCollection<IHitCurveViewModel> m_hitCurves;
        private readonly ObservableCollection<int> m_levels = new ObservableCollection<int>();
        private readonly ObservableCollection<int> m_inputLevels = new ObservableCollection<int>();
        private Earside m_earside;
        private double m_startY = 40;
        private double m_rangeY = 80;

        public InputOutputGraphViewModel(Earside earside, IHitDataViewModel hitDataViewModel, bool asIcon = false)
        {
            m_earside = earside;
            IsIcon = asIcon;
            // A curve whose earside has a negative numeric value is kept on every graph. Other
            // curves pass when m_earside.IncludesOrUndefined accepts their side. The lambda reads
            // m_earside each time the filter runs, so the Update in the Earside setter applies the
            // new side.
            m_hitCurves = new FilteredObservableCollection<IHitCurveViewModel>(hitDataViewModel?.VisibleHitCurves,
                curve => curve != null && ((int)curve.Earside < 0 || m_earside.IncludesOrUndefined(curve.Earside)));
            m_minX = 40;
            m_maxX = 100;
            m_unitsX = Resources.dB;
            m_unitsY = Resources.dB;
            // With 40 and 100 this adds 40, 50 and so on up to 100, which is seven levels.
            for (var level = (int)m_minX; level <= m_maxX; level += 10)
                m_inputLevels.Add(level);
            UpdateLevels();
        }

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside))
                    m_hitCurves.Update();
            }
        }

        public IObservableCollection<IHitCurveViewModel> HitCurves => m_hitCurves;

        /// <summary>Output levels of the grid, every 10 dB.</summary>
        public IObservableCollection<int> Levels => m_levels;

        /// <summary>Input levels of the grid, every 10 dB.</summary>
        public IObservableCollection<int> InputLevels => m_inputLevels;

        public double StartY
        {
            get => m_startY;
            set
            {
                if (SetProperty(value, ref m_startY))
                    UpdateLevels();
            }
        }

        public double RangeY
        {
            get => m_rangeY;
            set
            {
                if (SetProperty(value, ref m_rangeY))
                    UpdateLevels();
            }
        }

        private void UpdateLevels()
        {
            // MaxY is always StartY + RangeY, so a negative RangeY gives a MaxY below MinY and an
            // empty Levels list.
            MinY = m_startY;
            MaxY = m_startY + m_rangeY;
            m_levels.Clear();
            // Levels start at the first multiple of 10 at or above MinY. For example, StartY 35
            // and RangeY 80 give MinY 35, MaxY 115 and levels 40, 50 and so on up to 110.
            for (var level = (int)Math.Ceiling(MinY / 10) * 10; level <= MaxY; level += 10)
                m_levels.Add(level);
        }

        public void Dispose() => m_hitCurves.Dispose();
    }
}
