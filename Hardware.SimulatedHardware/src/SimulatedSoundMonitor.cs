/*
 * Sound monitor whose Update override does nothing at all.
 */
using Hardware.CommonHardware;

namespace Hardware.SimulatedHardware
{
  public class SimulatedSoundMonitor : BaseSoundMonitor
  {
    protected override void Update()
    {
    }
  }
}
