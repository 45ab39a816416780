using Common.Interfaces.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Interfaces.Hardware
{
    /// @brief Data needed for calibrations of REM Hit
    public class RemHitCalibrationData
    {
        /// <summary>
        /// Gets or sets the device serial
        /// </summary>
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Gets or sets the reference curve
        /// </summary>
        public GainPoint[] ReferenceCurve { get; set; }

        /// <summary>
        /// Gets or sets the microphone data values
        /// </summary>
        public IDictionary<RemHitCalibrationType, RemHitMicrophoneData> Data { get; set; } = new Dictionary<RemHitCalibrationType, RemHitMicrophoneData>();

        /// <summary>
        /// Checks if to serialize the ReferenceCurve
        /// </summary>
        public virtual bool ShouldSerializeReferenceCurve()
        {
            // The reference curve is never written to JSON by Json.NET.
            return false;
        }

        /// <summary>
        /// Gets the calibration time.
        /// </summary>
        public DateTime? GetCalibrationTime()
        {
            // Returns the newest calibration time across all entries. Null times sort last, and an
            // empty dictionary gives null.
            return Data.OrderByDescending(c => c.Value?.CalibrationTime)?.FirstOrDefault().Value?.CalibrationTime;
        }
    }
}
