/*
 * Turns one attack/release measurement into drawable point lists. UpdatePoints copies the data's
 * attack and release samples, sorted by time, into two observable collections and marks where each
 * phase starts and ends at the sample nearest in time. It runs once in the constructor and again
 * whenever the data reports a change to its points or times. The curve type decides which lists
 * are filled; a phase it leaves out stays empty. X and Y give the attack list when the Attack flag
 * is set, and the release list otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Data.Hit.AttackRelease;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit.Tests;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Hit.AttackRelease
{
    /// <summary>
    /// Attack and release curves of one measurement as (time, output) points, with the points where
    /// each phase starts and ends: at its start time and its start time plus the measured attack or
    /// release time.
    /// </summary>
    public class AttackReleaseCurveViewModel : BaseHitCurveViewModel
    {
        private readonly AttackReleaseCurveData m_curveData;
        /// <summary>
        /// Flags that choose the phases to fill; when both are set, X and Y still expose only the
        /// attack points.
        /// </summary>
        private readonly ArCurveType m_arCurveType;
        private readonly ObservableCollection<Point> m_attackPoints = new ObservableCollection<Point>();
        private readonly ObservableCollection<Point> m_releasePoints = new ObservableCollection<Point>();
        /// <summary>
        /// Each marker is null while its curve is empty.
        /// </summary>
        private Point? m_attackStartPoint;
        private Point? m_attackEndPoint;
        private Point? m_releaseStartPoint;
        private Point? m_releaseEndPoint;

        public AttackReleaseCurveViewModel(AttackReleaseCurveData curveData, Earside earside, ArCurveType arCurveType)
            : base(earside)
        {
            m_curveData = curveData;
            m_arCurveType = arCurveType;
            // The data's own colour wins; without one, the earside's line colour is used.
            m_color = m_curveData.Color ?? earside.GetLineColor();
            // The handler is attached before the first UpdatePoints call, and Dispose detaches it.
            m_curveData.PropertyChanged += OnCurveDataPropertyChanged;
            UpdatePoints();
        }

        public AttackReleaseCurveData AttackReleaseCurveData => m_curveData;

        public override IHitCurveData HitCurveData => m_curveData;

        public ArCurveType ArCurveType => m_arCurveType;

        public IObservableCollection<Point> AttackPoints => m_attackPoints;

        public IObservableCollection<Point> ReleasePoints => m_releasePoints;

        public Point? AttackStartPoint { get => m_attackStartPoint; private set => SetProperty(value, ref m_attackStartPoint); }
        public Point? AttackEndPoint { get => m_attackEndPoint; private set => SetProperty(value, ref m_attackEndPoint); }
        public Point? ReleaseStartPoint { get => m_releaseStartPoint; private set => SetProperty(value, ref m_releaseStartPoint); }
        public Point? ReleaseEndPoint { get => m_releaseEndPoint; private set => SetProperty(value, ref m_releaseEndPoint); }

        /// <summary>
        /// X and Y build a new array on every read.
        /// </summary>
        public override double[] X => (m_arCurveType.HasFlag(ArCurveType.Attack) ? m_attackPoints : m_releasePoints).Select(p => p.X).ToArray();

        public override double[] Y => (m_arCurveType.HasFlag(ArCurveType.Attack) ? m_attackPoints : m_releasePoints).Select(p => p.Y).ToArray();

        public override string Description => string.Format(Resources.AttackReleaseCurveViewModel_Description,
            m_curveData.Frequency, m_curveData.AttackTime, m_curveData.ReleaseTime);

        /// <summary>
        /// Widens start and finish to the times the curve is drawn at: the attack times, and the
        /// release times counted from the release start.
        /// </summary>
        public void GetTimeRange(ref double start, ref double finish)
        {
            // Start and finish are only ever widened, and an empty list is skipped. For example,
            // start 0 and finish 100 with attack times 5 to 80 stay 0 and 100.
            if (m_attackPoints.Count > 0)
            {
                start = Math.Min(start, m_attackPoints.Min(p => p.X));
                finish = Math.Max(finish, m_attackPoints.Max(p => p.X));
            }
            if (m_releasePoints.Count > 0)
            {
                // Release times are shifted so that the release start marker counts as 0. For
                // example, samples at 200 to 450 with the marker at 200 widen the range to 0 to
                // 250. Without a marker, no shift is made.
                var offset = m_releaseStartPoint?.X ?? 0;
                start = Math.Min(start, m_releasePoints.Min(p => p.X) - offset);
                finish = Math.Max(finish, m_releasePoints.Max(p => p.X) - offset);
            }
        }

        public override void Clear()
        {
            // Only the data's lists are replaced; the collections here are refilled through
            // OnCurveDataPropertyChanged when the data reports the change.
            m_curveData.AttackPoints = new List<AttackReleasePoint>();
            m_curveData.ReleasePoints = new List<AttackReleasePoint>();
        }

        private void OnCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A change to points or timing recomputes all four markers, because each is looked
                // up from the times; Frequency only affects Description.
                case nameof(AttackReleaseCurveData.AttackPoints):
                case nameof(AttackReleaseCurveData.ReleasePoints):
                case nameof(AttackReleaseCurveData.AttackStartTime):
                case nameof(AttackReleaseCurveData.AttackTime):
                case nameof(AttackReleaseCurveData.ReleaseStartTime):
                case nameof(AttackReleaseCurveData.ReleaseTime):
                    UpdatePoints();
                    OnPropertyChanged(nameof(Description));
                    break;
                case nameof(AttackReleaseCurveData.Frequency):
                    OnPropertyChanged(nameof(Description));
                    break;
            }
        }

        private void UpdatePoints()
        {
            // A phase outside the curve type gets null, which Fill turns into an empty collection.
            Fill(m_attackPoints, m_arCurveType.HasFlag(ArCurveType.Attack) ? m_curveData.AttackPoints : null);
            Fill(m_releasePoints, m_arCurveType.HasFlag(ArCurveType.Release) ? m_curveData.ReleasePoints : null);
            AttackStartPoint = PointAt(m_attackPoints, m_curveData.AttackStartTime);
            // An end marker is the sample nearest to the start time plus the measured duration.
            // For example, attack start 10 and attack time 35 pick the sample closest to 45.
            AttackEndPoint = PointAt(m_attackPoints, m_curveData.AttackStartTime + m_curveData.AttackTime);
            ReleaseStartPoint = PointAt(m_releasePoints, m_curveData.ReleaseStartTime);
            ReleaseEndPoint = PointAt(m_releasePoints, m_curveData.ReleaseStartTime + m_curveData.ReleaseTime);
        }

        private static void Fill(ObservableCollection<Point> target, IList<AttackReleasePoint> source)
        {
            // The clear and the refill both happen inside the suppression scope, which also covers
            // the early return on a null source.
            using (new Seldavex.MvvmTools.Collections.SuppressCollectionNotifications(target))
            {
                target.Clear();
                if (source == null)
                    return;
                // Sorting by time makes the source order irrelevant; samples with equal times keep
                // their source order, because OrderBy is stable.
                foreach (var p in source.OrderBy(p => p.Time))
                    target.Add(new Point(p.Time, p.Output));
            }
        }

        /// <summary>
        /// The curve point nearest in time, or null on an empty curve.
        /// </summary>
        private static Point? PointAt(IList<Point> points, double time)
        {
            if (points.Count == 0)
                return null;
            // Ties go to the earlier point in list order, because OrderBy is stable. The whole
            // list is sorted on each call.
            return points.OrderBy(p => Math.Abs(p.X - time)).First();
        }

        public override void Dispose()
        {
            m_curveData.PropertyChanged -= OnCurveDataPropertyChanged;
            base.Dispose();
        }
    }
}
