/*
 * Extends the Bluetooth device state with a probe's calibration data and calibration time, each
 * read and written under a lock on the instance. Reset clears the base state and the calibration
 * under that same lock, but leaves the calibration time as it was.
 */
using Common.Interfaces;
using Common.Interfaces.Hardware;
using System;

namespace Hardware.SoldaVo
{
    public class BtProbeState : Hardware.CommonHardware.BtDeviceState
    {
        private CalibrationData m_calibration;
        private DateTime m_calibrationTime;

        public BtProbeState(int index, int btIndex)
            : base(index, btIndex)
        {
            m_calibration = null;
        }

        /// <summary>
        /// Null when no calibration is held, as after construction or Reset.
        /// </summary>
        public CalibrationData Calibration
        {
            get
            {
                lock (this)
                {
                    return m_calibration;
                }
            }

            set
            {
                lock (this)
                {
                    this.m_calibration = value;
                }
            }
        }

        public DateTime CalibrationTime
        {
            get
            {
                lock (this)
                {
                    return m_calibrationTime;
                }
            }

            set
            {
                lock (this)
                {
                    this.m_calibrationTime = value;
                }
            }
        }

        public override void Reset()
        {
            lock (this)
            {
                base.Reset();
                // Setting through the property re-enters the lock, which Monitor allows for the
                // thread already holding it.
                Calibration = null;
            }
        }

        public class CalibrationData
        {
            public double Reference; 
            public double Probe;
        }
    }
}
