/*
 * Builds a GridLength from one or more boolean binding values, with the sizes for true and false
 * given in the parameter as "size,elseSize". A size is Auto (any text starting with A), "n*", "*"
 * or a pixel number. A false result with no else size gives zero pixels. The multi-value form
 * requires every value to match m_condition. A parameter like "expr;sizes" instead evaluates expr
 * through an ExpressionConverter created on first use. GridLengthNotConverter flips the condition.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class GridLengthConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private ExpressionConverter m_expressionConverter;
        protected bool m_condition = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Other target types get the value back unchanged here, while the multi-value form
            // returns UnsetValue.
            if (targetType != typeof(GridLength))
                return value;

            return Convert((bool) BoolConverter.GetBooleanValue(value) == m_condition, parameter);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(GridLength))
                return DependencyProperty.UnsetValue;
            bool? combinedValue = null;
            // Support for ;-delimited expressions which allow more complicated conditions
            if (parameter is string parameterString)
            {
                // Only a parameter containing ';' takes the expression path: args[0] goes to the
                // ExpressionConverter and args[1] becomes the size parameter.
                string[] args = parameterString.Split(new[] {';'});
                if (args.Length > 1)
                {
                    parameter = args[1];
                    m_expressionConverter = m_expressionConverter ?? new ExpressionConverter(); 
                    combinedValue = (bool) m_expressionConverter.Convert(values, typeof(bool), args[0], culture) == m_condition;
                }
            }

            // Without an expression, every value must match the condition, so an empty values
            // array counts as true.
            bool and = combinedValue ?? values.All(v => (bool) BoolConverter.GetBooleanValue(v) == m_condition);
            return Convert(and, parameter);
        }

        private GridLength Convert(bool bValue, object parameter)
        {
            string value = null, elseValue = null;
            if (parameter is string str)
            {
                string[] items = str.Split(',');
                if (!string.IsNullOrEmpty(items[0]))
                    value = items[0];
                if (items.Length > 1 && !string.IsNullOrEmpty(items[1]))
                    elseValue = items[1];
            }
            if (bValue)
                return Parse(value);

            // A missing true size parses as Auto. With the parameter "*", true gives one star and
            // false gives zero pixels.
            return !string.IsNullOrEmpty(elseValue) ? Parse(elseValue) : new GridLength(0, GridUnitType.Pixel);
        }

        private GridLength Parse(string size)
        {
            if (string.IsNullOrEmpty(size) || Char.ToUpper(size[0]) == 'A')
                return GridLength.Auto;
            if (size.EndsWith("*"))
            {
                // Every '*' is removed, so "2*" gives 2 stars and a bare "*" gives 1. double.Parse
                // uses the current culture.
                var value = size.Replace("*", "");
                return new GridLength(string.IsNullOrEmpty(value) ? 1 : double.Parse(value), GridUnitType.Star);
            }
            return new GridLength(double.Parse(size), GridUnitType.Pixel);
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class GridLengthNotConverter : GridLengthConverter
    {
        public GridLengthNotConverter()
        {
            m_condition = false;
        }
    }
}
