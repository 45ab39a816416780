/*
 * Colors a speech score for display in a WPF binding. Scores below one half get a half-transparent
 * orange brush and all others a half-transparent green one, so 0.49 is orange and 0.5 is green.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Modules.AudBaseModule.Helpers
{
    internal class SpeechScoreToBrushValueConverter : MarkupExtension, IValueConverter
    {
        private readonly Brush m_heardBrush = new SolidColorBrush(Colors.Green) { Opacity = 0.5 };
        private readonly Brush m_notHeardBrush = new SolidColorBrush(Colors.Orange) { Opacity = 0.5 };

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed double, including an int or null, returns UnsetValue so
            // the binding uses its fallback.
            if (!(value is double level))
            {
                return DependencyProperty.UnsetValue;
            }
            else if (level < 0.5)
            {
                return m_notHeardBrush;
            }
            return m_heardBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
