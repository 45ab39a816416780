/*
 * Maps an integer index to a grid row or column for XAML bindings. Indexes below 3 keep their own
 * slot, and later ones share slots by tens.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SelviTix.Studio.ViewModels
{
    public class ModuleGridConverter : MarkupExtension, IValueConverter
    {
        //======================================================================
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but an int target, or a non-int value, passes through unchanged.
            if (targetType != typeof(int))
                return value;

            int index;
            if (value is int)
                index = (int)value;
            else
                return value;

            // Integer division: 5 gives 3 + 0 = 3, 12 gives 3 + 1 = 4, and 25 gives 5; negatives
            // are returned as they are.
            if (index < 3)
                return index;
            else
                return 3 + index / 10;
        }
        //======================================================================
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only.
            throw new NotSupportedException();
        }
        //======================================================================
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter directly as a markup extension, without
            // declaring it as a resource.
            return this;
        }
    }
}
