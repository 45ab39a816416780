/*
 * Bit flags for Vng curves covering horizontal and vertical gaze and target angles plus velocity,
 * so several can be combined.
 */
using System;

namespace Common.ElvaNia.Module.ViewModels.Vng
{
    [Flags]
    public enum VngCurveType
    {
        HorizontalGazeAngle = 0x1,
        VerticalGazeAngle = 0x2,

        HorizontalTargetAngle = 0x4,
        VerticalTargetAngle = 0x8,

        Velocity = 0x10,
    }
}
