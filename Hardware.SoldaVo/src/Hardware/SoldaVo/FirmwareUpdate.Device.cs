// Stands in for device code not in the first commit: finding and writing the device firmware is
// device protocol and is not rebuilt. No update is offered and none is written.
using Common.Interfaces.Configuration;
using Common.Interfaces.Hardware;

namespace Hardware.SoldaVo
{
    public partial class FirmwareUpdate
    {
        /// <summary>
        /// The update the device needs, null when it needs none; without the device none is known.
        /// </summary>
        public static FirmwareUpdate NeedUpdate(IHardware hardware, IConfiguration configuration)
        {
            return null;
        }

        public virtual bool Update()
        {
            DoProgress(ProgressState.CommunicationError);
            return false;
        }
    }
}
