/*
 * Maps values between a linear scale and a curved scale over Min..Max. ToExp applies x0 +
 * a·e^(b·x) to normalized values, so the midpoint of the range becomes Center, and ToLog is its
 * inverse, mapping Center back to the midpoint. ExpScaleConverter swaps which of the two Convert
 * and ConvertBack use.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class LogScaleConverter : MarkupExtension, IValueConverter
    {
        public double Min { get; set; } = 0;
        public double Max { get; set; } = 1;
        public double Center { get; set; } = 0.15;
        protected bool m_exp = false;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return m_exp ? ToExp((double)value, Center, Min, Max) : ToLog((double)value, Center, Min, Max);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return m_exp ? ToLog((double)value, Center, Min, Max) : ToExp((double)value, Center, Min, Max);
        }

        private double ToLog(double value, double center, double min, double max)
        {
            value = Normalize(value, min, max);
            center = Normalize(center, min, max);
            // These constants make the curve pass through (0,0), (0.5,center) and (1,1) in
            // normalized units. With center 0.15, a = 0.0225/0.7 ≈ 0.032 and b = 2·ln(0.85/0.15) ≈
            // 3.47.
            var x0 = -(center * center) / (-2 * center + 1);
            var a = (center * center) / (-2 * center + 1);
            // Center must lie strictly inside Min..Max and not at its midpoint, because a
            // normalized center of 0.5 makes -2c+1 zero.
            var b = 2 * System.Math.Log((1 - center) / center);
            // With the defaults, an input of 0.15 normalizes to 0.15 and comes out as 0.5.
            return Denormalize(System.Math.Log((value - x0) / a) / b, min, max);
        }

        private double ToExp(double value, double center, double min, double max)
        {
            value = Normalize(value, min, max);
            center = Normalize(center, min, max);

            var x0 = -(center * center) / (-2 * center + 1);
            var a = (center * center) / (-2 * center + 1);
            var b = 2 * System.Math.Log((1 - center) / center);
            // The result is clamped to Min..Max, while ToLog returns its result without clamping.
            return Adjust(Denormalize(x0 + a * System.Math.Exp(b * value), min, max), min, max);
        }

        private double Cvt(object value)
        {
            if (!(value is string sValue))
            {
                return (double)value;
            }
            return System.Convert.ToDouble(sValue);
        }

        private double Normalize(double value, double min, double max)
        {
            return (value - min) / (max - min);
        }

        private double Denormalize(double value, double min, double max)
        {
            return value * (max - min) + min;
        }

        private double Adjust(double v, double min, double max)
        {
            return System.Math.Min(max, System.Math.Max(v, min));
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class ExpScaleConverter : LogScaleConverter
    {
        public ExpScaleConverter()
        {
            m_exp = true;
        }
    }
}
