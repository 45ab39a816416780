using System;
using System.Globalization;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Common.Access
{
    /// <summary>
    /// Converts an AccessLevel into whatever BoolConverter yields for "level is in range", so XAML
    /// can bind visibility or enabled state to a user's level. Values that are not an AccessLevel
    /// pass through unchanged.
    /// </summary>
    public class AccessLevelConverter :
        MarkupExtension,
        IValueConverter
    {
        public AccessLevelConverter()
        {

        }

        // While inheritors have a custom default Condition, it can still be overridden.
        public bool Condition { get; set; } = true;

        public AccessLevel MinAccessLevel { get; set; } = AccessLevel.Administrator;
        public AccessLevel MaxAccessLevel { get; set; } = AccessLevel.Developer;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AccessLevel accessLevel;

            if (value is AccessLevel)
                accessLevel = ((AccessLevel)value);
            else
                return value;

            bool inRange;

            // A Min above Max is read as "no upper bound": only the minimum is checked, so
            // Min=Developer, Max=Administrator accepts Developer and everything above it.
            if(MinAccessLevel > MaxAccessLevel)
                inRange = accessLevel >= MinAccessLevel;
            else
                inRange = accessLevel >= MinAccessLevel && accessLevel <= MaxAccessLevel;

            // Condition is passed on so the same range test can give the inverted result, as
            // AccessLevelNotConverter does.
            return BoolConverter.Convert(inRange, targetType, null, Condition, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        /// <summary>
        /// Returning itself lets the converter be written inline as a markup extension, without a
        /// resource entry.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
