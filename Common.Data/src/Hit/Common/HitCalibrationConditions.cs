/*
 * Records which device, reference and coupler serials a HIT calibration used, and when it was
 * done. Clone copies the object through CloneHelper.
 */
using System;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Hit.Common
{
    /// <summary> HIT calibration conditions</summary>
    public class HitCalibrationConditions : ICloneable
    {
        /// <inheritdoc/>
        public string DeviceSerial { get; set; }

        /// <inheritdoc/>
        public string ReferenceSerial { get; set; }

        /// <inheritdoc/>
        public string CouplerSerial { get; set; }

        /// <inheritdoc/>
        public DateTime? CalibrationTime { get; set; }

        /// <inheritdoc />
        public virtual object Clone()
        {
            return CloneHelper.CloneObject(this);
        }
    }
}
