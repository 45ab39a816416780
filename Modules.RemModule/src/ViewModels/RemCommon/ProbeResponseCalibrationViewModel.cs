/*
 * Hands the REM core and its hit calibration to the shared probe response calibration base and
 * builds the tube calibration view around this instance; all calibration behaviour comes from the
 * base class.
 */
using System.Windows;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Hardware;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The REM module's tube calibration dialog.
    /// </summary>
    public class ProbeResponseCalibrationViewModel : BaseProbeResponseCalibrationViewModel
    {
        public ProbeResponseCalibrationViewModel(IRemCore remCore, IRemHitCalibration remCalibration)
            : base(remCore, remCalibration)
        {
        }

        protected override FrameworkElement GenerateView() => new TubeCalibrationView(this);
    }
}
