/*
 * Picks a result from the converter parameter according to the value read as a boolean through
 * BoolConverter.GetBooleanValue. When m_condition is false, that reading is inverted first. The
 * Not subclass passes true to the constructor. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class SharedGroupConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public SharedGroupConverter()
        {
        }

        public SharedGroupConverter(bool inversed)
        {
            // Passing true for inversed stores m_condition as false.
            m_condition = !inversed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = BoolConverter.GetBooleanValue(value);

            if(!m_condition) boolValue = !boolValue;

            if(parameter is string stringParameter)
            {
                // The parameter is split on a comma or semicolon. "A;B" gives "A" for true and "B"
                // for false, and extra parts are ignored; a single part "A" gives "A" or null.
                var stringArray = stringParameter.Split(new[] { ',', ';', });
                if(stringArray.Length > 1)
                {
                    return boolValue ? stringArray[0].Trim() : stringArray[1].Trim();
                }
                else
                {
                    return boolValue ? stringParameter.Trim() : null;
                }
            }
            else
            {
                // A parameter that is not a string is returned as it is for true, and null for
                // false.
                return boolValue ? parameter : null;
            }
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

    public class SharedGroupNotConverter : SharedGroupConverter
    {
        public SharedGroupNotConverter() : base(true)
        {
        }
    }
}
