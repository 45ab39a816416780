/*
 * Defines bit flags for the kinds of VNG trace, so one value can combine several kinds, plus
 * extension methods that test or map them. The Is methods compare against one exact flag. The Has
 * methods, IsHorizontal and IsVertical test single bits inside combined values. GetTargetType maps
 * gaze bits to the matching target bits.
 */
namespace  Common.ElvaNia.Module.ViewModels.Vng
{
    [System.Flags]
    public enum VngCurveType
    {
        None = 0,
        HorizontalGazeAngle = 1,
        VerticalGazeAngle = 2,
        HorizontalTargetAngle = 4,
        VerticalTargetAngle = 8,
        Velocity = 16,
        Pressure = 32      
    }

    public static class VngCurveTypeExtensions
    {
        /// <summary>
        /// This is an exact match: HorizontalTargetAngle | VerticalTargetAngle (12) equals neither
        /// flag, so IsTarget returns false while HasTarget returns true.
        /// </summary>
        public static bool IsTarget(this VngCurveType t)
        {
            return t == VngCurveType.HorizontalTargetAngle || t == VngCurveType.VerticalTargetAngle;
        }

        public static bool HasTarget(this VngCurveType t)
        {
            return ((t & VngCurveType.HorizontalTargetAngle) != 0) || (t & VngCurveType.VerticalTargetAngle) != 0;
        }

        public static bool IsGaze(this VngCurveType t)
        {
            return t == VngCurveType.HorizontalGazeAngle || t == VngCurveType.VerticalGazeAngle;
        }

        public static bool HasGaze(this VngCurveType t)
        {
            return ((t & VngCurveType.HorizontalGazeAngle) != 0) || (t & VngCurveType.VerticalGazeAngle) != 0;
        }

        public static bool IsVelocity(this VngCurveType t)
        {
            return t == VngCurveType.Velocity;
        }

        public static bool IsHorizontal(this VngCurveType t)
        {
            // Either the gaze bit or the target bit counts, so HorizontalGazeAngle |
            // VerticalTargetAngle is both horizontal and vertical.
            return (t.HasFlag(VngCurveType.HorizontalGazeAngle) || t.HasFlag(VngCurveType.HorizontalTargetAngle));
        }


        public static bool IsVertical(this VngCurveType t)
        {
            return (t.HasFlag(VngCurveType.VerticalGazeAngle) || t.HasFlag(VngCurveType.VerticalTargetAngle));
        }


        /// <summary>
        /// Only gaze bits are mapped, and target, Velocity and Pressure bits in the input are
        /// dropped. For example, 1 | 2 | 16 gives 4 | 8 = 12, and Velocity alone gives None.
        /// </summary>
        public static VngCurveType GetTargetType(this VngCurveType t)
        {
            VngCurveType type = VngCurveType.None;

            if (t.HasFlag(VngCurveType.HorizontalGazeAngle))
                type |= VngCurveType.HorizontalTargetAngle;

            if (t.HasFlag(VngCurveType.VerticalGazeAngle))
                type |= VngCurveType.VerticalTargetAngle;

            return type;
        }
    }
}
