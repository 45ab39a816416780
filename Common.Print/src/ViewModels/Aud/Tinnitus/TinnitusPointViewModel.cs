/*
 * Wraps one tinnitus point for a table row and offers a noise shape view model for each of its
 * Pitch, Threshold and Mml levels.
 */
using Common.Data.Tinnitus;

namespace Common.Print.ViewModels.Aud.Tinnitus
{
    /// <summary>
    /// TinnitusPointViewModel
    /// Display the tinnitus pitch|threshold|mml summary in a print table
    /// </summary>
    public class TinnitusPointViewModel
    {
        public TinnitusPointViewModel(TinnitusPoint point)
        {
            Point = point;
        }

        public TinnitusPoint Point { get; }

        /// <summary>
        /// Each access builds a new struct from the point's current data. A missing level yields
        /// null instead.
        /// </summary>
        public NoiseShapeViewModel? PitchNoiseViewModel => Point.Pitch == null ? (NoiseShapeViewModel?)null : new NoiseShapeViewModel(Point, Point.Pitch);
        public NoiseShapeViewModel? ThresholdNoiseViewModel => Point.Threshold == null ? (NoiseShapeViewModel?)null : new NoiseShapeViewModel(Point, Point.Threshold);
        public NoiseShapeViewModel? MmlNoiseViewModel => Point.Mml == null ? (NoiseShapeViewModel?)null : new NoiseShapeViewModel(Point, Point.Mml);
    }
}
