/*
 * Records the device, microphone serial and calibration time of a REM calibration. Clone copies
 * the object through CloneHelper. BaseRemCurveData uses this when cloning a curve, so each copy
 * gets its own conditions.
 */
using System;
using Common.Interfaces.Data;
using Common.Interfaces.JsonConverters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Rem.Common
{
    /// <summary>
    /// REM calibration conditions.
    /// </summary>
    public class RemCalibrationConditions : ICloneable
    {
        /// <inheritdoc/>
        public string DeviceName { get; set; }

        /// <inheritdoc/>
        public string DeviceSerial { get; set; }

        /// <inheritdoc/>
        public string MicrophoneSerial { get; set; }

        /// <inheritdoc/>
        public DateTime? CalibrationTime { get; set; }

        /// <inheritdoc />
        public virtual object Clone()
        {
            return CloneHelper.CloneObject(this);
        }
    }
}
