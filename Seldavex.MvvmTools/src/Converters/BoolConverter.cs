using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Converter de Bool en type demandé
    /// </summary>
    public class BoolConverter : MarkupExtension, IValueConverter
    {
        protected bool m_condition = true;
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public BoolConverter()
        {
        }

        /// <summary>
        /// Construction d'un converter 
        /// </summary>
        public BoolConverter(bool inversed)
        {
            // The condition is stored as the opposite of the inversion flag, so a false condition
            // means inverted output.
            m_condition = !inversed;
        }

        /// <summary>
        /// Visibilité si convertit en Visibility et condition vaut faux
        /// </summary>
        public Visibility? HiddenVisibility { get; set; } = null;
        /// <summary>
        /// Convertit un booléen en le type demandé
        /// </summary>
        /// <param name="bValue">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="condition">Condition</param>
        /// <param name="hiddenVisibility">Visibilité si condition vaut falux</param>
        /// <returns></returns>
        static public object Convert(bool bValue, Type targetType, object parameter = null, bool condition = true, Visibility? hiddenVisibility = null)
        {
            bool parameterValue = true;
            string paramString = null;
            if (parameter != null)
            {
                if (parameter is bool)
                    parameterValue = (bool)parameter;
                else
                    if (parameter is string)
                {
                    paramString = ((string)parameter).ToLowerInvariant();
                    // Any string holding "false" in any case turns the parameter to false, so
                    // "HiddenFalse" inverts the result just as "false" does.
                    parameterValue = !paramString.Contains("false");
                };
            }

            // The inverted converters pass condition false, which flips the expected state on top
            // of the parameter: parameter "false" with condition false expects true again.
            if (!condition) // Si pas condition
                parameterValue = !parameterValue; // Alors on inverse le paramètre

            // The result is true when the value matches the expected state: with parameter "false"
            // and condition true, a false input gives true.
            bValue = (bValue == parameterValue); // On calcule la vraie valeur pour la conversion

            if ((targetType == typeof(bool)) || (targetType == typeof(bool?))) // Conversion en booléen
                return bValue;
            else
            if ((targetType == typeof(Visibility)) || (targetType == typeof(Visibility?))) // Conversion en Visibility
            {
                // HiddenVisibility wins over the parameter; without it, a parameter holding "hid"
                // gives Hidden, and anything else gives Collapsed, so the element keeps no layout
                // space.
                return bValue ? Visibility.Visible : (hiddenVisibility ?? (((paramString != null) && paramString.Contains("hid")) ? Visibility.Hidden : Visibility.Collapsed));
            }
            else
            if ((targetType == typeof(FontWeight)) || (targetType == typeof(FontWeight?))) // Conversion en FontWeight
            {
                return bValue ? FontWeights.Bold : FontWeights.Normal;
            }
            else
            if ((targetType == typeof(int)) || (targetType == typeof(int?))) // Conversion en int
            {
                return bValue == true ? 1 : 0;
            }
            else
            if ((targetType == typeof(double)) || (targetType == typeof(double?))) // Conversion en double
            {
                return bValue ? 1.0 : 0.0;
            }
            else
            if ((targetType == typeof(float)) || (targetType == typeof(float?))) // Conversion en float
            {
                return bValue ? 1.0f : 0.0f;
            }
            else
            if ((targetType == typeof(GridLength)) || (targetType == typeof(GridLength?))) // Conversion en GridLength
            {
                // True gives a star row or column that shares the remaining space, while false
                // gives zero pixels so it takes no room.
                return bValue ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0, GridUnitType.Pixel);
            }
            else
            if ((targetType == typeof(Thickness)) || (targetType == typeof(Thickness?))) // Conversion en Thickness
            {
                return new Thickness(bValue == true ? 1 : 0);
            }

            else
            if (targetType == typeof(object)) // conversion en objet
            {
                return bValue;
            }

            // Any target type not listed above, such as string, throws instead of returning a
            // default.
            throw new ArgumentException("BoolConverter: Unsupported target type " + targetType.FullName);
        }

        /// <summary>
        /// Retourne la valeur booléenne d'une valeur en fonction d'un paramètre
        /// </summary>
        /// <param name="value"></param>
        /// <param name="parameter"></param>
        static public bool GetBooleanValue(Object value, object parameter = null)
        {
            bool result;
            if (value == null)
                result = false;
            else
            if (value is bool)
                result = (bool)value;
            else
            if (value is int || value is short || value is byte || value is ushort || value is uint)
                result = System.Convert.ToInt64(value) != 0;
            else
            if (value is long || value is ulong)
                result = System.Convert.ToDecimal(value) != decimal.Zero;
            else
            if (value is double || value is float)
                result = System.Convert.ToDouble(value) != 0.0;
            else
            if (value is decimal)
                result = (decimal)value != decimal.Zero;
            else
            if (Nullable.GetUnderlyingType(value.GetType()) != null)
            {
                // Nullable values reach here only as their boxed underlying value, so this branch
                // is never taken for them; when it is, Compare is invoked on an object array
                // rather than on parameters.
                object compared = typeof(Nullable).GetMethod("Compare").MakeGenericMethod(new Type[] { value.GetType() }).Invoke(new object[] { value, 0 }, null);
                result = (compared is int) && ((int)compared != 0);
            }
            else
            if (value.GetType() == typeof(string))
                result = !string.IsNullOrEmpty((string)value);
            else
            if (value.GetType().IsEnum)
                result = (parameter != null) ? Equals(parameter, value) : Equals(value, Activator.CreateInstance(value.GetType()));
            else
                result = value != null;

            return result;
        }

        /// <summary>
        /// Convertit un booléen en le type demandé
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="condition">Condition</param>
        /// <param name="hiddenVisibility">Visibilité si condition vaut falux</param>
        /// <returns></returns>
        static public object Convert(Object value, Type targetType, object parameter = null, bool condition = true, Visibility? hiddenVisibility = null)
        {
            // The parameter is used twice: once to pick the enum value to match, and again as the
            // expected state in the boolean conversion.
            return Convert(
                GetBooleanValue(value, parameter),
                targetType,
                parameter,
                condition,
                hiddenVisibility);
        }

        /// <summary>
        /// Convertit en arrière
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="condition">Condition</param>
        /// <returns></returns>
        static public object ConvertBack(Object value, Type targetType, object parameter = null, bool condition = true)
        {
            // Parameter handling has to match Convert so that reading back undoes the same
            // inversion.
            if (value != null)
            {
                bool parameterValue = true;
                if (parameter != null)
                {
                    if (parameter is bool)
                        parameterValue = (bool)parameter;
                    else
                        if (parameter is string)
                        parameterValue = !((string)parameter).ToLowerInvariant().Contains("false");
                }

                if (!condition) // Si pas condition
                    parameterValue = !parameterValue; // Alors on inverse le paramètre

                if (value is Visibility)
                {
                    // Hidden and Collapsed both read back as false, so a round trip cannot tell
                    // which was used.
                    return (((Visibility)value) == Visibility.Visible) == parameterValue;
                }
                else
                if (value is string)
                {
                    // Only the exact text "True" counts as true; "true" in lower case compares as
                    // false.
                    return (((string)value) == true.ToString()) == parameterValue;
                }
                else
                if (value is int)
                {
                    return (((int)value) != 0) == parameterValue;
                }
                else
                if (value is decimal)
                {
                    return (((decimal)value) != 0) == parameterValue;
                }
                else
                if (value is double)
                {
                    return ((double)value != 0.0) == parameterValue;
                }
                else
                if (value is float)
                {
                    return ((float)value != 0.0) == parameterValue;
                }
                else
                if (value is bool)
                {
                    return ((bool)value) == parameterValue;
                }
            }

            // Values that are null or of an unlisted type fall back to the target's default, which
            // is false for bool and null for reference types.
            return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
        }

        /// <summary>
        /// Convertit un booléen en le type demandé
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="culture">Informations de localisation (non utilisé)</param>
        /// <returns>La valeur convertie</returns>
        public object Convert(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The instance converter adds its own inversion flag and HiddenVisibility to the
            // static logic.
            return Convert(value, targetType, parameter, m_condition, HiddenVisibility);
        }

        /// <summary>
        /// Convertit en arrière
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="culture">Informations de localisation (non utilisé)</param>
        /// <returns></returns>
        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBack(value, targetType, parameter, m_condition);
        }
        /// <summary>
        /// Execution de l'extention
        /// </summary>
        /// <param name="serviceProvider">Service Provider (non utilisé)</param>
        /// <returns>Injecte l'instance de la classe lors de la construction de l'objet parent</returns>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance lets XAML use the converter inline as a markup extension
            // without declaring a resource.
            return this;
        }
    }
    /// <summary>
    /// Converter de Bool en type demandé
    /// </summary>
    public class BoolValueConverter : BoolConverter
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public BoolValueConverter()
        {
        }
    }

    /// <summary>
    /// Converter de Bool en type demandé
    /// </summary>
    public class BoolNotConverter : BoolConverter
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public BoolNotConverter() : base(true)
        {
        }
    }
}
