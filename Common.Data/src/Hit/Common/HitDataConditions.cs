using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Data.Helpers;
using System;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Hit.Common
{
    /// <summary>
    /// HIT test ID
    /// </summary>
    public class HitDataConditions : ObservableData, ICloneable
    {
        #region Private

        /// <summary>
        /// ANSI_S3_22 is the default standard for new conditions and for conditions loaded without
        /// a standard.
        /// </summary>
        private HitStandard m_standard = HitStandard.ANSI;
        private HitSignalType m_signalType;
        private HitOutputType m_outputType;
        private double? m_level;
        private int? m_frequency;
        private bool m_realEarCouplerUsed;
        /// <summary>
        /// The hearing aid info is held by reference, and whether the base clone copies it deeply
        /// depends on that base clone.
        /// </summary>
        private HearingAidInfo m_hearingAidInfo;
        #endregion

        #region Properties

        /// <summary>
        /// HA Test standard
        /// </summary>
        public HitStandard Standard
        {
            get => m_standard;
            set => SetProperty(value, ref m_standard);
        }

        /// <summary>
        /// Type of signal used in the test.
        /// </summary>
        public HitSignalType SignalType
        {
            get => m_signalType;
            set => SetProperty(value, ref m_signalType);
        }

        /// <summary>
        /// Type of output - full on, OSPLo90, HFLo90.
        /// </summary>
        public HitOutputType OutputType
        {
            get => m_outputType;
            set => SetProperty(value, ref m_outputType);
        }

        /// <summary>
        /// Signal level in dB
        /// </summary>
        public double? Level
        {
            get => m_level;
            set => SetProperty(value, ref m_level);
        }

        /// <summary>
        /// Frequency in Hz
        /// </summary>
        public int? Frequency
        {
            get => m_frequency;
            set => SetProperty(value, ref m_frequency);
        }

        /// <summary> Test was made in REAR </summary>
        public bool RealEarCouplerUsed
        {
            get => m_realEarCouplerUsed;
            set => SetProperty(value, ref m_realEarCouplerUsed);
        }

        /// <summary> Hearing aid info </summary>
        public HearingAidInfo HearingAidInfo
        {
            get => m_hearingAidInfo;
            set => SetProperty(value, ref m_hearingAidInfo);
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override object Clone()
        {
            // Cloning is left to the base class; the override adds nothing to it.
            return base.Clone();
        }

        #endregion
    }
}
