/*
 * Turns a bound value into a Rect, Size, Point or RectangleGeometry, chosen by the target type, by
 * parsing TrueValue when the value matches a boolean condition and FalseValue otherwise. The base
 * class matches true and the derived class matches false, which swaps the two strings.
 * ProvideValue returns the instance itself, so the converter can be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Parses TrueValue, falling back to a string parameter, or FalseValue into Rect, Size, Point
    /// or a RectangleGeometry. An empty FalseValue gives a zero-sized value.
    /// </summary>
    public class BoolToGeometryConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// The boolean value must equal this for TrueValue to be used. The derived class sets it in
        /// its constructor.
        /// </summary>
        protected bool m_condition = true;
        private static Rect EmptyRect = new Rect(0, 0, 0, 0);
        private static Size EmptySize = new Size(0, 0);
        private static Point EmptyPoint = new Point(0, 0);

        public string TrueValue { get; set; }
        public string FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With the default condition, a true input selects TrueValue.
            var val = BoolConverter.GetBooleanValue(value) == m_condition;
            try
            {
                if (targetType == typeof(Rect))
                {
                    // An empty TrueValue is not null, so the parameter is read only when TrueValue
                    // is unset. With TrueValue "0,0,10,5", a match gives a 10 by 5 Rect at the
                    // origin.
                    return val ? Rect.Parse(TrueValue ?? parameter as string) : !string.IsNullOrEmpty(FalseValue) ? Rect.Parse(FalseValue) : EmptyRect;
                }
                if (targetType == typeof(Size))
                {
                    return val ? Size.Parse(TrueValue ?? parameter as string) : !string.IsNullOrEmpty(FalseValue) ? Size.Parse(FalseValue) : EmptySize;
                }
                if (targetType == typeof(Point))
                {
                    return val ? Point.Parse(TrueValue ?? parameter as string) : !string.IsNullOrEmpty(FalseValue) ? Point.Parse(FalseValue) : EmptyPoint;
                }
                if (targetType == typeof(RectangleGeometry) || targetType == typeof(Geometry))
                {
                    // Both the RectangleGeometry and Geometry targets get a RectangleGeometry
                    // built by the same Rect rules.
                    var rect = val ? Rect.Parse(TrueValue ?? parameter as string) : !string.IsNullOrEmpty(FalseValue) ? Rect.Parse(FalseValue) : EmptyRect;
                    return new RectangleGeometry(rect);
                }
            }
            catch (Exception)
            {
                // ignored
            }
            // A parse failure or any other target type returns the default instance of that target
            // type, or an empty RectangleGeometry for Geometry.
            return targetType == typeof(Geometry) ? new RectangleGeometry(EmptyRect) : Activator.CreateInstance(targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class BoolNotToGeometryConverter : BoolToGeometryConverter
    {
        public BoolNotToGeometryConverter()
        {
            // This inverts the match, so a false input selects TrueValue.
            m_condition = false;
        }
    }
}
