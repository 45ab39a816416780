/*
 * Transducer kinds for a fitting; Undefined is zero, so it is every unset field's default value.
 */
namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum FittingTransducer
  {
    Undefined,
    InsertTip,
    InsertEarMold,
    Tdh,
    Loudspeaker0,
    Loudspeaker45,
    Loudspeaker90,
    Automatic,
    Insert,
    InsertFoam,
    FIO,
    Ric10Headphone,
    Ric13Headphone,
  }
}
