namespace StudioAudiometerApi
{
    internal partial class Transducer
    {
        /// <summary>
        /// The serial number of the ear's transducer; a mono transducer has one for both ears.
        /// Null when the transducer has no calibration.
        /// </summary>
        public string GetSerialNumber(Earside earside)
        {
            if (SerialNumbers == null)
                return null;
            int index = earside == Earside.Right ? 1 : 0;
            return SerialNumbers[index < SerialNumbers.Length ? index : 0];
        }
    }
}
