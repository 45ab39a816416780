/*
 * Formats a length given in device independent units (1/96 inch) as text for binding. It shows
 * millimetres when the culture's region is metric and inches otherwise, and it converts one way
 * only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Common.Print.Data
{
    public class LocalizedDistanceStringConverter : MarkupExtension, IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var regionInfo = new RegionInfo((culture ?? CultureInfo.CurrentCulture).Name);
            double numeric;
            try
            {
                // Parsing with the invariant culture means a string such as "96.5" reads the same
                // under every culture. Input that cannot be converted is handed back unchanged.
                numeric = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Not numeric
                return value;
            }

            // A string parameter replaces the default format and is used as a composite format
            // string, so it needs a {0} item to show the number.
            var displayValue = parameter as string;
            if (displayValue == null)
            {
                if (regionInfo.IsMetric)
                {
                    displayValue = "{0:0.0}mm";
                }
                else
                {
                    displayValue = "{0:0.00}\"";
                }
            }

            if (regionInfo.IsMetric)
            {
                // 96 units make one inch, so 96 gives "25.4mm" in metric regions and "1.00""
                // elsewhere.
                return string.Format(displayValue, numeric / 96.0 * 25.4);
            }
            return string.Format(displayValue, numeric / 96);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning the instance lets the converter be written inline in XAML as a markup
        /// extension, without declaring a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
