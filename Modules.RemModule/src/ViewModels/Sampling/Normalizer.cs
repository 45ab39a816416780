namespace Modules.RemModule.ViewModels.Sampling
{
    /// <summary>
    /// Maps values between a normalized range and a real range, linearly.
    /// </summary>
    public static class Normalizer
    {
        /// <summary>
        /// The value of the real range min..max that stands where value stands in
        /// normMin..normMax; e.g. 50 of -100..100 in -0.5..0.5 gives 0.25.
        /// </summary>
        public static double DeNormalize(double value, double min, double max, double normMin, double normMax)
        {
            return min + (value - normMin) * (max - min) / (normMax - normMin);
        }
    }
}
