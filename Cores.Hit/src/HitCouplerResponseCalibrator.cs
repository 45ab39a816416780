/*
 * Adapts an IHitCalibration into a left-side coupler response calibrator. The constructor and Load
 * build a ProbeResponseCalibration from the device's coupler points and coupler calibration time.
 * Save writes new points to the device, rebuilds LeftCalibration and saves.
 */
namespace Cores.Hit
{
    #region Namespace

    using System.Linq;
    using Common.Interfaces.Core.Common;
    using Common.Interfaces.Core.RemHit;
    using Common.Interfaces.Enums;
    using Common.Interfaces.Hardware;
    using Core.RemHit;
    using Seldavex.MvvmTools.Helpers.Implementations;

    #endregion

    /// <summary>
    /// Represents the coupler response calibrator class.
    /// </summary>
    internal class HitCouplerResponseCalibrator : BaseProbeResponseCalibrator
    {
        #region Constants and Fields

        /// <summary>
        /// May be null when the core has no hardware; reads then yield a default time and null
        /// points.
        /// </summary>
        private readonly IHitCalibration m_calibration;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HitCouplerResponseCalibrator" /> class.
        /// </summary>
        /// <param name="core">The core.</param>
        /// <param name="calibration">The hit calibration interface.</param>
        public HitCouplerResponseCalibrator(HitCore core, IHitCalibration calibration)
            : base(core, 1)
        {
            m_calibration = calibration;
            LeftCalibration = GetProbeResponseCalibration();
        }

        #endregion

        #region Overrides of BaseProbeResponseCalibrator

        /// <inheritdoc />
        protected override void Load(Earside earside = Earside.Both)
        {
            // The earside argument is not used; only the left calibration is reloaded.
            LeftCalibration = GetProbeResponseCalibration();
        }

        /// <inheritdoc />
        protected override bool Save(Earside earside, IProbeResponseCalibration calibration)
        {
            using var wait = new WaitCursor();
            // Each point is copied into a new GainPoint. A null calibration or null point set
            // stores null on the device.
            m_calibration.CouplerCalibration = calibration?.Points?.Select(p => new GainPoint(ref p)).ToArray();
            LeftCalibration = GetProbeResponseCalibration();
            // Saves both sides, and a null result from the device counts as success.
            return m_calibration.Save(Earside.Both) ?? true;
        }

        #endregion

        #region Methods

        private IProbeResponseCalibration GetProbeResponseCalibration()
        {
            // Falls back to the default value of its type when there is no calibration or no
            // recorded time.
            var time = m_calibration?.GetCalibrationTime(Earside.Left, RemHitCalibrationType.Coupler) ?? default;
            return new ProbeResponseCalibration(time, Earside.Left, m_calibration?.CouplerCalibration);
        }

        #endregion
    }
}
