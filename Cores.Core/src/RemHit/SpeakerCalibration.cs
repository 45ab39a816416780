using System;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// A named free-field speaker calibration, with the equalizer of each side.
    /// </summary>
    public class SpeakerCalibration : PropertyChangeHelper, ISpeakerCalibration
    {
        private Guid m_guid = Guid.NewGuid();
        private string m_name;
        private OutputType m_outputType;
        private ISpeakerCalibrationData m_leftCalibration;
        private ISpeakerCalibrationData m_rightCalibration;

        public Guid Guid { get => m_guid; set => SetProperty(value, ref m_guid); }

        public string Name { get => m_name; set => SetProperty(value, ref m_name); }

        public OutputType OutputType { get => m_outputType; set => SetProperty(value, ref m_outputType); }

        public ISpeakerCalibrationData LeftCalibration { get => m_leftCalibration; set => SetProperty(value, ref m_leftCalibration); }

        public ISpeakerCalibrationData RightCalibration { get => m_rightCalibration; set => SetProperty(value, ref m_rightCalibration); }

        /// <summary>
        /// A copy with the same Guid, whose side data can be edited apart from this one.
        /// </summary>
        public object Clone()
        {
            return new SpeakerCalibration
            {
                Guid = m_guid,
                Name = m_name,
                OutputType = m_outputType,
                LeftCalibration = (ISpeakerCalibrationData)m_leftCalibration?.Clone(),
                RightCalibration = (ISpeakerCalibrationData)m_rightCalibration?.Clone()
            };
        }
    }
}
