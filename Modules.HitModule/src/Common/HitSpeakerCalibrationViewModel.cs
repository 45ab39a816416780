using System.Windows;
using Common.Interfaces.Enums;
using Cores.Core.Common;
using Cores.Core.RemHit.SpeakerCalibrator;
using Cores.Hit;
using Modules.HitModule.Views.Common;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// Calibration of the test box speaker up to the given frequency: the measured equalization is
    /// saved as the speaker equalization of the box, which the core plays through from its next
    /// activation.
    /// </summary>
    public class HitSpeakerCalibrationViewModel : BaseSpeakerCalibrationViewModel
    {
        private readonly IHitCore m_hitCore;

        public HitSpeakerCalibrationViewModel(IHitCore hitCore, int maxFrequency)
            : base(hitCore, CalibratorMode.Calibrator, 0, maxFrequency, 3)
        {
            m_hitCore = hitCore;
        }

        protected override void Save()
        {
            var result = m_calibrator.Result;
            m_hitCore.HitCalibration.SpeakerEqualization = new Equalization(result.CalibrationPoints, result.InputGain);
            m_hitCore.HitCalibration.Save(Earside.Both);
        }

        protected override FrameworkElement GenerateView() => new HitSpeakerCalibrationView(this);
    }
}
