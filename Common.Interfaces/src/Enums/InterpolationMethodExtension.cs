namespace Common.Interfaces.Enums
{
    public static class InterpolationMethodExtension
    {
        /// <summary>
        /// Undefined and None mean that no interpolation is done, and so do Linear and Loglinear,
        /// which draw straight lines between the measured points.
        /// </summary>
        public static bool CanInterpolate(this InterpolationMethod ip) => ip != InterpolationMethod.Undefined && ip != InterpolationMethod.None
            && ip != InterpolationMethod.Linear && ip != InterpolationMethod.Loglinear;
    }
}
