/*
 * Reference kinds numbered from zero, with Undefined as the default.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum RecdType
  {
    Undefined,

    HA1_Tip,
    HA1_Mold,

    HA2_Tip,
    HA2_Mold,
    RECD,
    RECD_TGA2,
    REDD,
    REAR,
    AlwaysGainRef60,
  }
}
