/*
 * Maps between a frequency and a linear position on the same MinFrequency..MaxFrequency scale, so
 * each octave takes an equal share of the range.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class FrequencyValueConverter : MarkupExtension, IValueConverter
    {
        public double MinFrequency { get; set; } = 20;
        public double MaxFrequency { get; set; } = 20000;

        public FrequencyValueConverter()
        {
        }

        public FrequencyValueConverter(double minFrequency, double maxFrequency)
        {
            MinFrequency = minFrequency;
            MaxFrequency = maxFrequency;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // maxExp is the number of octaves in the range. With the defaults, 20 to 20000 gives
            // log2(1000), about 9.97.
            var maxExp = System.Math.Log(MaxFrequency / MinFrequency, 2);

            // The ends map to themselves. For example, 640 lies five octaves above 20, so it maps
            // to 20 + 5/9.97 × 19980, about 10040.
            return MinFrequency + System.Math.Log(((double)value) / MinFrequency, 2) / maxExp * (MaxFrequency - MinFrequency);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var maxExp = System.Math.Log(MaxFrequency / MinFrequency, 2);

            // Inverse of Convert: the position's fraction of the range, times maxExp, gives the
            // number of octaves above MinFrequency.
            return MinFrequency * System.Math.Pow(2, (((double)value) - MinFrequency) / (MaxFrequency - MinFrequency) * maxExp);
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
