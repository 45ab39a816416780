/*
 * Parses enum values by their regular names or numbers first and then by aliases declared with
 * EnumAliasAttribute on enum fields. The nested generic class builds the alias table once per enum
 * type, on first use, and both parse methods fall back to it only after Enum.TryParse fails.
 * Lookups in both steps are case-sensitive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    // https://stackoverflow.com/questions/29706482/enum-parse-with-multiple-names-for-the-same-value/38818433#38818433
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EnumAliasAttribute : Attribute
    {
        public readonly string[] Names;
        public EnumAliasAttribute(string name) => Names = new[] { name ?? throw new ArgumentNullException() };
        /// <summary>
        /// A single string argument binds to the other constructor; this one takes several names
        /// and rejects a null array or any null entry.
        /// </summary>
        public EnumAliasAttribute(params string[] names) => Names = names != null && !names.Any(x => x == null) ? names : throw new ArgumentNullException();
    }

    public static class ParseEnum
    {
        /// <summary>
        /// If neither a name, a number nor an alias matches, the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static TEnum Parse<TEnum>(string value) where TEnum : struct => Enum.TryParse(value, out TEnum result) ? result : ParseEnumInternal<TEnum>.Values[value];

        /// <summary>
        /// Regular names and numbers are tried first, then aliases, through
        /// TryParseInternal.
        /// </summary>
        public static bool TryParse<TEnum>(string value, out TEnum result) where TEnum : struct => TryParseInternal(value, out result);

        private static bool TryParseInternal<TEnum>(string value, out TEnum result) where TEnum : struct => Enum.TryParse(value, out result) ? true : ParseEnumInternal<TEnum>.Values.TryGetValue(value, out result);

        private static class ParseEnumInternal<TEnum> where TEnum : struct
        {
            public static readonly Dictionary<string, TEnum> Values;

            /// <summary>
            /// If two fields of one enum share an alias, ToDictionary throws here, so the first use
            /// of that enum type fails with TypeInitializationException.
            /// </summary>
            static ParseEnumInternal()
            {
                ParseEnumInternal<TEnum>.Values = new Dictionary<string, TEnum>();

                var aliases = typeof(TEnum).GetFields().Select(x => new { Value = x, Set = x.GetCustomAttributes(typeof(EnumAliasAttribute), false).Cast<EnumAliasAttribute>() });
                // Flattens to one pair per alias: a field Red marked [EnumAlias("R", "Rouge")]
                // gives (Red, "R") and (Red, "Rouge").
                var stuff = aliases.SelectMany(x => x.Set.SelectMany(y => y.Names), (x, y) => new { x.Value, Name = y });
                // GetValue(null) reads the static enum member field and boxes its value, which is
                // then cast to TEnum.
                ParseEnumInternal<TEnum>.Values = stuff.ToDictionary(x => x.Name, x => (TEnum)x.Value.GetValue(null));
            }
        }
    }
}
