/*
 * Turns a boolean reading of the value into text styling: a TextDecorationCollection or a
 * FontCapitals value, chosen by the converter parameter. When the reading does not match
 * m_condition, or the target is neither of these types, the result is the default of the target
 * type (null for reference types). The Not subclass sets m_condition false to invert the test.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class TextDecorationsConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public TextDecorationsConverter()
        { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolValue = BoolConverter.GetBooleanValue(value) == m_condition;

            if(!boolValue) return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;

            if(targetType == typeof(TextDecorationCollection))
            {
                TextDecorationCollection collection = new TextDecorationCollection();

                if(parameter != null)
                {
                    // A collection parameter is returned as given. A string is matched on
                    // lower-case substrings, so "Underline, Strike" adds strikethrough and
                    // underline. Any other parameter type gives an empty collection.
                    if(parameter is TextDecorationCollection textDecorationCollection) collection = textDecorationCollection;
                    else if(parameter is string parameterString)
                    {
                        parameterString = parameterString.ToLowerInvariant();

                        if(parameterString.Contains("strike")) collection.Add(TextDecorations.Strikethrough);
                        if(parameterString.Contains("under")) collection.Add(TextDecorations.Underline);
                        if(parameterString.Contains("over")) collection.Add(TextDecorations.OverLine);
                        if(parameterString.Contains("base")) collection.Add(TextDecorations.Baseline);
                    }
                }
                else
                {
                    // With no parameter, underline is the only decoration.
                    collection.Add(TextDecorations.Underline);
                }

                return collection;
            }
            else if(targetType == typeof(FontCapitals))
            {
                // Without a string parameter the capitals stay Normal, even when the condition
                // holds.
                if(!(parameter is string parameterString)) return FontCapitals.Normal;
                parameterString = parameterString.ToLowerInvariant();
                // Longer keys are tested first because "allsmallcaps" contains "smallcaps" and
                // "allpetite" contains "petite". The first hit wins, so "AllSmallCaps" gives
                // AllSmallCaps, not SmallCaps.
                if(parameterString.Contains("allsmallcaps")) return FontCapitals.AllSmallCaps;
                if(parameterString.Contains("smallcaps")) return FontCapitals.SmallCaps;
                if(parameterString.Contains("allpetite")) return FontCapitals.AllPetiteCaps;
                if(parameterString.Contains("petite")) return FontCapitals.PetiteCaps;
                if(parameterString.Contains("unicase")) return FontCapitals.Unicase;
                if(parameterString.Contains("titling")) return FontCapitals.Titling;

                return FontCapitals.Normal;
            }
            else
            {
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class TextDecorationsNotConverter : TextDecorationsConverter
    {
        public TextDecorationsNotConverter()
        {
            m_condition = false;
        }
    }
}
