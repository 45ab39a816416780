namespace Common.Interfaces.Hardware
{
    /// <summary>
    /// Extension methods for the <seealso cref="InputPinType"/> enums
    /// </summary>
    public static class InputPinTypeExtensions
    {
        /// <summary>
        /// Gets the side index of the pin, 0 or 1, and -1 for unknown pins
        /// </summary>
        public static int Side(this InputPinType type)
        {
            // Index 0 is the first channel (Usb1, Mic1, Ref and Reference) and 1 is the second
            // (Usb2, Mic2, Tube and Coupler), regardless of ear.
            switch (type)
            {
                case InputPinType.Usb1:
                case InputPinType.Mic1:
                case InputPinType.RefLeft:
                case InputPinType.RefRight:
                case InputPinType.Reference:
                    return 0;
                case InputPinType.Usb2:
                case InputPinType.Mic2:
                case InputPinType.TubeLeft:
                case InputPinType.TubeRight:
                case InputPinType.Coupler:
                    return 1;
                // Callers must handle -1 before using the result as an index.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Gets true if given pin is USB type
        /// </summary>
        public static bool IsUsb(this InputPinType type)
        {
            return type == InputPinType.Usb1 || type == InputPinType.Usb2;
        }

        /// <summary>
        /// Gets true if given pin is microphone type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsMicrophone(this InputPinType type)
        {
            return type == InputPinType.Mic1 || type == InputPinType.Mic2;
        }

        /// <summary>
        /// Gets true if given pin is a REM probe tube
        /// </summary>
        public static bool IsRem(this InputPinType type)
        {
            // Depends on the enum order: every value declared from RefLeft to TubeRight counts as
            // REM, so a pin added in that range also will.
            return type >= InputPinType.RefLeft && type <= InputPinType.TubeRight;
        }

        /// <summary>
        /// Gets true if given pin is a HIT coupler
        /// </summary>
        public static bool IsHit(this InputPinType type)
        {
            // Reference and Coupler make up the HIT pair.
            return type == InputPinType.Coupler || type == InputPinType.Reference;
        }
    }
}
