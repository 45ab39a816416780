using Common.Interfaces.Enums;
using System;
using System.Linq;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for SymbolKey enum
    /// </summary>
    public static class SymbolKeyExtensions
    {
        #region IsOverlay

        /// <summary>
        /// Determines if the SymbolKey is an overlay.
        /// Overlay Symbols are shown a little transparent to diferentiate between measured values and prescription
        /// eg. Prescription UCL is shown calculated from Uncomfortable level test
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is overlay, false otherwise</returns>
        public static bool IsOverlay(this SymbolKey symbolKey) => (symbolKey & SymbolKey.IsOverlay) == SymbolKey.IsOverlay;

        /// <summary>
        /// Determines if the SymbolKey is an overlap.
        /// Overlapped Symbols are shown behind eachother (are visually overlapped)
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is an overlap, false otherwise</returns>
        public static bool IsOverlap(this SymbolKey symbolKey) => (symbolKey & SymbolKey.IsOverlap) == SymbolKey.IsOverlap;

        /// <summary>
        /// Creates a new SymbolKey with added IsOverlay flag
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="isOverlay">IsOverlay flag value to add</param>
        /// <returns>A new SymbolKey enum value with IsOverlay added</returns>
        public static SymbolKey AddIsOverlay(this SymbolKey symbolKey, bool isOverlay) => symbolKey | (isOverlay ? SymbolKey.IsOverlay : 0);

        #endregion

        #region IsMasked / HaveAltMasking

        /// <summary>
        /// Determines if the Symbol is masked (plateau masking, inverse masking, free field masking).
        /// Masked symbols are visualized with a mask to the target symbol (decided on Earside)
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is masked, false otherwise</returns>
        public static bool IsMasked(this SymbolKey symbolKey) => (symbolKey & SymbolKey.IsMasked) == SymbolKey.IsMasked;
        /// <summary>
        /// Creates a new SymbolKey with added IsMasked flag
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="isMasked">IsMasked flag value to add</param>
        /// <returns>A new SymbolKey enum value with IsMasked added</returns>
        public static SymbolKey AddIsMasked(this SymbolKey symbolKey, bool isMasked) => symbolKey | (isMasked ? SymbolKey.IsMasked : 0);

        /// <summary>
        /// Determines if the Symbol has Alternated Masking flag
        /// Symbol has Alternated Masking flag, when masked and unmasked (ex free-field) symbols are on the same position
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol has Alternated Masking flag, false otherwise</returns>
        public static bool HaveAltMasking(this SymbolKey symbolKey) => (symbolKey & SymbolKey.HaveAltMasking) == SymbolKey.HaveAltMasking;
        /// <summary>
        /// Determines if the Symbol is masked or has alternated masking flag
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is masked or has alternated masking flag</returns>
        public static bool HaveMasked(this SymbolKey symbolKey) =>
            (symbolKey & SymbolKey.IsMasked) != 0 || symbolKey.HaveAltMasking();
        /// <summary>
        /// Determines if the Symbol is unmasked or has alternated masking flag
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is unmasked or has alternated masking flag</returns>
        public static bool HaveUnmasked(this SymbolKey symbolKey) =>
            (symbolKey & SymbolKey.IsMasked) == 0 || symbolKey.HaveAltMasking();

        /// <summary>
        /// Creates a new SymbolKey with added HaveAltMasking flag
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="haveAltMasking">HaveAltMasking flag value to add</param>
        /// <returns>A new SymbolKey enum value with HaveAltMasking flag added</returns>
        public static SymbolKey AddAltMasking(this SymbolKey symbolKey, bool haveAltMasking) => symbolKey | (haveAltMasking ? SymbolKey.HaveAltMasking : 0);

        #endregion

        /// <summary>
        /// Determines if the Symbol have Not Heard status (Not heard, Cound not test, Did not test).
        /// Not heard symbols are shown with a arrow pointing up
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is in Not Heard status, false otherwise</returns>
        public static bool IsNotHeardStatus(this SymbolKey symbolKey) => (symbolKey & SymbolKey.NotHeardStatusMask) != SymbolKey.Undefined;


        #region IsAided

        /// <summary>
        /// Determines if the Symbol is aided (with hearing instrument).
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True, if the Symbol is aided, false otherwise</returns>
        public static bool IsAided(this SymbolKey symbolKey) => (symbolKey & SymbolKey.IsAided) == SymbolKey.IsAided;
        /// <summary>
        /// Creates a new SymbolKey with added IsAided flag
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="isAided">Is aided flag value to add</param>
        /// <returns>A new SymbolKey enum value with IsAided flag added</returns>
        public static SymbolKey AddIsAided(this SymbolKey symbolKey, bool isAided) => symbolKey | (isAided ? SymbolKey.IsAided : 0);

        #endregion

        #region With SymbolType

        /// <summary>
        /// Extracts SymbolType from SymbolKey.
        /// Symbol Type determines if the Symbol is Threshold Line, Uncomfortable, Comfortable or Speech Discomfort Bow
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>SymbolType from the SymbolKey</returns>
        public static SymbolKey SymbolType(this SymbolKey symbolKey) => symbolKey & SymbolKey.TypeMask;

        /// <summary>
        /// Determines if the SymbolType is Uncomfortable or Comfortable Bow
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True if the SymbolType is Uncomfortable or Comfortable Bow, false otherwise</returns>
        public static bool IsMclUcl(this SymbolKey symbolKey)
        {
            // Only the type bits are compared, so earside, status and the other flags do not
            // affect the result.
            var symbolType = symbolKey.SymbolType();
            return symbolType == SymbolKey.UCL || symbolType == SymbolKey.MCL;
        }

        /// <summary>
        /// Determines if the SymbolType is Speech Discomfort Bow
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum</param>
        /// <returns>True if the SymbolType is Speech Discomfort Bow, false otherwise</returns>
        public static bool IsSDT(this SymbolKey symbolKey) => symbolKey.SymbolType() == SymbolKey.SDT;

        #endregion

        #region With AudStatus

        /// <summary>
        /// Extracts AudStatus from SymbolKey.
        /// Symbol status determines if the Symbol is heard, not heard, not tested, could not be tested or better than
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>AudStatus from the SymbolKey</returns>
        public static AudStatus ToStatus(this SymbolKey symbolKey)
        {
            // Only the status bits are read; a bit pattern that is not one of the listed statuses
            // gives Undefined. NotHeard is read back as NoResponse.
            switch (symbolKey & SymbolKey.StatusMask)
            {
                case SymbolKey.StatusHeard: return AudStatus.Heard;
                case SymbolKey.StatusNotHeard: return AudStatus.NoResponse;
                case SymbolKey.StatusDidNotTest: return AudStatus.DidNotTest;
                case SymbolKey.StatusCouldNotTest: return AudStatus.CouldNotTest;
                case SymbolKey.StatusBetterThan: return AudStatus.BetterThan;
            }

            return AudStatus.Undefined;
        }

        /// <summary>
        /// Creates a new SymbolKey with the AudStatus flags. Previous AudStatus flags are removed.
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="status">AudStatus</param>
        /// <returns>A new SymbolKey enum value with new AudStatus value</returns>
        public static SymbolKey AddStatus(this SymbolKey symbolKey, AudStatus status)
        {
            // The old status bits are cleared first, so setting a status replaces the previous one
            // instead of combining with it, and an unlisted status leaves no status at all.
            symbolKey = symbolKey & (~SymbolKey.StatusMask);

            switch (status)
            {
                case AudStatus.Heard:
                    return symbolKey | SymbolKey.StatusHeard;
                // NotHeard and NoResponse are stored as the same bits, so writing NotHeard and
                // reading it back gives NoResponse.
                case AudStatus.NotHeard:
                    return symbolKey | SymbolKey.StatusNotHeard;
                case AudStatus.NoResponse:
                    return symbolKey | SymbolKey.StatusNotHeard;
                case AudStatus.DidNotTest:
                    return symbolKey | SymbolKey.StatusDidNotTest;
                case AudStatus.CouldNotTest:
                    return symbolKey | SymbolKey.StatusCouldNotTest;
                case AudStatus.BetterThan:
                    return symbolKey | SymbolKey.StatusBetterThan;
            }

            return symbolKey;
        }

        #endregion

        #region With ThresholdType

        /// <summary>
        /// Determines if the Symbol Type is Threshold, Uncomfortable Bow, Comfortable Bow or Speech Discomfort Bow
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>True if the Symbol is Threshold, Uncomfortable Bow, Comfortable Bow or Speech Discomfort Bow, false otherwise</returns>
        public static bool IsThreshold(this SymbolKey symbolKey) => symbolKey.ToThresholdType() != ThresholdType.Undefined;

        /// <summary>
        /// Extracts TThresholdType from SymbolKey.
        /// Symbol Type determines if the Symbol is Threshold Line, Uncomfortable or Comfortable Bow
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>ThresholdType from the SymbolKey</returns>
        public static ThresholdType ToThresholdType(this SymbolKey symbolKey)
        {
            // Only the type bits are read; a type with no ThresholdType equivalent gives
            // Undefined, which makes IsThreshold false.
            switch (symbolKey & SymbolKey.TypeMask)
            {
                case SymbolKey.Threshold: return ThresholdType.Threshold;
                case SymbolKey.UCL: return ThresholdType.UCL;
                case SymbolKey.MCL: return ThresholdType.MCL;
                case SymbolKey.SDT: return ThresholdType.SDT;
            }

            return ThresholdType.Undefined;
        }

        /// <summary>
        /// Creates a new SymbolKey with the SymbolType
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="symbolType">Symbol type value</param>
        /// <returns>A new SymbolKey enum value with SymbolType</returns>
        public static SymbolKey AddSymbolType(this SymbolKey symbolKey, SymbolKey symbolType)
        {
            // The incoming symbolType is masked as well, so flags outside the type bits in the
            // argument are ignored rather than copied in.
            symbolKey = symbolKey & (~SymbolKey.TypeMask);
            symbolKey |= symbolType & SymbolKey.TypeMask;

            return symbolKey;
        }

        /// <summary>
        /// Creates a new SymbolKey with the ThresholdType
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="thresholdType">Threshold type value</param>
        /// <returns>A new SymbolKey enum value with ThresholdType</returns>
        public static SymbolKey AddThresholdType(this SymbolKey symbolKey, ThresholdType thresholdType)
        {
            // The type bits are cleared first; an unlisted ThresholdType leaves the key with no
            // type at all.
            symbolKey = symbolKey & (~SymbolKey.TypeMask);

            switch (thresholdType)
            {
                case ThresholdType.Threshold:
                    return symbolKey | SymbolKey.Threshold;
                case ThresholdType.UCL:
                    return symbolKey | SymbolKey.UCL;
                case ThresholdType.MCL:
                    return symbolKey | SymbolKey.MCL;
                case ThresholdType.SDT:
                    return symbolKey | SymbolKey.SDT;
            }

            return symbolKey;
        }

        #endregion

        #region With TransducerType

        /// <summary>
        /// Extracts TransducerType from SymbolKey.
        /// Symbol Transducer determines if the symbol is done with AC, BC or Free Field transducer
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>TransducerType from the SymbolKey</returns>
        public static TransducerType ToTransducerType(this SymbolKey symbolKey)
        {
            // A bit pattern that is not exactly AC, BC or FF gives Undefined.
            switch (symbolKey & SymbolKey.TransducerMask)
            {
                case SymbolKey.TransducerAC:
                    return TransducerType.AC;
                case SymbolKey.TransducerBC:
                    return TransducerType.BC;
                case SymbolKey.TransducerFF:
                    return TransducerType.FF;
            }

            return TransducerType.Undefined;
        }

        /// <summary>
        /// Creates a new SymbolKey with added TransducerType
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="transducerType">TransducerType to add</param>
        /// <returns>A new SymbolKey enum value with TransducerType added</returns>
        public static SymbolKey AddTransducerType(this SymbolKey symbolKey, TransducerType transducerType)
        {
            // The old transducer bits are cleared first, so the new transducer replaces the old
            // one; Undefined leaves no transducer bits.
            symbolKey = symbolKey & (~SymbolKey.TransducerMask);

            switch (transducerType)
            {
                case TransducerType.AC:
                    return symbolKey | SymbolKey.TransducerAC;
                case TransducerType.BC:
                    return symbolKey | SymbolKey.TransducerBC;
                case TransducerType.FF:
                    return symbolKey | SymbolKey.TransducerFF;
            }

            return symbolKey;
        }

        #endregion

        #region With Earside

        /// <summary>
        /// Extracts Earside from SymbolKey
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (used on most interop calls)</param>
        /// <returns>Earside from the SymbolKey</returns>
        public static Earside ToEarside(this SymbolKey symbolKey)
        {
            // SymbolKey.Both is used as the earside mask, so this works only while Both covers
            // exactly the Left and Right bits.
            switch (symbolKey & SymbolKey.Both)
            {
                case SymbolKey.Right: return Earside.Right;
                case SymbolKey.Left: return Earside.Left;
                case SymbolKey.Both: return Earside.Both;
            }

            return Earside.Undefined;
        }

        /// <summary>
        /// Creates a new SymbolKey with the Earside
        /// </summary>
        /// <param name="symbolKey">SymbolKey enum (base symbol)</param>
        /// <param name="earside">Earside</param>
        /// <returns>A new SymbolKey enum value with Earside added</returns>
        public static SymbolKey AddEarside(this SymbolKey symbolKey, Earside earside)
        {
            // Same and Opposite are not listed, so they leave the key with no earside.
            symbolKey = symbolKey & (~SymbolKey.Both);
            switch (earside)
            {
                case Earside.Left:
                    return symbolKey | SymbolKey.Left;
                case Earside.Right:
                    return symbolKey | SymbolKey.Right;
                case Earside.Both:
                    return symbolKey | SymbolKey.Both;
            }

            return symbolKey;
        }
        #endregion

        #region Create


		/// <summary>
		/// Creates new SymbolKey with the given parameters.
		/// </summary>
		/// <param name="symbolType">Symbol type</param>
		/// <param name="earside">Earside of the symbol</param>
		/// <param name="isMasked">Symbol is masked (Plateau, inverse or free-field masking)</param>
		/// <param name="transducerType">Symbol transducer</param>
		/// <param name="status">Symbol status (Heard, not heard, etc.)</param>
		/// <param name="isAided">Is the symbol aided (with hearing instrument)</param>
		/// <param name="isOverlay">Is the symbol overlay (prescribed threshold instead of measured threshold )</param>
		/// <param name="haveAltMasking">Symbol has alternated masking</param>
		/// <returns>New SymbolKey</returns>
		public static SymbolKey Create(this SymbolKey symbolType,
            Earside earside,
            bool isMasked = false,
            TransducerType? transducerType = null,
            AudStatus? status = AudStatus.Heard,
            bool isAided = false,
            bool isOverlay = false,
            bool haveAltMasking = false) => Create(earside, symbolType, isMasked, transducerType, status, isAided, isOverlay, haveAltMasking);


		/// <summary>
		/// Creates new SymbolKey with the given parameters.
		/// </summary>
		/// <param name="earside">Earside of the symbol</param>
		/// <param name="symbolType">Symbol type</param>
		/// <param name="isMasked">Symbol is masked (Plateau, inverse or free-field masking)</param>
		/// <param name="transducerType">Symbol transducer</param>
		/// <param name="status">Symbol status (Heard, not heard, etc.)</param>
		/// <param name="isAided">Is the symbol aided (with hearing instrument)</param>
		/// <param name="isOverlay">Is the symbol overlay (prescribed threshold instead of measured threshold )</param>
		/// <param name="haveAltMasking">Symbol has alternated masking</param>
		/// <returns>New SymbolKey</returns>
		public static SymbolKey Create(Earside earside,
            SymbolKey symbolType,
            bool isMasked = false,
            TransducerType? transducerType = null,
            AudStatus? status = AudStatus.Heard,
            bool isAided = false,
            bool isOverlay = false,
            bool haveAltMasking = false)
        {
            // The masked flag is set first; later steps never clear it. Each Add method clears
            // only its own field before writing.
            SymbolKey symbolKey = (isMasked ? SymbolKey.IsMasked : SymbolKey.Undefined);
            // A null transducer defaults to AC, and a null status gives Undefined, which leaves no
            // status bits; the default argument is Heard.
            symbolKey = symbolKey.AddEarside(earside).AddTransducerType(transducerType ?? TransducerType.AC)
                .AddSymbolType(symbolType)
                .AddIsAided(isAided)
                .AddIsOverlay(isOverlay)
                .AddAltMasking(haveAltMasking)
                .AddStatus(status ?? AudStatus.Undefined);

            return symbolKey;
        }


		/// <summary>
		/// Creates new SymbolKey with the given parameters.
		/// </summary>
		/// <param name="earside">Earside of the symbol</param>
		/// <param name="isMasked">Symbol is masked (Plateau, inverse or free-field masking)</param>
		/// <param name="transducerType">Symbol transducer</param>
		/// <param name="thresholdType">Symbol type (Thershold, Uncomfortable Bow, Comfortable Bow)</param>
		/// <param name="status">Symbol status (Heard, not heard, etc.)</param>
		/// <param name="isAided">Is the symbol aided (with hearing instrument)</param>
		/// <param name="isOverlay">Is the symbol overlay (prescribed threshold instead of measured threshold )</param>
		/// <param name="haveAltMasking">Symbol has alternated masking</param>
		/// <returns>New SymbolKey</returns>
		public static SymbolKey Create(Earside earside,
            bool isMasked = false,
            TransducerType? transducerType = null,
            ThresholdType? thresholdType = null,
            AudStatus? status = AudStatus.Heard,
            bool isAided = false,
            bool isOverlay = false,
            bool haveAltMasking = false)
        {
            // The type is passed as Undefined here and then set from thresholdType, whose default
            // is Threshold.
            SymbolKey symbolKey = Create(earside, SymbolKey.Undefined, isMasked, transducerType, status, isAided, isOverlay, haveAltMasking);
            symbolKey = symbolKey.AddThresholdType(thresholdType ?? ThresholdType.Threshold);

            return symbolKey;
        }

        #endregion
    }
}
