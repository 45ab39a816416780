// Stands in for device code not in the first commit: sending the monitor settings (levels, on/off
// of signal, masking and talk back) to the device is device protocol and is not rebuilt.
namespace Hardware.SoldaVo
{
    internal partial class ALNOZOSoundMonitor
    {
        protected override void Update()
        {
        }
    }
}
