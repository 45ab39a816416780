using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Targets
{
    /// @brief Specifies a frequency and a gain value. Used in fitting curvcs.
    public class FittingPoint : IProbePoint
    {
        /// <summary>
        /// Creates an instance of <see cref="FittingPoint"/>
        /// </summary>
        /// <param name="frequency">Frequency in Hz.</param>
        /// <param name="gain">Gain in dB.</param>
        public FittingPoint(int frequency, double gain)
        {
            // Min and Max are left null, meaning no target range.
            Frequency = frequency;
            Gain = gain;
        }

        /// <summary>
        /// Create an instance of this from an existing gain point
        /// </summary>
        /// <param name="gainPoint">Gain point to copy</param>
        public FittingPoint(GainPoint gainPoint) : this(gainPoint.Frequency, gainPoint.Gain)
        {
        }

        /// <summary>
        /// Frequency in Hz.
        /// </summary>
        public int Frequency
        {
            get;
            set;
        }

        /// <summary>
        /// Gain in logs (dB).
        /// </summary>
        public double Gain
        {
            get;
            set;
        }

        /// <summary>
        /// Lower limit of target range in dB.
        /// </summary>
        public double? Min
        {
            get;
            set;
        }

        /// <summary>
        /// Upper limit of target range in dB.
        /// </summary>
        public double? Max
        {
            get;
            set;
        }

        /// <summary>
        /// Convert operator. Converts a Fitting Point to a Gain Point
        /// </summary>
        /// <param name="p">Fitting point to convert</param>
        public static explicit operator GainPoint(FittingPoint p)
        {
            // Min and Max are dropped, so converting to a GainPoint and back loses the target
            // range.
            return new GainPoint(p.Frequency, p.Gain);
        }

        /// <summary>
        /// Convert operator. Converts a Gain Point to a Fitting Point
        /// </summary>
        /// <param name="p">Gain point to convert</param>
        public static explicit operator FittingPoint(GainPoint p)
        {
            return new FittingPoint(p);
        }

        /// <summary>
        /// Gets a result string
        /// </summary>
        /// <returns>result string</returns>
        public override string ToString()
        {
            // Gain is shown to one decimal with the current culture, for example 1000 Hz and 12.34
            // dB give "1000:12.3".
            return $"{Frequency}:{Gain:F1}";
        }
    }
}
