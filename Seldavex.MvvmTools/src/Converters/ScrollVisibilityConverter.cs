/*
 * Maps a boolean binding value to a ScrollBarVisibility. A match with the condition gives
 * VisibleVisibility, by default Auto, and otherwise HiddenVisibility, by default Hidden. A
 * per-binding parameter can override either the condition or the hidden state.
 * ScrollVisibilityNotConverter starts with the condition set to false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Converters;

namespace Seldavex.MvvmTools.Converters
{
    public class ScrollVisibilityConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public ScrollVisibilityConverter()
        {
        }

        public ScrollVisibilityConverter(bool inversed)
        {
            m_condition = !inversed;
        }

        protected bool m_condition = true;

        public ScrollBarVisibility? HiddenVisibility { get; set; }
        public ScrollBarVisibility? VisibleVisibility { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            value = BoolConverter.GetBooleanValue(value);
            if (targetType != typeof(ScrollBarVisibility))
            {
                throw new ArgumentException("Unsupported target type " + targetType.FullName);
            }
            var hiddenVisibility = HiddenVisibility ?? ScrollBarVisibility.Hidden;
            var visibleVisibility = VisibleVisibility ?? ScrollBarVisibility.Auto;
            var cond = m_condition;

            if (parameter != null)
            {
                // A bool parameter replaces the condition outright, so passing false makes a false
                // value show the scrollbar.
                if (parameter is bool falseVal)
                {
                    cond = falseVal;
                }
                else if (parameter is ScrollBarVisibility hidden)
                {
                    // A ScrollBarVisibility parameter replaces only the hidden state, and the
                    // visible state stays as configured.
                    hiddenVisibility = hidden;
                }
                else if (parameter is string parameterString)
                {
                    // String parameters are matched by substring, ignoring case. Text containing
                    // "false" sets the condition to false, and text containing "hid" forces Hidden
                    // even when HiddenVisibility is set.
                    parameterString = parameterString.ToLowerInvariant();
                    if (parameterString.Contains("false"))
                    {
                        cond = false;
                    }
                    if (parameterString.Contains("hid"))
                    {
                        hiddenVisibility = ScrollBarVisibility.Hidden;
                    }
                }
            }

            // For example, true with the default condition gives Auto, while true with the
            // parameter "false" gives Hidden.
            return (bool)value == cond ? visibleVisibility : hiddenVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class ScrollVisibilityNotConverter : ScrollVisibilityConverter
    {
        public ScrollVisibilityNotConverter() : base(true)
        {
        }
    }
}
