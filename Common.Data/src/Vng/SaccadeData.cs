/*
 * Describes a detected saccade as four marked points plus SPV and FPV values and a direction. The
 * points are begin, end, SPV point and event point. Each SaccadePoint holds a sample index, an eye
 * angle, a timestamp and whether it was marked manually. The copy constructor shares the points,
 * while Clone copies them.
 */
using Common.Data.Common;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;

namespace Common.Data.Vng {
  public class SaccadePoint : ICloneable {
    private int m_indx;
    private double m_eyeAngle;
    private DateTime m_dateTime;

    private bool m_isManual;

    public int Indx { get => m_indx; set => m_indx = value; }

    public double EyeAngle { get => m_eyeAngle; set => m_eyeAngle = value; }

    public DateTime DateTime { get => m_dateTime; set => m_dateTime = value; }

    public bool IsManual { get => m_isManual; set => m_isManual = value; }

    public SaccadePoint() {}

    /// <summary>
    /// Ticks become a DateTime of Unspecified kind counted from DateTime.MinValue, so 10,000,000
    /// ticks is one second past it.
    /// </summary>
    public SaccadePoint(int indx, double eyeAngle, long ticks, bool isManual = false)
      : this(indx, eyeAngle, new DateTime(ticks, DateTimeKind.Unspecified), isManual) {
      
    }

    public SaccadePoint(int indx, double eyeAngle, DateTime time, bool isManual = false) {
      m_indx = indx;
      m_eyeAngle = eyeAngle;
      m_dateTime = time;
      m_isManual = isManual;
    }

    /// <summary>
    /// Every field is a value type, so the copy is fully independent of the source.
    /// </summary>
    public virtual object Clone() {
      return new SaccadePoint(Indx, EyeAngle, DateTime, IsManual);
    }
  }
  
  public class SaccadeData:ICloneable {

    private int m_direction;
    private double m_spv;
    private double m_fpv;

    public SaccadePoint BeginPoint;
    public SaccadePoint EndPoint;

    public SaccadePoint SpvPoint;
    public SaccadePoint EventPoint;

    
    public double SPV { get => m_spv; set => m_spv = value; }
    public double FPV { get => m_fpv; set => m_fpv = value; }
    public int Direction { get => m_direction; set => m_direction = value; }


    /// <summary>
    /// Copies the numbers but shares all four SaccadePoint objects, so editing a point through the
    /// copy also changes the source.
    /// </summary>
    public SaccadeData(SaccadeData saccadeData) {
      SPV = saccadeData.SPV;
      FPV = saccadeData.FPV;
      Direction = saccadeData.Direction;

      BeginPoint = saccadeData.BeginPoint;
      EndPoint = saccadeData.EndPoint;

      SpvPoint = saccadeData.SpvPoint;
      EventPoint = saccadeData.EventPoint;
    }


    public SaccadeData() {}

    /// <summary>
    /// Each point is cloned without a null check, so all four must be set before calling Clone.
    /// </summary>
    public virtual object Clone() {
      return new SaccadeData() {
        SPV = SPV,
        FPV = FPV,
        Direction = Direction,
        BeginPoint = (SaccadePoint) BeginPoint.Clone(),
        EndPoint = (SaccadePoint) EndPoint.Clone(),
        SpvPoint = (SaccadePoint) SpvPoint.Clone(),
        EventPoint = (SaccadePoint) EventPoint.Clone()
      };
    }

  }
}
