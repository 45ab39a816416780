/*
 * Maps a signal-type enum value to an icon element for WPF bindings, and can be used directly as a
 * markup extension. Convert builds a new icon on every call, so no visual element is shared
 * between two parents. Unmatched values, other types and null fall back to a ContentControl styled
 * by the application's HelpIcon resource. Conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using Common.Icons;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Modules.BaseModule.Converters
{
    public class RemSignalValueConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For streamlined methods simply return the icon for the enum
            if (value is SignalType || value is HitSignalType)
            {
                // Values of either enum type are matched against the SignalType cases, and a value
                // with no case falls through to the help icon.
                switch ((SignalType)value)
                {
                    case SignalType.Microphone:
                        return new SignalMicIcon();
                    case SignalType.Wave:
                        return new SignalWaveIcon();
                    case SignalType.Cd:
                        return new CdIcon();
                    case SignalType.WhiteNoise:
                        return new SignalWhiteIcon();
                    case SignalType.PinkNoise:
                        return new SignalPinkIcon();
                    case SignalType.BroadBandNoise:
                        return new SignalBryneIcon();
                    case SignalType.AnsiNoise:
                        return new SignalAnsiIcon();
                    // The Ssk noise variants reuse the icons of their plain counterparts, so the
                    // two cannot be told apart by icon alone.
                    case SignalType.WhiteNoiseSsk:
                        return new SignalWhiteIcon();
                    case SignalType.PinkNoiseSsk:
                        return new SignalPinkIcon();
                    case SignalType.BroadBandNoiseSsk:
                        return new SignalBryneIcon();
                    case SignalType.AnsiNoiseSsk:
                        return new SignalAnsiIcon();
                    case SignalType.Chirp:
                        return new SignalChirpeIcon();
                    case SignalType.Icra:
                        return new SignalIcraIcon();
                    case SignalType.Ists:
                        return new SignalIstsIcon();
                    case SignalType.ToneSweep:
                        return new SignalToneSweepIcon();
                    default:
                        // FindResource throws rather than returning null if no HelpIcon resource
                        // can be reached from the application.
                        return new ContentControl { Style = (Style)Application.Current.FindResource("HelpIcon") };
                }
            }
            else
            {
                // Null and values of any other type also get the help icon, so the binding target
                // always receives an element.
                return new ContentControl { Style = (Style)Application.Current.FindResource("HelpIcon") };
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Turning an icon back into a signal type is not supported, so bind this converter one
            // way only.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning this lets XAML use the converter inline as a markup extension without
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
