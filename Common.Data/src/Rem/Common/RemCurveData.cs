using System.Linq;
using Common.Data.Helpers;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Common.Data.Rem.Common
{
    /// <summary> REM Curve data </summary>
    [JsonObject]
    public interface IRemCurveData : ICurveData, ICurveDataComment, ICurveDataColor
    {
        /// <summary> Conditions </summary>
        RemCurveConditions Conditions { get; set; }

        /// <summary> Calibration Conditions </summary>
        RemCalibrationConditions CalConditions { get; set; }

        /// <summary> Comment </summary>
        new string Comment { get; set; }
    }

    /// <inheritdoc cref="IRemCurveData" />
    [JsonObject]
    public class BaseRemCurveData : ObservableData, IRemCurveData
    {
        #region Fields

        /// <summary>
        /// Conditions start as an empty instance so that a new curve has conditions before any are
        /// assigned; calibration conditions start null.
        /// </summary>
        private RemCurveConditions m_conditions = new RemCurveConditions();
        private RemCalibrationConditions m_calConditions;

        /// <summary>
        /// The creation time is used by IsLinked to group curves made in the same test, so it must
        /// stay when a curve is saved and loaded again.
        /// </summary>
        private DateTime m_createTime = DateTime.Now;
        private string m_comment;
        private Color? m_color;

        #endregion

        #region Properties
        
        /// <inheritdoc />
        public RemCurveConditions Conditions
        {
            get => m_conditions;
            set => SetProperty(value, ref m_conditions);
        }

        /// <inheritdoc />
        public RemCalibrationConditions CalConditions
        {
            get => m_calConditions;
            set => SetProperty(value, ref m_calConditions);
        }

        /// <inheritdoc />
        public string Comment
        {
            get => m_comment;
            set => SetProperty(value, ref m_comment);
        }

        /// <summary>
        /// Indicates if this curve is linked with toCurve. Data where created in the same test.
        /// </summary>
        /// <param name="toCurve"></param>
        /// <returns></returns>
        public bool IsLinked(BaseRemCurveData toCurve)
        {
            // Curves count as linked when their creation times differ by at most
            // LinkedDataTimeDifference seconds in either direction; at 3, times 10:00:01 and
            // 10:00:04 link but 10:00:05 does not. A null toCurve throws.
            return Math.Abs(this.CreateTime.Subtract(toCurve.CreateTime).TotalSeconds) <= LinkedDataTimeDifference;
        }

        /// <inheritdoc />
        public DateTime CreateTime
        {
            get => m_createTime;
            set => SetProperty(value, ref m_createTime);
        }

        /// <summary> Gets or sets the curve color </summary>
        public Color? Color
        {
            get => m_color;
            set => SetProperty(value, ref m_color);
        }

        /// <inheritdoc/>
        public override bool IgnoreDataObservableProperty(string propertyName)
        {
            // Color is left out of data observation, so changing a curve's display color does not
            // count as a change to its data.
            return base.IgnoreDataObservableProperty(propertyName) || propertyName == nameof(Color);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The base clone shares the conditions objects, so each one is cloned again here;
            // without that the copy and the original would edit the same conditions.
            var res = (BaseRemCurveData)base.Clone();
            if (this.m_conditions != null)
            {
                res.m_conditions = (RemCurveConditions)this.m_conditions.Clone();
            }

            if (this.m_calConditions != null)
            {
                res.m_calConditions = (RemCalibrationConditions)this.m_calConditions.Clone();
            }
            
            return res;
        }

        #endregion

        /// <summary> Maximum time difference to consider that 2 curves are created in the same test </summary>
        public static int LinkedDataTimeDifference = 3;
    }

    /// <summary>
    ///     Data for REM curves.
    /// </summary>
    public class RemCurveData : BaseRemCurveData
    {
        #region Fields
        protected ProbePoint[] m_points;
        #endregion

        /// <summary>
        ///     Set the input-output points.
        /// </summary>
        /// <param name="points"></param>
        public void SetPoints(ProbePoint[] points)
        {
            // The same array instance would not raise a change through SetProperty, so a
            // notification is raised by hand to make bound views re-read points edited in place.
            if (this.m_points != points)
            {
                this.Points = points;
            }
            else
            {
                // NOTE: Update property IOPoint, when points are already set
                this.NotifyPointsUpdated();
            }
        }

        /// <summary>
        ///     Set the input-output points from gain points.
        /// </summary>
        /// <param name="points"></param>
        public void SetPoints(GainPoint[] points)
        {
            if (points != null)
            {
                // A matching length lets the existing probe points be overwritten in place,
                // keeping the array reference that views already hold.
                if (this.Points != null && this.Points.Length == points.Length)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        // Input is set to zero so that Output holds the gain value alone.
                        this.Points[i].Input = 0;
                        this.Points[i].Output = points[i].Gain;
                    }
                    // NOTE: Update property IOPoint, when points are already set
                    this.NotifyPointsUpdated();
                }
                else
                {
                    // NOTE: Set points by constructor, when points are note initialized prior  
                    this.Points = points.Select(p => new ProbePoint(ref p)).ToArray();
                }
            }
            else if (this.Points != null)
            {
                // A null gain array clears the points; when the points are already null nothing
                // happens and no notification is raised.
                this.Points = null;
                // NOTE: Update property IOPoint, when points are already set
                this.NotifyPointsUpdated();
            }
        }

        /// <summary>
        ///     Access the points.
        /// </summary>
        public virtual ProbePoint[] Points
        {
            get => m_points;
            set => SetProperty(value, ref m_points);
        }

        /// <summary>
        ///     Notify if points have been modified directly by reference.
        ///     Note: Notification will allow to share Input and Output point properties between different ViewModels.
        /// </summary>
        public void NotifyPointsUpdated()
        {
            OnPropertyChanged(nameof(Points));
        }

        /// <summary>
        ///     Calculate gain using the probe points.
        /// </summary>
        /// <returns></returns>
        public GainPoint[] CalcGain()
        {
            // Throws when Points is null; the result has one gain point per probe point, in the
            // same order.
            GainPoint[] gainPoints = new GainPoint[this.Points.Length];
            for (int i = 0; i < gainPoints.Length; i++)
            {
                gainPoints[i] = new GainPoint(ref this.Points[i]);
            }

            return gainPoints;
        }

        /// <summary>
        ///     Gets or sets the target data for the controls curve
        /// </summary>
        public RemTargetData TargetData { get; set; }

        /// <inheritdoc />
        public override object Clone()
        {
            var res = (RemCurveData)base.Clone();
            if (this.m_points != null)
            {
                // The points are copied one by one so that the clone can be edited without
                // changing the original curve's points.
                res.Points = new ProbePoint[this.m_points.Length];
                for (int i = 0; i < m_points.Length; i++)
                {
                    res.Points[i] = new ProbePoint(ref this.m_points[i]);
                }
            }

            // Target data is shared by reference and not copied, so the original and the clone
            // hold the same RemTargetData.
            res.TargetData = this.TargetData;

            return res;
        }
    }

    /// <summary>
    ///     REM target data
    /// </summary>
    public class RemTargetData
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the prescription type.
        /// </summary>
        public FittingPrescriptionType PrescriptionType { get; set; }

        /// <summary>
        ///     The custom name of the prescription formula.
        /// </summary>
        public string PrescriptionName { get; set; }

        /// <summary>
        /// Returns the prescription name, or the prescription type when no name is set.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // An empty PrescriptionName is still returned; only null falls back to the enum name.
            return this.PrescriptionName ?? this.PrescriptionType.ToString();
        }

        /// <summary>
        ///     Gets or sets the type of the fitting curve.
        /// </summary>
        public Interfaces.Targets.FittingCurveType FittingType { get; set; }

        /// <summary>
        ///     Gets or sets the input/output targets dictionary
        /// </summary>
        public IDictionary<int, IList<GainPoint>> Targets { get; set; }

        #endregion
    }
}
