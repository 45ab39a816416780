/*
 * Turns a bound bool into a Stretch value for one-way bindings; ProvideValue returns the converter
 * itself, so it can be written inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// A true bool (false when Inverted) gives the stretch named by the parameter, Uniform without
    /// one; otherwise None.
    /// </summary>
    public class StretchConverter : MarkupExtension, IValueConverter
    {
        public bool Inverted { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With Inverted false, a false value gives None; with Inverted true, a true value
            // does.
            if (BoolConverter.GetBooleanValue(value) == Inverted)
                return Stretch.None;
            if (parameter is Stretch stretch)
                return stretch;
            // Text is parsed ignoring case, so "uniformtofill" gives UniformToFill; text naming no
            // member makes Enum.Parse throw.
            return parameter == null ? Stretch.Uniform : Enum.Parse(typeof(Stretch), parameter.ToString(), true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
