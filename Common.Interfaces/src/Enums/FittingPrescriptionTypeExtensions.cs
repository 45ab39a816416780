using System;
using System.Collections.Generic;
using System.Linq;
using Seldavex.MvvmTools.Converters;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extensions for values of FittingPrescriptionType enum
    /// </summary>
    public static class FittingPrescriptionTypeExtensions
    {
        /// <summary>
        /// Returns localized string for the given FittingPrescriptionType value.
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <returns>Localized display name for the given type</returns>
        public static string ToLocalString(this FittingPrescriptionType type)
        {
            return EnumLocalizationConverter.Convert(type, null);
        }

        /// <summary>
        /// Determines whether type is marked as "dynamic".
        /// Dynamic values: Dsl, NalNl1, NalNl2, CustomDynamic
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <returns>If true, the given type is dynamic</returns>
        public static bool IsDynamic(this FittingPrescriptionType type)
        {
            // Dynamic and static are meant to be disjoint sets; a type in neither (for example
            // MSS) is rejected by REIG fitting but can still be accepted by REAR.
            return type == FittingPrescriptionType.Dsl ||
                   type == FittingPrescriptionType.NalNl1 ||
                   type == FittingPrescriptionType.NalNl2 ||
                   type == FittingPrescriptionType.CustomDynamic;
        }

        /// <summary>
        /// Determines whether type is marked as "static".
        /// Static values: NalRp, NalR, Berger, Pogo1, Pogo2, HalfGain, ThirdGain, CustomStatic
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <returns>If true, the given type is static</returns>
        public static bool IsStatic(this FittingPrescriptionType type)
        {
            // The range test depends on the declaration order of FittingPrescriptionType: every
            // member declared between NalRp and ThirdGain counts as static, so inserting a new member
            // inside that range silently makes it static.
            return (type >= FittingPrescriptionType.NalRp && type <= FittingPrescriptionType.ThirdGain) ||
                   type == FittingPrescriptionType.CustomStatic;
        }

        /// <summary>
        /// Determines whether type is marked as "custom"
        /// Custom values: CustomStatic, CustomDynamic
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <returns>If true, the given type is custom</returns>
        public static bool IsCustom(this FittingPrescriptionType type)
        {
            return type == FittingPrescriptionType.CustomStatic ||
                   type == FittingPrescriptionType.CustomDynamic;
        }

        /// <summary>
        /// Determines whether type can be used for a REIG test (Real-Ear Insertion Gain/Attenuation)
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <param name="includeCustom">If true, custom types are included in checking</param>
        /// <returns>If true, the given type can be used for a REIG test (Real-Ear Insertion Gain/Attenuation)</returns>
        public static bool IsReigFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // A custom type passes only when includeCustom is true, even though IsDynamic or
            // IsStatic already accepts it.
            return (type.IsDynamic() || type.IsStatic()) && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Determines whether type can be used for REAR (Real-Ear Aided Response / Gain)
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <param name="includeCustom">If true, custom types are included in checking</param>
        /// <returns>If true, the given type can be used for REAR test</returns>
        public static bool IsRearFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // MSS is accepted for REAR although it is neither dynamic nor static, so REAR does not
            // support every REIG type and REIG does not support every REAR type.
            return (type.IsDynamic() || type == FittingPrescriptionType.MSS) && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Determines whether type can be used for a Live Speech Mapping test
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <param name="includeCustom">If true, custom types are included in checking</param>
        /// <returns>If true, the given type can be used for a Live Speech Mapping test</returns>
        public static bool IsLsmFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // Live Speech Mapping has exactly the same prescription rules as REAR, so any change
            // to REAR support changes LSM too.
            return type.IsRearFittingSupported(includeCustom);
        }

        /// <summary>
        /// Determines whether type can be used for a Hit Fitting test
        /// </summary>
        /// <param name="type">Type of prescription</param>
        /// <param name="includeCustom">If true, custom types are included in checking</param>
        /// <returns>If true, the given type can be used for a Hit Fitting test</returns>
        public static bool IsHitFittingSupported(this FittingPrescriptionType type, bool includeCustom = false)
        {
            // Neither custom type is in the listed set, so includeCustom makes no difference to
            // the result here.
            return (type == FittingPrescriptionType.NalNl1 ||
                    type == FittingPrescriptionType.NalNl2 ||
                    type == FittingPrescriptionType.Dsl) && (includeCustom || !type.IsCustom());
        }

        /// <summary>
        /// Returns list of FittingPrescriptionType values, that a given filter function return true for
        /// </summary>
        /// <param name="matchFunc">A function that returns true, if the given value matches expectations</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetPrescriptionTypes(
            Func<FittingPrescriptionType, bool> matchFunc) =>
            Enum.GetValues(typeof(FittingPrescriptionType))
                .Cast<FittingPrescriptionType>()
                .Where(t => matchFunc(t))
                .ToList();

        /// <summary>
        /// Returns list of dynamic types (Dsl, NalNl1, NalNl2)
        /// </summary>
        /// <param name="includeCustom">If true, custom types (CustomDynamic) will be included</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetDynamicPrescriptionTypes(bool includeCustom = false)
        {
            // The result follows the enum's declaration order, because GetValues is filtered
            // without sorting.
            return GetPrescriptionTypes(t => t.IsDynamic() && (includeCustom || !t.IsCustom()));
        }

        /// <summary>
        /// Returns list of static types (WDR45, Fig4, InSig15, Peaq)
        /// </summary>
        /// <param name="includeCustom">If true, custom types (CustomStatic) will be included</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetStaticPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsStatic() && (includeCustom || !t.IsCustom()));
        }

        /// <summary>
        /// Returns list of types, that support REIG Fitting
        /// </summary>
        /// <param name="includeCustom">If true, custom types (CustomStatic, CustomDynamic) will be included</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetReigPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsReigFittingSupported(includeCustom));
        }

        /// <summary>
        /// Returns list of types, that support REAR Fitting
        /// </summary>
        /// <param name="includeCustom">If true, custom types (CustomStatic, CustomDynamic) will be included</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetRearPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsRearFittingSupported(includeCustom));
        }

        /// <summary>
        /// Returns list of types, that support LSM Fitting
        /// </summary>
        /// <param name="includeCustom">If true, custom types (CustomStatic, CustomDynamic) will be included</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetLsmPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsLsmFittingSupported(includeCustom));
        }

        /// <summary>
        /// Returns list of types, that support Hit Fitting
        /// </summary>
        /// <param name="includeCustom">If true, custom types (CustomStatic, CustomDynamic) will be included</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetHitPrescriptionTypes(bool includeCustom = false)
        {
            return GetPrescriptionTypes(t => t.IsHitFittingSupported(includeCustom));
        }

        /// <summary>
        /// Returns list of types, that support the given test type
        /// </summary>
        /// <param name="testId">Test type</param>
        /// <param name="includeCustom">If true, custom types will be included in the list</param>
        /// <returns>List of FittingPrescriptionType values</returns>
        public static IList<FittingPrescriptionType> GetPrescriptionTypes(TestId testId, bool includeCustom = false)
        {
            // REAR and REAG share the same list; any test not listed returns null rather than an
            // empty list, so callers must check for null.
            switch (testId)
            {
                case TestId.REIG:
                    return FittingPrescriptionTypeExtensions.GetReigPrescriptionTypes(includeCustom);
                case TestId.REAR:
                case TestId.REAG:
                    return FittingPrescriptionTypeExtensions.GetRearPrescriptionTypes(includeCustom);
                case TestId.LiveSpeechMap:
                    return FittingPrescriptionTypeExtensions.GetLsmPrescriptionTypes(includeCustom);
                case TestId.HitFitting:
                    return FittingPrescriptionTypeExtensions.GetHitPrescriptionTypes(includeCustom);
                default:
                    return null;
            }
        }
    }
}
