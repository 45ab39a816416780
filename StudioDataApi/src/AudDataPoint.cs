/*
 * Holds one audiogram sample, an integer frequency and a double level. Both are data members, so
 * both travel when the service returns points.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace StudioDataApi
  {
  [DataContract]
  public class AudDataPoint
    {
    #region Construction
    public AudDataPoint () { }
    public AudDataPoint (int frequency, double level)
      {
      Frequency = frequency;
      Level = level;
      }

    #endregion

    #region Properties
    [DataMember]
    public int Frequency { get; set; }
    [DataMember]
    public double Level { get; set; }
    #endregion
    }
  }
