/*
 * Tests an int binding value against a bit mask given as the parameter and hands the boolean
 * result to BoolConverter, and toggles those mask bits on the way back. Convert stores the bound
 * int in m_target, and ConvertBack works on that stored value, so ConvertBack depends on an
 * earlier Convert on the same instance. BitNotConverter flips the condition passed to
 * BoolConverter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class BitConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;
        private int m_target;

        public BitConverter()
        {
        }

        public BitConverter(bool inversed)
        {
            // An inversed converter passes false as the condition to BoolConverter.Convert;
            // BitNotConverter uses this constructor.
            m_condition = !inversed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!typeof(int).IsAssignableFrom(value.GetType()))
                throw new ArgumentException("BitConverter: Cannot assign " + value.GetType().Name + " to int");

            m_target = (int) value;
            // True when any mask bit is set. For example, value 6 with mask 4 gives 6 & 4 = 4, so
            // true, while mask 1 gives 0, so false.
            var mask = (m_target & GetMask(parameter)) != 0;
            return BoolConverter.Convert(mask, targetType, null, m_condition);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // XOR toggles the masked bits in the value last stored by Convert, and the incoming
            // value is not read. For example, m_target 6 with mask 4 gives 2.
            m_target ^= GetMask(parameter);
            return System.Convert.ChangeType(m_target, targetType, CultureInfo.InvariantCulture);
        }

        private int GetMask(object parameter)
        {
            if (parameter == null)
                throw new ArgumentException("BitConverter: null parameter");

            // Parameters written as text in XAML are parsed with int.Parse, which throws on
            // non-numeric text.
            if (parameter is string parameterString)
                return int.Parse(parameterString);

            if (!typeof(int).IsAssignableFrom(parameter.GetType()))
                throw new ArgumentException("BitConverter: invalid parameter type " + parameter.GetType().Name);
            return (int) parameter;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class BitNotConverter : BitConverter
    {
        public BitNotConverter() : base(true)
        {
        }
    }
}
