using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Seldavex.MvvmTools.Converters
{
    /// <summary>
    /// Converter d'énumération en booléen inversé
    /// </summary>
    public class EnumBoolNotConverter : EnumBoolConverter
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public EnumBoolNotConverter()
        {
            // Setting the inherited flag to false inverts every result of the base enum converter,
            // for both Convert and ConvertBack when the base uses it.
            m_condition = false;
        }
    }

    /// <summary>
    /// Converter d'énumération en booléen inversé
    /// </summary>
    public class InvertedEnumBoolConverter : EnumBoolNotConverter
    {

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public InvertedEnumBoolConverter()
        {
        }
    }

    /// <summary>
    /// Converter du nombre vers le signe inverse
    /// </summary>
    public class FlipValueConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Retourne -1 si la valeur est égale au paramètre, 1 sinon
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="culture">Informations de localisation (non utilisé)</param>
        /// <returns>La valeur convertie</returns>
        public Object Convert(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Equals needs the same boxed type: an int value compared with a string parameter "1"
            // is never equal, so the result is 1.
            return (value != null && value.Equals(parameter)) ? -1 : 1;
        }

        /// <summary>
        /// Convertit en arrière (non supporté)
        /// </summary>
        /// <param name="value">Valeur à convertir</param>
        /// <param name="targetType">Type cible</param>
        /// <param name="parameter">Paramètre</param>
        /// <param name="culture">Informations de localisation (non utilisé)</param>
        /// <returns></returns>
        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reading back is not supported, so this converter can only be used in one-way
            // bindings.
            throw new NotSupportedException();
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
}
