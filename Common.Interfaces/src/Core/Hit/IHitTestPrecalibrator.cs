using Common.Interfaces.Core.RemHit;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>partial for <see cref="IHitTest"/> to control <see cref="IPrecalibrationControl"/></summary>
    public interface IHitTestPrecalibrator
    {
        /// <summary>
        /// Precalibration used by the test.
        /// </summary>
        IPrecalibrationControl Precalibrator { get; }
    }
}
