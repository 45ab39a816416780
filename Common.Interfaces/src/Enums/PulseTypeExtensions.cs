/*
 * Pulse is the only pulsed value and every other PulseType counts as continuous. Toggle therefore
 * turns any non-Pulse value into Pulse, and Pulse into Continuous.
 */
namespace Common.Interfaces.Enums
{
  public static class PulseTypeExtensions
  {
    public static bool IsContinuous(this PulseType pulse)
    {
      return pulse != PulseType.Pulse;
    }

    public static bool IsPulsed(this PulseType pulse)
    {
      return pulse == PulseType.Pulse;
    }

    public static PulseType Toggle(this PulseType pulse)
    {
      return (IsContinuous(pulse)) ? PulseType.Pulse : PulseType.Continuous;
    }
  }
}
