/*
 * Reference orientations carrying display labels, and reference positions where FreeField,
 * Freefield and Head alias other members.
 */
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
  public enum NalReferenceOrientation
  {
    [Label("0°")]
    Degree0,
    [Label("45°")]
    Degree45,
  }

  public enum NalReferencePosition
  {
    Undefined,
    HeadSurface,
    UnditurbedField,
    Invalid = -1,
    FreeField = UnditurbedField,
    Freefield = UnditurbedField,
    Head = HeadSurface,
  }
}
