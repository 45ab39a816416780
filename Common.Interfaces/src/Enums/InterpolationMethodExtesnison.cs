/*
 * Reports whether an interpolation method permits interpolating: true for any value except None
 * and Undefined.
 */
using Common.Interfaces.Targets;

namespace Common.Interfaces.Enums
{
    public static class InterpolationMethodExtesnison
    {
        public static bool CanInterpolate(this InterpolationMethod ip) {
            return ip != InterpolationMethod.None && ip != InterpolationMethod.Undefined;
        }    
    }
}
