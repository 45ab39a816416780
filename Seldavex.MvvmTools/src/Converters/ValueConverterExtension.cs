using Seldavex.MvvmTools.Converters;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    internal class ExpressionConverterException : Exception
    {
        internal ExpressionConverterException(string message = null) : base(message)
        {
        }
    }

    /// <summary>
    /// Simple value converter, which converts any value into its representation via ToString.
    /// In the case the parameter is set, the parameter should contain the formating string used into
    /// the base.ToString(parameter) function.
    /// </summary>
    public class StringValueConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Overrides the markup extensions function and provides a value instance.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>this</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // return the converter as value
            return this;
        }

        /// <summary>
        /// Converts an arbitrary object to its corresponding string representation. Any format string can
        /// be passed to the convert through the converter parameter (useful, i.e. for double format). The
        /// conversion is done by the ToString() method of the object and the format if possible. If no format
        /// is passed, the default ToString() method is used without a paramter.
        /// </summary>
        /// <param name="value">The value to convert into a string.</param>
        /// <param name="targetType">The target type must be string.</param>
        /// <param name="parameter">Optional .ToString() format string to use while converting to string or null if no format is to be used.</param>
        /// <param name="culture">The current culture.</param>
        /// <returns>The string representation of the value.</returns>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a non-empty string parameter the value goes through its plain ToString, so a
            // null value yields null rather than an empty string.
            if (!(parameter is String format) || String.IsNullOrEmpty(format))
                return value?.ToString() ?? null;

            // Only double and float get the format; any other type ignores the parameter and falls
            // through to plain ToString. Formatting uses the current thread culture, not the
            // culture argument.
            if (value is double d) return d.ToString(format);
            else if (value is float f) return f.ToString(format);

            return value?.ToString() ?? null;
        }

        /// <summary>
        /// Converts a string back into a string, int or double, depending on the target type.
        /// </summary>
        /// <param name="value">Any value.</param>
        /// <param name="targetType">Any target type.</param>
        /// <param name="parameter">Any formating parameter.</param>
        /// <param name="culture">The current culture.</param>
        /// <returns>The converted value, or null if the value is not a string or cannot be converted.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an exact string is accepted; a null value or any other type yields null, which
            // leaves a non-nullable target without a usable value.
            if (value?.GetType() != typeof(string)) return null;

            // A string target gets the same instance back, unparsed.
            if (targetType == typeof(string)) return value;
            else if (targetType == typeof(int) || targetType == typeof(int?))
            {
                // Parsing uses the current thread culture and default number styles, so "1,5" or "
                // 12 " may fail depending on culture; failure yields null.
                if (Int32.TryParse((string)value, out int i)) return i;
                else return null;
            }
            else if (targetType == typeof(double) || targetType == typeof(double?))
            {
                if (Double.TryParse((string)value, out double d)) return d;
                else return null;
            }

            // Any other target type, such as decimal or long, is not handled and yields null.
            return null;
        }
    }

    /// <summary>
    /// The back converter given the exact same value it was given (no convert).
    /// </summary>
    public class StringValueBackConverter : StringValueConverter
    {
        /// <summary>
        /// The converter always returns the value immediatly.
        /// </summary>
        /// <param name="value">Any value.</param>
        /// <param name="targetType">Any target type.</param>
        /// <param name="parameter">Any formating parameter.</param>
        /// <param name="culture">The current culture.</param>
        /// <returns>Returns always the given value.</returns>
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert passes the value through untouched, while ConvertBack is inherited and still
            // parses strings by target type.
            return value;
        }
    }
}
