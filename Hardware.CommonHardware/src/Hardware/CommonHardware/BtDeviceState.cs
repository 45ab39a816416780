// Stands in for device code not in the first commit: the state of one Bluetooth sub-device (probe)
// as the Bluetooth state monitor keeps it. The device protocol that fills it is not rebuilt.
namespace Hardware.CommonHardware
{
    public class BtDeviceState
    {
        /// <summary>
        /// The state of the sub-device's stored data: not read yet, unreadable, being written, read,
        /// changed here and not yet written.
        /// </summary>
        public enum DataStates
        {
            None,
            Error,
            Writing,
            Valid,
            Changed,
            Written,
            ReadError,
            Read
        }

        public BtDeviceState(int index, int btIndex)
        {
            Index = index;
            BtIndex = btIndex;
        }

        public int Index { get; }

        public int BtIndex { get; }

        public bool IsConnected { get; set; }

        public bool IsReady { get; set; }

        public string Serial { get; set; }

        public string LastConnectedSerial { get; set; }

        public int? BatteryCharge { get; set; }

        public DataStates DataStatus { get; set; }

        /// <summary>
        /// Device-specific data the monitor attaches to the state.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Back to "nothing known", as after a disconnect.
        /// </summary>
        public virtual void Reset()
        {
            IsReady = false;
            Serial = null;
            BatteryCharge = null;
            DataStatus = DataStates.None;
        }
    }
}
