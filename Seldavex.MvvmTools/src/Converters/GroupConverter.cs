/*
 * Chains a list of converters. Convert passes each converter's result to the next in list order,
 * and ConvertBack runs them in reverse order. A comma-separated parameter string, where "\," keeps
 * a literal comma, is split into one parameter per converter, and TargetTypes can give each
 * converter its own target type. ConvertBack reverses the list in place, and the next Convert
 * reverses it back first, so lookups map positions back to list order while the list is reversed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Seldavex.MvvmTools.Converters
{
    public class GroupConverter : List<IValueConverter>, IValueConverter
    {
        private bool m_reverse;
        public string[] Parameters { get; set; }
        public Type[] TargetTypes { get; set; }

        public object Convert(object value, Type targetType, object parameters, CultureInfo culture)
        {
            // Parameters are parsed once from the first call's parameter and reused for all later
            // calls.
            if (Parameters == null)
                Parameters = ParseParameters(parameters);

            if (m_reverse)
            {
                Reverse();
                m_reverse = false;
            }
            return this.Aggregate(value, (current, converter) => converter.Convert(current, GetTargetType(converter) ?? targetType, GetParameter(converter), culture));
        }

        public object ConvertBack(object value, Type targetType, object parameters, CultureInfo culture)
        {
            if (Parameters == null)
                Parameters = ParseParameters(parameters);

            Reverse();
            m_reverse = true;
            return this.Aggregate(value, (current, converter) => converter.ConvertBack(current, GetTargetType(converter) ?? targetType, GetParameter(converter), culture));
        }

        private string[] ParseParameters(object parameters)
        {
            if (parameters == null)
                return null;

            // Splits on commas that are not preceded by a backslash. Escapes stay in place until
            // GetParameter unescapes each part.
            return Regex.Split(parameters.ToString(), @"(?<!\\),");
        }

        private Type GetTargetType(IValueConverter converter)
        {
            if (TargetTypes == null)
                return null;

            var i = IndexOfInListOrder(converter);
            return i < 0 || i >= TargetTypes.Length ? null : TargetTypes[i];
        }

        private int IndexOfInListOrder(IValueConverter converter)
        {
            var i = IndexOf(converter);
            // While reversed, index i maps back to Count - 1 - i. With three converters, the one
            // now at index 0 reads position 2's parameter and target type.
            return m_reverse && i >= 0 ? Count - 1 - i : i;
        }

        private string GetParameter(IValueConverter converter)
        {
            if (Parameters == null)
                return null;

            var i = IndexOfInListOrder(converter);
            string parameter = null;
            if (i >= 0 && i < Parameters.Length)
            {
                parameter = Parameters[i];
                if (parameter != null)
                    parameter = Regex.Unescape(parameter);
            }

            return parameter;
        }
    }
}
