using System;
using System.Linq;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extensions for OutputType enum
    /// </summary>
    public static partial class OutputTypeExtensions
    {
        /// <summary>
        /// Returns localized string for the given OutputType value.
        /// </summary>
        /// <remarks>
        /// Culture is explicitly passed !
        /// </remarks>
        public static string LocalizedString(this OutputType type)
            => (string)EnumLocalizationConverter.Convert(type, typeof(string), null, null);

        /// <summary>
        /// Returns short localized string for the given OutputType value.
        /// </summary>
        /// <remarks>
        /// Culture is explicitly passed !
        /// </remarks>
        public static string ShortLocalizedString(this OutputType outputType) => 
			(string)EnumLocalizationConverter.Convert(outputType, typeof(string), "short", null);

        /// <summary>
        /// Returns only the output enum from the given OutputType value eg. Masker | Right => Masker
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>Output part of the OutputType value</returns>
        public static OutputType Output(this OutputType type)
        {
            // The Left and Right bits are removed and all other bits are kept; for example, Masker
            // | Right becomes Masker.
            return type & ~(OutputType.Left | OutputType.Right);
        }

        /// <summary>
        /// Returns only the earside from the given OutputType value eg. Masker | Right => Right
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>Side part of the OutputType value</returns>
        public static OutputType Side(this OutputType type) => type & OutputType.Both;

        /// <summary>
        /// Both is tested first because it includes the Left and Right bits and would otherwise be
        /// reported as Left.
        /// </summary>
        public static Earside Earside(this OutputType type) =>
            (type & OutputType.Both) == OutputType.Both ? Common.Interfaces.Enums.Earside.Both :
                (type & OutputType.Left) == OutputType.Left ? Common.Interfaces.Enums.Earside.Left :
                (type & OutputType.Right) == OutputType.Right ? Common.Interfaces.Enums.Earside.Right :
                Common.Interfaces.Enums.Earside.Undefined;

        /// <summary>
        /// Determines whether the side is undefined or both
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>If true, the side is like both</returns>
        public static bool IsLikeBoth(this OutputType type)
        {
            // Only the side bits count, so an output with no side bits is treated like Both.
            type &= OutputType.Both;
            return type == OutputType.Undefined || type == OutputType.Both;
        }

        /// <summary>
        /// Sets the earside part (left, right or both) to the given OutputType value.
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <param name="earside">Earside to set</param>
        /// <returns>Modified OutputType value</returns>
        public static OutputType SetEarside(this OutputType type, Earside earside)
        {
            // The existing side bits are cleared first, so the new earside replaces the old one
            // instead of being merged with it.
            var value = type.Output();
            return value.AddEarside(earside);
        }

        /// <summary>
        /// Sets the earside part (left, right or both) to the given OutputType value.
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <param name="earsideType">OutputType value holding the earside to set</param>
        /// <returns>Modified OutputType value</returns>
        public static OutputType SetEarside(this OutputType type, OutputType earsideType) => 
            type.SetEarside(earsideType.Earside());

        /// <summary>
        /// Adds the earside part (left, right or both) to the given OutputType value.
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <param name="earside">Earside to add</param>
        /// <returns>Modified OutputType value</returns>
        public static OutputType AddEarside(this OutputType type, Earside earside)
        {
            // This is bitwise OR, so sides already present are kept; SetEarside is the method to
            // use when replacing them.
            switch (earside)
            {
                case Common.Interfaces.Enums.Earside.Left:
                    return type | OutputType.Left;
                case Common.Interfaces.Enums.Earside.Right:
                    return type | OutputType.Right;
                case Common.Interfaces.Enums.Earside.Both:
                    return type | OutputType.Left | OutputType.Right;
                case Common.Interfaces.Enums.Earside.Undefined:
                    return type;
            }

            // Same and Opposite have no OutputType bits and throw here.
            throw new ArgumentException("Earside must be undefined, left, right or both");
        }

        /// <summary>
        /// Determines whether the output type has a value
        /// </summary>
        /// <param name="outputType">OutputType value</param>
        /// <returns>True, if the output type have an value</returns>
        public static bool HaveOutput(this OutputType outputType) => outputType != OutputType.Undefined;

        /// <summary>
        /// Determines whether the given output type is FF or FFAmp
        /// </summary>
        /// <param name="outputType">OutputType value</param>
        /// <returns>True, if it is a FF OutputType</returns>
        public static bool IsFF(this OutputType outputType) => (outputType & (OutputType.FF | OutputType.FFAmp)) != 0;
		/// <summary>
		/// Determines whether the given output type is FF or FFAmp
		/// </summary>
		/// <param name="type">OutputType value</param>
		/// <returns>True, if it is a FF OutputType</returns>
		public static bool IsFreeField(this OutputType type) => IsFF(type);
        /// <summary>
        /// Determines whether the given output type is FFAmp
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is a FFAmp OutputType</returns>
        public static bool IsPoweredFF(this OutputType type) => (type & OutputType.FFAmp) == OutputType.FFAmp;

        /// <summary>
        /// Determines whether the given output type is AC or FF
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is a AC or FF OutputType</returns>
        public static bool IsAir(this OutputType type) => type.IsAC() || type.IsFF();

        /// <summary>
        /// Determines whether the given output type is AC
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is a AC OutputType</returns>
        public static bool IsAC(this OutputType type) => (type & (OutputType.AC1 | OutputType.AC2)) != 0;

        /// <summary>
        /// Determines whether the given output type is BC
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is a BC OutputType</returns>
        public static bool IsBC(this OutputType type) => (type & OutputType.BC) != 0;

        /// <summary>
        /// Determines whether the given output type is Transducer type (Air or Bone conducted)
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is a transducer type OutputType</returns>
        public static bool IsTransducer(this OutputType type) => type.IsAC() || type.IsBC() || type.IsFF();

        /// <summary>
        /// Determines whether the given output type playback type (transducer or client headset)
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is a playback transducer</returns>
        public static bool IsPlayback(this OutputType type) => type.IsAir() || (type & OutputType.ClientHeadset) != 0;

        /// <summary>
        /// Determines whether the given output type is a teleloop
        /// </summary>
        /// <param name="type">OutputType value</param>
        public static bool IsTeleLoop(this OutputType type) => (type & OutputType.TeleLoop) != 0;

        /// <summary>
        /// Determines whether the given output type is monophonic (BC)
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>True, if it is monophonic (BC) OutputType</returns>
        public static bool IsMonophonic(this OutputType type) => type.IsBC();

        /// <summary>
        /// Determines whether the output type can be used with the given transducer parameters
        /// </summary>
        /// <param name="outputType">OutputType value</param>
        /// <param name="transducerType">Transducer Type (AC, BC, FF)</param>
        /// <param name="transducerFlags">OutputType flags (MONO or POWERED)</param>
        /// <returns>True, if the output type is OutputType and have the given transducer parameters</returns>
        public static bool CanAssignTransducer(
            this OutputType outputType,
            TransducerType transducerType,
            TransducerFlags transducerFlags = Common.Interfaces.Enums.TransducerFlags.None)
        {
            switch (transducerType)
            {
                case Common.Interfaces.Enums.TransducerType.AC:
                    return outputType.IsAC();
                case Common.Interfaces.Enums.TransducerType.BC:
                    return outputType.IsBC();
                case Common.Interfaces.Enums.TransducerType.FF:
                    // An FF output matches only if its powered state equals the requested flag, so
                    // plain FF needs None and FFAmp needs Powered.
                    return outputType.IsFF() && outputType.IsPoweredFF() == transducerFlags.IsPowered();
            }

            return false;
        }

        /// <summary>
        /// Returns transducer type (AC, BC, FF) from the OutputType value
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>Transducer type</returns>
        public static TransducerType TransducerType(this OutputType type)
        {
            // The whole output part, with side bits removed, must equal exactly one member, so a
            // combination of several outputs gives Undefined.
            switch (type.Output())
            {
                case OutputType.AC1:
                case OutputType.AC2:
                    return Common.Interfaces.Enums.TransducerType.AC;
                case OutputType.BC:
                    return Common.Interfaces.Enums.TransducerType.BC;
                case OutputType.FF:
                case OutputType.FFAmp:
                    return Common.Interfaces.Enums.TransducerType.FF;
            }

            return Common.Interfaces.Enums.TransducerType.Undefined;
        }

        /// <summary>
        /// Returns transducer flags from the given OutputType value
        /// </summary>
        /// <param name="type">OutputType value</param>
        /// <returns>TransducerFlags enum from the given OutputType value</returns>
        public static TransducerFlags TransducerFlags(this OutputType type)
        {
            // AC2 is not listed and falls through to None, as do unknown values.
            switch (type.Output())
            {
                case OutputType.AC1:
                case OutputType.FF:
                    return Common.Interfaces.Enums.TransducerFlags.None;
                case OutputType.BC:
                    return Common.Interfaces.Enums.TransducerFlags.Mono;
                case OutputType.FFAmp:
                    return Common.Interfaces.Enums.TransducerFlags.Powered;
            }

            return Common.Interfaces.Enums.TransducerFlags.None;
        }

        public static int OutputIndex(this OutputType type)
        {
			var output = type.Output();
			// Only AC2 gives index 1; every other output, including AC1 and combined values, gives
			// 0.
			switch (output)
            {
                case OutputType.AC2:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
