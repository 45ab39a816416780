/*
 * Validates transducer types against an ear side, compares types with Undefined acting as a
 * wildcard, and reads TransducerFlags bits. DefaultFlags gives BC the Mono bit, and
 * CompatibleFlags requires the Mono bit to agree, so a BC default only pairs with other mono
 * flags.
 */
using System;

namespace Common.Interfaces.Enums
{
  public static class TransducerTypeExtensions
  {
    /// <summary>
    /// BC is valid for a single ear only, while AC and FF are also valid for Both. Any type outside
    /// the switch throws ArgumentOutOfRangeException instead of returning false.
    /// </summary>
    public static bool IsValid(this TransducerType type, Earside earside)
    {
      switch (type)
      {
        case TransducerType.Undefined: return false;
        case TransducerType.BC: return (earside == Earside.Left || earside == Earside.Right);
        case TransducerType.AC:
        case TransducerType.FF: return (earside == Earside.Left || earside == Earside.Right || earside == Earside.Both);
        default:
          throw new ArgumentOutOfRangeException(nameof(type), type, null);
      }
    }

    public static bool IsAC(this TransducerType type)
    {
      return type == TransducerType.AC;
    }

    public static bool IsBC(this TransducerType type)
    {
      return type == TransducerType.BC;
    }

    public static bool IsFF(this TransducerType type)
    {
      return type == TransducerType.FF;
    }

    /// <summary>
    /// Strict mode needs equal types. Loose mode also matches when this type is Undefined, or when
    /// toType is null or Undefined; for example, Undefined against BC matches loosely, but BC
    /// against AC never matches.
    /// </summary>
    public static bool Match(this TransducerType type, TransducerType? toType, bool strict = false)
    {
      return (toType != null && type == toType.Value)
               || (!strict && (type == TransducerType.Undefined || toType == null || toType.Value == TransducerType.Undefined));
    }
    #region TransducerFlags

    public static bool IsMono(this TransducerFlags flags)
    {
      return flags.HasFlag(TransducerFlags.Mono);
    }

    /// <summary>
    /// Stereo is just the absence of the Mono bit, so TransducerFlags.None counts as stereo.
    /// </summary>
    public static bool IsStereo(this TransducerFlags flags)
    {
      return !flags.IsMono();
    }

    public static bool CanCalibrate(this TransducerFlags flags)
    {
      return !flags.HasFlag(TransducerFlags.NoCalibration);
    }

    public static bool IsPowered(this TransducerFlags flags)
    {
      return flags.HasFlag(TransducerFlags.Powered);
    }

    public static bool IsVirtual(this TransducerFlags flags)
    {
      return flags.HasFlag(TransducerFlags.Virtual);
    }

    public static bool IsHidden(this TransducerFlags flags)
    {
      return flags.HasFlag(TransducerFlags.Hidden);
    }

    public static bool IsVisible(this TransducerFlags flags)
    {
      return !flags.IsHidden();
    }

    public static TransducerFlags DefaultFlags(this TransducerType type)
    {
      switch (type)
      {
        case TransducerType.BC: return TransducerFlags.Mono;
        default: return TransducerFlags.None;
      }
    }

    /// <summary>
    /// Mono must be equal. HighFrequency must match only when matchFlags asks
    /// for it, so a high-frequency transducer satisfies a request without it.
    /// </summary>
    public static bool CompatibleFlags(this TransducerFlags flags, TransducerFlags matchFlags)
    {
      // For example, Mono|HighFrequency checked against Mono passes, but Mono checked against
      // Mono|HighFrequency fails. Only the Mono and HighFrequency bits are compared, so Powered,
      // Virtual, Hidden and NoCalibration never affect the result.
      return (((flags & TransducerFlags.Mono) == (matchFlags & TransducerFlags.Mono))
           && (((flags & TransducerFlags.HighFrequency) == (matchFlags & TransducerFlags.HighFrequency)) || (matchFlags & TransducerFlags.HighFrequency) == 0));
            // We do not look at powered flag
    }
    #endregion TransducerFlags
  }
}
