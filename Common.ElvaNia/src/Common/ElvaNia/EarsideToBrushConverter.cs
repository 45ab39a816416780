/*
 * Maps an Earside value to a color or brush fetched from SuiteProps by resource key, using the
 * inactive key variant when the converter parameter is the boolean false. It serves as its own
 * XAML markup extension, so it can be used inline without a resource entry. Target types other
 * than Color and Brush give null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Common.ElvaNia
{
    public class EarsideToBrushConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Earside earside;
            if(value is Earside || value is int)
                earside = (Earside) value;
            else
                throw new ArgumentException();

            // Only a boxed false selects the inactive keys; a missing parameter, or any parameter
            // that is not a bool (such as the string "False" written as a XAML attribute), counts
            // as active.
            bool active = parameter is bool ? (bool) parameter : true;
            // The target type is compared exactly, so a binding whose target type is a subclass
            // such as SolidColorBrush matches neither branch and falls through to null.
            if(targetType == typeof(Color))
            {
                switch(earside)
                {
                    case Earside.Left:
                        return SuiteProps.ResourceColor(active ? "LeftEar" : "LeftEarInactive");
                    case Earside.Right:
                        return SuiteProps.ResourceColor(active ? "RightEar" : "RightEarInactive");
                    case Earside.Both:
                        return SuiteProps.ResourceColor(active ? "BothEars" : "BothEarsInactive");
                    // Any Earside value other than Left, Right or Both gets no color.
                    default:
                        return null;
                }
            }

            if(targetType == typeof(Brush))
            {
                switch(earside)
                {
                    case Earside.Left:
                        return SuiteProps.ResourceBrush(active ? "LeftEarBrush" : "LeftEarInactiveBrush");
                    case Earside.Right:
                        return SuiteProps.ResourceBrush(active ? "RightEarBrush" : "RightEarInactiveBrush");
                    case Earside.Both:
                        return SuiteProps.ResourceBrush(active ? "BothEarsBrush" : "BothEarsInactiveBrush");
                    default:
                        return null;
                }
            }

            // Reached for every other target type, for example object or string.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
