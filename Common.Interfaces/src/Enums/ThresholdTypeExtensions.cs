/*
 * Checks which threshold types fit a transducer type and compares threshold types. In loose
 * matching, Undefined is grouped with Threshold.
 */
namespace Common.Interfaces.Enums
{
  public static class ThresholdTypeExtensions
  {
    /// <summary>
    /// UCL and MCL are valid only with AC or FF. SDT and any other type fall to the default and are
    /// invalid, and Undefined is always invalid.
    /// </summary>
    public static bool IsValid(this ThresholdType thresholdType, TransducerType transducerType)
    {
      switch (thresholdType)
      {
        case ThresholdType.Undefined:
          return false;
        case ThresholdType.Threshold:
          return true;
        case ThresholdType.UCL:
        case ThresholdType.MCL:
          return (transducerType == TransducerType.AC || transducerType == TransducerType.FF) ? true : false;
        default:
          return false;
      }
    }

    /// <summary>
    /// Loose matching only checks whether both types fall in the threshold-like group or both fall
    /// outside it. So Threshold matches Undefined, and UCL matches MCL or SDT, while strict mode
    /// needs equal values.
    /// </summary>
    public static bool Match(this ThresholdType type, ThresholdType toType, bool strict = false)
    {
      return type == toType || !strict && type.IsLikeThreshold() == toType.IsLikeThreshold();
    }

    public static bool IsThreshold(this ThresholdType type)
    {
      return type == ThresholdType.Threshold;
    }

    public static bool IsLikeThreshold(this ThresholdType type)
    {
      return type == ThresholdType.Threshold || type == ThresholdType.Undefined;
    }

    public static bool IsMclUcl(this ThresholdType type)
    {
      return type == ThresholdType.UCL || type == ThresholdType.MCL;
    }

    public static bool IsMcl(this ThresholdType type)
    {
      return type == ThresholdType.MCL;
    }

    public static bool IsUcl(this ThresholdType type)
    {
      return type == ThresholdType.UCL;
    }

    public static bool IsSDT(this ThresholdType type)
    {
      return type == ThresholdType.SDT;
    }
  }
}
