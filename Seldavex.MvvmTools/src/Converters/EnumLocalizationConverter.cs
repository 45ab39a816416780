using System;
using System.Globalization;
using System.Resources;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Gives the localized text of an enum value from the resources that the program names in
    /// BaseResourceManager. The key is the value's full type name and member name joined with
    /// underscores, such as "Common_Interfaces_Enums_Earside_Left"; an adaptation such as "short"
    /// asks first for that key with "short_" in front.
    /// </summary>
    public class EnumLocalizationConverter : MarkupExtension, IValueConverter
    {
        public static ResourceManager BaseResourceManager { get; set; }

        /// <summary>
        /// Resource key of the text for null and for values the enum does not define.
        /// </summary>
        public static string UndefinedValueResource { get; set; }

        public static string Convert(object value, string adaptation = null)
        {
            return Convert(value, typeof(string), adaptation, null)?.ToString();
        }

        /// <summary>
        /// Values other than enums are given back as they are. A value without a resource text
        /// gives its member name.
        /// </summary>
        public static object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !(value is Enum))
                return value;
            if (value == null || !Enum.IsDefined(value.GetType(), value))
                return Lookup(UndefinedValueResource, culture) ?? value?.ToString() ?? string.Empty;

            var key = value.GetType().FullName.Replace('.', '_').Replace('+', '_') + "_" + value;
            var adaptation = parameter as string;
            return (string.IsNullOrEmpty(adaptation) ? null : Lookup(adaptation + "_" + key, culture))
                   ?? Lookup(key, culture)
                   ?? value.ToString();
        }

        private static string Lookup(string key, CultureInfo culture)
        {
            return key == null ? null : BaseResourceManager?.GetString(key, culture);
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
