// Stands in for device code not in the first commit: the exchange of a device's data between the
// threads that talk to one device, named by its serial and USB ids. The exchange itself is device
// code and is not rebuilt.
namespace Hardware.CommonHardware
{
    public class CommonInterThreadExchange
    {
        protected CommonInterThreadExchange(int serial, int usbVID, int usbPID)
        {
            Serial = serial;
            UsbVID = usbVID;
            UsbPID = usbPID;
        }

        public int Serial { get; }

        public int UsbVID { get; }

        public int UsbPID { get; }
    }
}
