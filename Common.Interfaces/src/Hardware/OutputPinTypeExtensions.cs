using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Extension methods for the <seealso cref="OutputPinType"/> enums
    /// </summary>
    public static class OutputPinTypeExtensions
    {
        /// <summary>
        /// Gets all the output pins, without side mask
        /// </summary>
        public static OutputPinType Output(this OutputPinType type)
        {
            // Removes the side flags, leaving only the transducer flags.
            return type & ~(OutputPinType.Left | OutputPinType.Right);
        }

        /// <summary>
        /// Gets the side info of the output pins
        /// </summary>
        public static OutputPinType Side(this OutputPinType type)
        {
            // Keeps only the Left and Right flags.
            return type & (OutputPinType.Left | OutputPinType.Right);
        }

        /// <summary>
        /// Convert output pin types to the enum for ear side
        /// </summary>
        public static Earside Earside(this OutputPinType type)
        {
            // Both is checked first because Left or Right alone would also match a value that has
            // both set.
            if ((type & OutputPinType.Both) == OutputPinType.Both)
            {
                return Enums.Earside.Both;
            }
            if ((type & OutputPinType.Left) == OutputPinType.Left)
            {
                return Enums.Earside.Left;
            }
            if ((type & OutputPinType.Right) == OutputPinType.Right)
            {
                return Enums.Earside.Right;
            }

            return Enums.Earside.Undefined;
        }

        /// <summary>
        /// Gets true if any AC pin is included
        /// </summary>
        public static bool IsAC(this OutputPinType type)
        {
            return (type & (OutputPinType.AC1 | OutputPinType.AC2)) != 0;
        }
        /// <summary>
        /// Gets true if a BC pin is included
        /// </summary>
        public static bool IsBC(this OutputPinType type)
        {
            return (type & OutputPinType.BC) != 0;
        }

        /// <summary>
        /// True if the FF pin is included
        /// </summary>
        public static bool IsFF(this OutputPinType outputType)
        {
            // FFAmp also counts as free field.
            return (outputType & (OutputPinType.FF | OutputPinType.FFAmp)) != 0;
        }

        /// <summary>
        /// True if any transducer pin is included
        /// </summary>
        public static bool IsTransducer(this OutputPinType type)
        {
            return IsAC(type) || IsBC(type) || IsFF(type);
        }
    }
}
