namespace Common.Interfaces.Hardware
{
    /// @brief REM Hit Microphone
    public class RemHitMicrophoneData : System.ICloneable
    {
        /// <summary>
        /// Gets the microphone serial
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Gets the microphone calibration time
        /// </summary>
        public System.DateTime? CalibrationTime { get; set; }

        /// <summary>
        /// Gets the microphone calibration value in dB
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Compare for equality
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool Equals(object o)
        {
            RemHitMicrophoneData m = o as RemHitMicrophoneData;
            // Two instances match only if serial, calibration time and value all match; Value uses
            // exact double equality.
            return m != null && object.Equals(Serial, m.Serial)
                             && object.Equals(CalibrationTime, m.CalibrationTime)
                             && Value == m.Value;
        }

        /// <summary>
        /// Calculate fused hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Built from the same three fields as Equals, so equal objects hash alike.
            return (Serial, CalibrationTime, Value).GetHashCode();
        }

        /// <summary>
        /// Creates a copy of the current instance
        /// </summary>
        /// <returns>A copy of this object</returns>
        public RemHitMicrophoneData MakeClone()
        {
            // All three fields are immutable values, so this copy shares no mutable state.
            return new RemHitMicrophoneData
            {
                Serial = Serial,
                CalibrationTime = CalibrationTime,
                Value = Value
            };
        }

        /// <summary>
        /// Creates a copy of the current instance
        /// </summary>
        /// <returns>A copy of this object</returns>
        public object Clone()
        {
            return MakeClone();
        }
    }
}
