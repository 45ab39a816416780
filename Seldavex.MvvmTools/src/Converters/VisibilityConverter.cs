/*
 * Converts a boolean reading of the value into a Visibility or a GridLength, showing the element
 * when the reading equals the condition. Setting m_condition false, through the inverted
 * constructor or the Not subclass, flips that test. The converter parameter can adjust the result
 * for each binding, and ConvertBack maps a Visibility back to a bool under the same parameter
 * rules. Any other target type throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    public class VisibilityConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;

        public VisibilityConverter()
        {
        }

        public VisibilityConverter(bool inversed)
        {
            m_condition = !inversed;
        }

        /// <summary>
        /// This is the Visibility used when the reading does not match; when it is null, Collapsed
        /// is used.
        /// </summary>
        public virtual Visibility? HiddenVisibility { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            value = BoolConverter.GetBooleanValue(value);

            if(targetType == typeof(GridLength))
            {
                // For a grid row or column, a match gives 1 star unless the parameter overrides
                // it; a non-match always gives a length of zero pixels.
                double gridValue = (bool)value == m_condition ? 1.0 : 0;
                var gridUnitType = GridUnitType.Star;

                if(parameter is double gridParameterDouble)
                {
                    gridValue = gridParameterDouble;
                }
                else if(parameter is GridUnitType gridUnitTypeParameter)
                {
                    gridUnitType = gridUnitTypeParameter;
                }
                else if(parameter is string parameterString)
                {
                    // "Auto" gives Auto sizing. Other strings drop "*" and are parsed, so "2*"
                    // gives 2 star and "100" gives 100 star, while text that cannot be parsed
                    // gives 0.
                    if(parameterString.ToLowerInvariant().Contains("auto")) { gridUnitType = GridUnitType.Auto; gridValue = 0; }
                    else
                    {
                        parameterString = parameterString.Replace("*", "");
                        double.TryParse(parameterString, out gridValue);
                    }
                }

                return ((bool)value == m_condition) ? new GridLength(gridValue, gridUnitType) : new GridLength(0);
            }

            if(targetType != typeof(Visibility)) throw new ArgumentException("Unsupported target type " + targetType.FullName);

            Visibility hidden = HiddenVisibility ?? Visibility.Collapsed;
            var condition = m_condition;

            if(parameter != null)
            {
                // A bool parameter replaces the condition. A string can only set the condition to
                // false ("false") and switch the non-match result to Hidden ("hid"); for example,
                // "false,hidden" turns true into Hidden.
                if(parameter is bool boolCondition) condition = boolCondition;
                else if(parameter is Visibility visibilityHidden) hidden = visibilityHidden;
                else if(parameter is string parameterString)
                {
                    parameterString = parameterString.ToLowerInvariant();
                    if(parameterString.Contains("false")) condition = false;
                    if(parameterString.Contains("hid")) hidden = Visibility.Hidden;
                }
            }

            return ((bool)value == condition) ? Visibility.Visible : hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || value.GetType() != typeof(Visibility))
                return DependencyProperty.UnsetValue;

            var condition = m_condition;
            // The Visibility that counts as shown defaults to Visible. A parameter containing
            // "collapse" or "hid" changes it, and "hid" wins when both appear.
            var visibility = Visibility.Visible;

            if(parameter != null)
            {
                if(parameter is bool boolCondition) condition = boolCondition;
                else if(parameter is Visibility visibilityHidden) visibility = visibilityHidden;
                else if(parameter is string parameterString)
                {
                    parameterString = parameterString.ToLowerInvariant();
                    if(parameterString.Contains("false")) condition = false;
                    if(parameterString.Contains("collapse")) visibility = Visibility.Collapsed;
                    if(parameterString.Contains("hid")) visibility = Visibility.Hidden;
                }
            }

            var valueType = value.GetType();
            if(valueType == typeof(Visibility))
                return condition == ((Visibility)value == visibility);

            return DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class VisibilityNotConverter : VisibilityConverter
    {
        public VisibilityNotConverter() : base(true)
        {
        }
    }
}
