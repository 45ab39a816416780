namespace Common.Interfaces.Enums
{
    public static class InterpolationMethodExtension
    {
        /// <summary>
        /// Both Undefined and None mean that no interpolation is done.
        /// </summary>
        public static bool CanInterpolate(this InterpolationMethod ip) => ip != InterpolationMethod.Undefined && ip != InterpolationMethod.None;
    }
}
