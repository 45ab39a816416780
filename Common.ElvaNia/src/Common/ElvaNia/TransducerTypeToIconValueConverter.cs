/*
 * Turns an ITransducer into an icon element chosen by its transducer type, and for the Insert type
 * also by its subtype. It is its own XAML markup extension. A value that is not a transducer, or a
 * None type, yields UnsetValue so the binding falls back to its FallbackValue or default. A type
 * missing from the switch throws, and so does converting back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Common.Icons.TransducerOverlays;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Common.ElvaNia
{
    public class TransducerTypeToIconValueConverter : MarkupExtension, IValueConverter
    {
        #region Converter

        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every call builds a new icon instance, so no icon element is shared between two
            // bound targets.
            var transducer = value as ITransducer;
            if(transducer == null)
                return DependencyProperty.UnsetValue;

            switch(transducer.Type)
            {
                case TransducerType.Insert:
                    // Insert with the Inserts subtype shows the Inserts icon; every other Insert
                    // subtype shows Headset.
                    if(transducer.SubType == TransducerSubType.Inserts)
                        return new Inserts();
                    return new Headset();
                case TransducerType.BC:
                    return new Bone();
                case TransducerType.FF:
                    return new Speaker();
                case TransducerType.None:
                    return DependencyProperty.UnsetValue;
                default:
                    // Any TransducerType value not handled above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        #endregion
    }
}
