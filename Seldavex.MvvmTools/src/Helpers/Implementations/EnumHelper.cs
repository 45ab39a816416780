using System;
using System.Linq;
using System.Reflection;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Helper class combining several enum methods.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Points to the open generic Enum.TryParse&lt;TEnum&gt;(string, bool, out TEnum), so a
        /// Type known only at run time can use it.
        /// </summary>
        private static readonly MethodInfo m_enumTryParse;

        static EnumHelper()
        {
            // The parameter count of three picks the overload that takes an ignoreCase flag.
            m_enumTryParse = typeof(Enum).GetMethods(BindingFlags.Static | BindingFlags.Public).Where(m => m.Name == nameof(Enum.TryParse) && m.GetParameters().Length == 3).First();
        }

        /// <summary>
        /// Converts a string to an enum value.
        /// </summary>
        /// <param name="enumType">Type of the enum</param>
        /// <param name="value">A string containing the name or value to convert</param>
        /// <param name="ignoreCase">true to ignore case; false to regard case</param>
        /// <param name="enumValue">When this method returns, result is set to an object of type enumType whose value is represented by the value parameter</param>
        /// <returns>true if the value parameter was converted successfully; otherwise, false</returns>
        public static Boolean TryParse(Type enumType, String value, Boolean ignoreCase, out Object enumValue)
        {
            // MakeGenericMethod throws if enumType is not an enum, since TEnum is constrained to
            // struct.
            var method = m_enumTryParse.MakeGenericMethod(enumType);
            // The third slot holds the out argument. Invoke writes the parsed value back into this
            // array, which is why it is read from parameters[2] afterwards.
            var parameters = new Object[] { value, ignoreCase, Enum.ToObject(enumType, 0) };
            var isParsed = (Boolean)method.Invoke(null, parameters);
            enumValue = parameters[2];
            return isParsed;
        }

        /// <summary>
        /// Converts a string to an enum value.
        /// </summary>
        /// <param name="enumType">Type of the enum</param>
        /// <param name="value">A string containing the name or value to convert</param>
        /// <param name="enumValue">When this method returns, result is set to an object of type enumType whose value is represented by the value parameter</param>
        /// <returns>true if the value parameter was converted successfully; otherwise, false. The comparison is case-sensitive.</returns>
        public static Boolean TryParse(Type enumType, String value, out Object enumValue)
        {
            return TryParse(enumType, value, false, out enumValue);
        }

        /// <summary>
        /// Converts a string to an enum value.
        /// </summary>
        /// <typeparam name="T">Enum type</typeparam>
        /// <param name="enumType">Type of the enum</param>
        /// <param name="value">A string containing the name or value to convert</param>
        /// <param name="enumValue">When this method returns, result is set to an object of type enumType whose value is represented by the value parameter</param>
        /// <returns>true if the value parameter was converted successfully; otherwise, false. The comparison is case-sensitive</returns>
        public static Boolean TryParse<T>(Type enumType, String value, out T enumValue)
                where T : Enum
        {
            return TryParse<T>(enumType, value, false, out enumValue);
        }

        /// <summary>
        /// Converts a string to an enum value.
        /// </summary>
        /// <typeparam name="T">Enum type</typeparam>
        /// <param name="enumType">Type of the enum</param>
        /// <param name="value">A string containing the name or value to convert</param>
        /// <param name="ignoreCase">true to ignore case; false to regard case</param>
        /// <param name="enumValue">When this method returns, result is set to an object of type enumType whose value is represented by the value parameter</param>
        /// <returns>true if the value parameter was converted successfully; otherwise, false</returns>
        public static Boolean TryParse<T>(Type enumType, String value, Boolean ignoreCase, out T enumValue)
                where T : Enum
        {
            var isParsed = TryParse(enumType, value, ignoreCase, out Object tmp);
            // The cast throws when T is not the same enum as enumType. On failure the value is the
            // enum's zero value.
            enumValue = (T)tmp;
            return isParsed;
        }
    }
}
