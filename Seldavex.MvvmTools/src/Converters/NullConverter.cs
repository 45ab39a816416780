/*
 * Turns a null check into a BoolConverter result. Without NotNullCondition, whether the value is
 * null, compared with m_condition, decides the result. With NotNullCondition set, null converts as
 * m_condition, and non-null values go to BoolConverter with NotNullCondition as their condition.
 * NullNotConverter flips m_condition.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class NullConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public bool? NotNullCondition { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (NotNullCondition == null)
            {
                return BoolConverter.Convert((value == null) == m_condition, targetType, parameter);
            }
            if (value == null)
            {
                return BoolConverter.Convert(m_condition, targetType, parameter);
            }
            return BoolConverter.Convert(value, targetType, parameter, NotNullCondition.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object convertedBack;
            if (NotNullCondition != null)
            {
                convertedBack = BoolConverter.ConvertBack(value, targetType, parameter, NotNullCondition.Value);
            }
            else
            {
                convertedBack = BoolConverter.ConvertBack(value, targetType, parameter);
            }

            if (convertedBack is bool)
            {
                // A bool result converted back becomes null for NullConverter, while
                // NullNotConverter returns the bool itself. Results that are not bools pass
                // through unchanged.
                return !m_condition ? convertedBack : null;
            }
            return convertedBack;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    public class NullNotConverter : NullConverter
    {
        public NullNotConverter()
        {
            m_condition = false;
        }
    }
}
