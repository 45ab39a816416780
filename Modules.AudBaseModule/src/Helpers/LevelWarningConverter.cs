/*
 * Turns a level reading, a flag, or a set of them into warning styling for WPF bindings. A single
 * value, or a list of values, is reduced to one warning flag. That flag is then mapped to a
 * visibility, brush, color, effect or font weight, chosen by the binding's target type. The
 * threshold is one static value shared by every instance, and the normal colors come from suite
 * resources read once when the type is first used.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Common.SuiteTools;

namespace Modules.AudBaseModule.Helpers
{
    internal class LevelWarningConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Shared threshold for numeric inputs, so changing it affects every converter instance on
        /// its next conversion. For example, with the default 100 a reading of 99.5 gives no
        /// warning and 100 gives a warning.
        /// </summary>
        public static double WarningLevel { get; set; } = 100;
        private static readonly Color m_normalColor = SuiteProps.ResourceColor("Foreground");
        private static readonly Color m_warningColor = Color.FromRgb(192, 0, 0);
        private static readonly Brush m_normalBrush = SuiteProps.ResourceBrush("ForegroundBrush");
        private static readonly Brush m_warningBrush = new SolidColorBrush(m_warningColor);
        private static readonly Effect m_warningEffect = new System.Windows.Media.Effects.DropShadowEffect
        {
            Color = m_warningColor,
            Opacity = 0.2,
            BlurRadius = 5.0,
            ShadowDepth = 0,
            RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(GetWarning(value), targetType, parameter);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return Convert(false, targetType);
            }
            // The flags are OR-ed: the first value that counts as a warning returns at once, so an
            // empty array, like a null one, yields the normal styling.
            foreach (object value in values)
            {
                if (GetWarning(value))
                {
                    return Convert(true, targetType, parameter);
                }
            }
            return Convert(false, targetType, parameter);
        }

        private bool GetWarning(object value)
        {
            if (value is bool bValue)
            {
                return bValue;
            }
            else if (value is double dValue)
            {
                return dValue >= WarningLevel;
            }
            else if (value is int iValue)
            {
                return iValue >= WarningLevel;
            }
            // Any other type, including null, float or a string, never counts as a warning.
            return false;
        }

        private object Convert(bool warning, Type targetType, object parameter = null)
        {
            if (targetType == typeof(Visibility))
            {
                return warning ? Visibility.Visible : Visibility.Collapsed;
            }
            if (targetType == typeof(Brush))
            {
                return warning ? m_warningBrush : m_normalBrush;
            }
            if (targetType == typeof(Color))
            {
                return warning ? m_warningColor : m_normalColor;
            }
            if (targetType == typeof(Effect))
            {
                // Without a warning this returns null, so the element carries no effect at all.
                return warning ? m_warningEffect : null;
            }
            if (targetType == typeof(FontWeight))
            {
                return warning ? FontWeights.Bold : FontWeights.Normal;
            }
            // Target types not listed here throw, so the converter can only be bound to these five
            // property types.
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
