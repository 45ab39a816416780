using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Cores.Core.RemHit;

namespace Cores.Core.Rem
{
    /// <summary>
    /// Probe tube calibrator of the REM core: a measured calibration goes onto the core and stays
    /// there; loading takes up the calibrations the core holds.
    /// </summary>
    public class RemProbeResponseCalibrator : BaseProbeResponseCalibrator
    {
        public RemProbeResponseCalibrator(RemHitCore core)
            : base(core, core.ProbeNumber)
        {
        }

        protected override void Load(Earside earside = Earside.Both)
        {
            if (earside.Includes(Earside.Left))
                LeftCalibration = m_core.GetProbeResponseCalibration(Earside.Left);
            if (earside.Includes(Earside.Right))
                RightCalibration = m_core.GetProbeResponseCalibration(Earside.Right);
        }

        protected override bool Save(Earside earside, IProbeResponseCalibration calibration)
        {
            if (earside == Earside.Right)
                RightCalibration = calibration;
            else
                LeftCalibration = calibration;
            return true;
        }
    }
}
