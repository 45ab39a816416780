using System;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for SimulationMode enum
    /// </summary>
    public static class SimulationModeExtensions
    {
        /// <summary>
        /// Gets the value of MPO divisor for the given SimulationMode.
        /// </summary>
        /// <param name="value">Simulation mode</param>
        public static double MhaDivisor(this SimulationMode value)
        {
            // The divisor falls as the simulation gets stronger, from 1.7 for Mild down to 0.95
            // for Aggressive; Undefined is treated as Normal, and an unlisted value throws.
            switch (value)
            {
                case SimulationMode.Mild:
                    return 1.7;
                case SimulationMode.Moderate:
                    return 1.55;
                case SimulationMode.Undefined:
                case SimulationMode.Normal:
                    return 1.3;
                case SimulationMode.Pronounced:
                    return 1.1;
                case SimulationMode.Aggressive:
                    return 0.95;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        /// <summary>
        /// Gets the value of compression threshold divisor for the given SimulationMode.
        /// </summary>
        /// <param name="value">Simulation mode</param>
        public static double HlsDivisor(this SimulationMode value)
        {
            // This follows the same order as MhaDivisor but with larger values, from 1.85 down to
            // 1.1; Undefined again behaves as Normal.
            switch (value)
            {
                case SimulationMode.Mild:
                    return 1.85;
                case SimulationMode.Moderate:
                    return 1.7;
                case SimulationMode.Undefined:
                case SimulationMode.Normal:
                    return 1.55;
                case SimulationMode.Pronounced:
                    return 1.3;
                case SimulationMode.Aggressive:
                    return 1.1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
