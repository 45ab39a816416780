// Stands in for device code not in the first commit: sending the monitor settings (levels, on/off of
// signal, masking and talk back) to the ARC device is device protocol and is not rebuilt.
namespace Hardware.ARCHardware
{
    internal partial class SoundMonitor
    {
        protected override void Update()
        {
        }
    }
}
