namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension Methods to TinnitusType
    /// </summary>
    public static class TinnitusTypeExtesnions
    {
        /// <summary>
        /// Gets low and high pass (in that order) filter settings i Hz for a specific type
        /// </summary>
        /// <param name="type">Tinnitus type to get filter parameters for</param>
        /// <returns>Low and high pass (in that order) filter settings i Hz</returns>
        public static (double, double) Filter(this TinnitusType type)
        {
            // Returns the pair as the first value and the second value in that order, for example
            // (6000, 0.0) for ringing.
            switch (type)
            {
                case TinnitusType.Ringing:
                    return (6000, 0.0);
                case TinnitusType.Whistling:
                    return (4000, 0.1);
                case TinnitusType.Hissing:
                    return (2000, 0.3);
                case TinnitusType.Roaring:
                    return (1000, 1.0);
                case TinnitusType.Humming:
                    return (220, 0.15);
                case TinnitusType.Undefined:
                default:
                    // Undefined and any unlisted type use (1000, 0.25).
                    return (1000, 0.25);
            }
        }

    }
}
