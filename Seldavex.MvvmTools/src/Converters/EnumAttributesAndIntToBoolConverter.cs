using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Attribut de liaison avec un parent contenant une liste d'énumeration
    /// </summary>
    public class ParentEnumAttribute : Attribute
    {
        /// <summary>
        /// Constructeur avec initialisation
        /// </summary>
        /// <param name="parentEnum"></param>
        public ParentEnumAttribute(Type parentEnum)
        {
            // The type is stored as given; a null or a non-enum type is not rejected here.
            ParentEnum = parentEnum;
        }
        /// <summary>
        /// Valeur du champ parent
        /// </summary>
        public Type ParentEnum { get; set; }
    }

    /// <summary>
    /// Attribut donnant le nom d'une énumeration
    /// </summary>
    public class EnumNameAttribute : Attribute
    {
        /// <summary>
        /// Constructeur avec initialisation
        /// </summary>
        /// <param name="name"></param>
        public EnumNameAttribute(string name)
        {
            Name = name;
        }
        /// <summary>
        /// Valeur du nom d'énumeration
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Attribut donnant le nom de localization
    /// </summary>
    public class LocalizationNamespaceAttribute : Attribute
    {
        /// <summary>
        /// Constructeur avec initialisation
        /// </summary>
        /// <param name="name"></param>
        public LocalizationNamespaceAttribute(string name)
        {
            Namespace = name;
        }
        /// <summary>
        /// Valeur du nom d'énumeration
        /// </summary>
        public string Namespace { get; set; }
    }

    /// <summary>
    /// Extension pour la fonte des polices en double au lieu d'un double
    /// </summary>
    public class FontSizeExtension: MarkupExtension
    {
        /// <summary>
        /// Taille de la police
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof (FontSizeConverter))]
        public double Size { get; set; }
        /// <summary>
        /// Fournit la valeur de l'extention pour la liaison
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The value is returned as a plain double, so it can be used where a double is
            // expected, not just for FontSize.
            return Size;
        }
    }
    /// <summary>
    /// Converter d'entier en booléen
    /// </summary>
    public partial class IntToBoolConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Convertit un entier en booléen
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="culture">Informations de localisation (non utilisé)</param>
        /// <returns>La valeur convertie</returns>
        public object Convert(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a boxed int, including null and long, is treated as 0.
            int ivalue = value is int ? (int)value : 0;
            if ((targetType == typeof(bool)) || (targetType == typeof(bool?))) // Conversion en booléen
            {
                int param = GetParam(parameter, true);
                return (ivalue ==param);
            }
            // Only bool targets are supported; any other target type throws.
            throw new ArgumentException();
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
            // A null or non-bool value reads back as false.
            bool bvalue = value is bool && ((bool)value);
            bool converted = bvalue;
            if (parameter != null)
            {
                // With a parameter, the result comes from GetParam and the 1 or 0 fallback below
                // is skipped.
                return GetParam(parameter, converted);
            }
            // Without a parameter, true maps to 1 and false maps to 0.
            return converted?1:0;
        }

        /// <summary>
        /// Execution de l'extention
        /// </summary>
        /// <param name="serviceProvider">Service Provider (non utilisé)</param>
        /// <returns>Injecte l'instance de la classe lors de la construction de l'objet parent</returns>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    /// <summary>
    /// Converter d'entier en booléen
    /// </summary>
    public class IntToBoolValueConverter : IntToBoolConverter
    {
    }
}
