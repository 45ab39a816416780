/*
 * Holds the results of an attack and release measurement at one frequency. Each phase has its own
 * point list, start time and time, and a level step is shared by both. The resolution properties
 * take the time spacing from the point lists. Clone copies the scalar values and then rebuilds the
 * lists and conditions itself.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit.Tests;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Hit.AttackRelease
{
    /// <summary>
    /// Attack and Release test results
    /// </summary>
    public class AttackReleaseCurveData : BaseHitCurveData
    {
        #region Fields
        private int m_frequency;

        /// <summary>
        /// Both lists start empty rather than null, so a new instance reports a resolution of 1.0
        /// until enough points are added.
        /// </summary>
        private IList<AttackReleasePoint> m_attackPoints = new List<AttackReleasePoint>();
        private IList<AttackReleasePoint> m_releasePoints = new List<AttackReleasePoint>();

        private double m_attackStartTime;
        private double m_releaseStartTime;
        private double m_attackTime;
        private double m_releaseTime;
        private double m_levelStep;

        #endregion

        #region Properties
        /// <inheritdoc />
        public int Frequency { get => m_frequency; set => SetProperty(value, ref m_frequency); }

        /// <inheritdoc />
        
        [CloneIgnore]
        public IList<AttackReleasePoint> AttackPoints { get => m_attackPoints; set => SetProperty(value, ref m_attackPoints); }

        /// <inheritdoc />
        
        [CloneIgnore]
        public IList<AttackReleasePoint> ReleasePoints { get => m_releasePoints; set => SetProperty(value, ref m_releasePoints); }

        /// <inheritdoc />
        public double LevelStep { get => m_levelStep; set=>SetProperty(value, ref m_levelStep); }

        /// <inheritdoc />
        public double AttackStartTime { get => m_attackStartTime; set => SetProperty(value, ref m_attackStartTime); }

        /// <inheritdoc />
        public double AttackTime { get => m_attackTime; set => SetProperty(value, ref m_attackTime); }

        /// <inheritdoc />
        public double ReleaseTime { get => m_releaseTime; set => SetProperty(value, ref m_releaseTime); }

        /// <inheritdoc />
        public double ReleaseStartTime { get => m_releaseStartTime; set => SetProperty(value, ref m_releaseStartTime); }

        /// <inheritdoc />
        public double AttackResolution
        {
            get
            {
                // The null-conditional makes a null list compare as false, so null, empty, one-
                // and two-point lists all take the fallback.
                if (!(m_attackPoints?.Count > 2))
                {
                    // 1.0 is the fallback spacing when there are not enough points.
                    return 1.0;
                }

                // The spacing is taken only from the first two points, so it assumes even steps.
                // For example, times 0.5, 1.0, 1.5 give 0.5.
                return m_attackPoints[1].Time - m_attackPoints[0].Time;
            }
        }

        /// <inheritdoc />
        public double ReleaseResolution
        {
            get
            {
                // This follows the same rule as AttackResolution: the list needs at least three
                // points.
                if (!(m_releasePoints?.Count > 2))
                {
                    return 1.0;
                }
                // For example, release times 2.0, 2.25, 2.5 give 0.25.
                return m_releasePoints[1].Time - m_releasePoints[0].Time;
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // Both point lists carry CloneIgnore, so they are skipped here and filled in just
            // below.
            var res = (AttackReleaseCurveData)CloneHelper.CloneObject(this);
            // ToList gives the copy its own list, so adding to or removing from it leaves the
            // source list unchanged. A null source list stays null.
            res.AttackPoints = this.AttackPoints?.ToList();
            res.ReleasePoints = this.ReleasePoints?.ToList();
            // The conditions are cloned here as well, so the copy gets its own conditions object
            // rather than the source's.
            if (this.m_conditions != null)
            {
                res.m_conditions = (HitDataConditions)this.m_conditions.Clone();
            }
            return res;
        }

        #endregion
    }
}
