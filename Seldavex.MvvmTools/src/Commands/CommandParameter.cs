using System.ComponentModel;
using System.Globalization;

namespace Seldavex.MvvmTools.Commands
{
    internal static class CommandParameter
    {
        /// <summary>
        /// A parameter of the command's type is taken as it is and null gives the type's default;
        /// any other value, such as the text of a CommandParameter in XAML, goes through the
        /// type's converter.
        /// </summary>
        public static T To<T>(object parameter)
        {
            if (parameter is T value)
                return value;
            if (parameter == null)
                return default;
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(null, CultureInfo.InvariantCulture, parameter);
        }
    }
}
