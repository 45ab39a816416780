/*
 * Short-backed codes identifying the kinds of data an action can carry, most as left/right pairs.
 */
namespace Noah.Enums
{
    internal enum NoahDataTypeCode : short
    {
        Undefined = 0,

        Audiogram = 1,
        
        /// <summary>
        /// Left and right variants take adjacent values.
        /// </summary>
        RealEarLeft = 3,
        RealEarRight = 4,

        HitLeft = 5,
        HitRight = 6,

        ImpLeft = 15,
        ImpRight = 16,

        VoLeft = 23,
        VoRight = 24,

        OtherMeasurementLeft = 125,     // These are used in Otosuite.
        OtherMeasurementRight = 126,

        Journal = 256,
        Tinnitus = 270,
    }

}
