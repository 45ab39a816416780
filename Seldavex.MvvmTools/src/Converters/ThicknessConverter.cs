/*
 * Builds a Thickness from a number or from a pair of numbers. A single number goes to the sides
 * picked by a bit mask, taken from ThicknessMask unless the parameter supplies an int or an
 * integer string. Pairs map to the horizontal and vertical sides. Only Thickness targets are
 * served: other targets and unsupported values give null, and null input gives a zero Thickness.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class ThicknessConverter : MarkupExtension, IValueConverter
    {
        [Flags]
        private enum ThicknessMaskType
        {
            Left = 0x1,
            Top = 0x2,
            Right = 0x4,
            Bottom = 0x8,

            /// <summary>
            /// The combined masks are LeftRight, which is 5, and TopBottom, which is 10.
            /// </summary>
            LeftRight = Left + Right,
            TopBottom = Top + Bottom,
        }

        /// <summary>
        /// Bit flags: Left 1, Top 2, Right 4, Bottom 8. For example, 5 sets Left and Right. A
        /// parameter overrides this property for that conversion only.
        /// </summary>
        public int ThicknessMask { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(targetType != typeof(Thickness)) return null;
            if(value == null) return new Thickness();

            int mask = ThicknessMask;
            if(parameter is int parameterMask)
            {
                mask = parameterMask;
            }
            else if(parameter is string parameterString && int.TryParse(parameterString, out parameterMask))
            {
                mask = parameterMask;
            }

            // int, float and double values are widened to double before the mask is applied.
            if(value.GetType() == typeof(int) || value.GetType() == typeof(float) || value.GetType() == typeof(double))
                return GetThickness(System.Convert.ToDouble(value), mask);

            if(value.GetType() == typeof(int?) || value.GetType() == typeof(float?) || value.GetType() == typeof(double?))
                return GetThickness(System.Convert.ToDouble(value), mask);

            // A tuple (h, v) sets Left and Right to h and Top and Bottom to v, ignoring the mask;
            // for example, (4, 2) gives 4,2,4,2.
            if(value is ValueTuple<double, double> doubleTuple)
                return new Thickness(doubleTuple.Item1, doubleTuple.Item2, doubleTuple.Item1, doubleTuple.Item2);

            if(value is ValueTuple<float, float> floatTuple)
                return new Thickness(floatTuple.Item1, floatTuple.Item2, floatTuple.Item1, floatTuple.Item2);

            if(value is ValueTuple<int, int> intTuple)
                return new Thickness(intTuple.Item1, intTuple.Item2, intTuple.Item1, intTuple.Item2);

            return null;
        }

        private Thickness GetThickness(double v, int mask)
        {
            // Mask 0 gives v to all four sides.
            if(mask == 0 || mask == 0x1111)
            {
                return new Thickness(v);
            }

            // Otherwise only the flagged sides get v and the rest stay 0; for example, mask 10
            // with v 3 gives 0,3,0,3.
            var retVal = new Thickness();
            if((mask & (int)ThicknessMaskType.Left) != 0) retVal.Left = v;
            if((mask & (int)ThicknessMaskType.Top) != 0) retVal.Top = v;
            if((mask & (int)ThicknessMaskType.Right) != 0) retVal.Right = v;
            if((mask & (int)ThicknessMaskType.Bottom) != 0) retVal.Bottom = v;
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
