using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extensions for Earside enum
    /// </summary>
    public static class EarsideExtensions
    {
        /// <summary>
        /// Returns index (0-2) representation for the given Earside enum value, -1 for undefined
        /// </summary>
        /// <param name="earside">Earside enum</param>
        /// <returns>Integer index of the given earside. Left ear is 0, right ear is 1, and both ears is 2</returns>
        public static int Index(this Earside earside)
        {
            // Same, Opposite and Undefined all give -1.
            switch (earside)
            {
                case Earside.Left:
                    return 0;
                case Earside.Right:
                    return 1;
                case Earside.Both:
                    return 2;
            }

            return -1;
        }

        /// <summary>
        /// Returns Earside enum representation for the given index
        /// </summary>
        /// <param name="index">Earside index (left - 0, right - 1, both - 2, otherwise - undefined)</param>
        /// <returns>Earside enum value</returns>
        public static Earside ToEarside(this int index)
        {
            switch (index)
            {
                case 0:
                    return Earside.Left;
                case 1:
                    return Earside.Right;
                case 2:
                    return Earside.Both;
                default:
                    return Earside.Undefined;
            }
        }

        /// <summary>
        /// Returns if the earside object includes the given earside.
        /// For example, if the current earside is both, then the method returns true for any given earside value
        /// </summary>
        /// <param name="earside">The earside instance</param>
        /// <param name="earsideToCheckFor">The earside to check for</param>
        /// <returns>True, if the earside object includes the given earside</returns>
        public static bool Includes(this Earside earside, Earside earsideToCheckFor) =>
            earside == Earside.Both || earside == earsideToCheckFor;

        /// <summary>
        /// Returns if the earside object includes the given side.
        /// For example, if the current earside is both, then the method returns true for any given side.
        /// </summary>
        /// <param name="earside">The earside instance</param>
        /// <param name="sideToCheckFor">The side index to check for</param>
        /// <returns>True, if the earside object includes the given side</returns>
        public static bool Includes(this Earside earside, int sideToCheckFor) =>
            earside == Earside.Both || earside.Index() == sideToCheckFor;

        /// <summary>
        /// Returns if the earside object includes the given earside, or if either of them is undefined.
        /// For example, if the current earside is both, then the method returns true for any given earside value
        /// </summary>
        /// <param name="earside">The earside instance</param>
        /// <param name="earsideToCheckFor">The earside to check for</param>
        /// <returns>True, if the earside object includes the given earside or either of them is undefined</returns>
        public static bool IncludesOrUndefined(this Earside earside, Earside earsideToCheckFor) =>
            earside.Includes(earsideToCheckFor) || earside == Earside.Undefined || earsideToCheckFor == Earside.Undefined;

        /// <summary>
        /// Creates new Earside value by including the given earside value added earside.
        /// </summary>
        /// <param name="earside">Current earside</param>
        /// <param name="addEarside">Earside to add</param>
        /// <returns>New Earside</returns>
        public static Earside Intersect(this Earside earside, Earside addEarside)
        {
            // Shifting by one turns Left, Right and Both into 1, 2 and 3, which then act as bits.
            // For example, Left with Right gives (1|2)-1 = 2, which is Both. The cast back assumes
            // Earside's underlying numbers are 0, 1 and 2. An Undefined operand adds 0, so it is
            // ignored, and two Undefined values give -1.
            var newValue = ((earside.Index() + 1) | (addEarside.Index() + 1)) - 1;
            return (Earside) newValue;
        }

        /// <summary>
        /// Creates new Earside value by excluding the earside.
        /// </summary>
        /// <param name="earside">Current earside</param>
        /// <param name="excludeEarside">Earside to exclude</param>
        /// <returns>New Earside</returns>
        public static Earside Exclude(this Earside earside, Earside excludeEarside)
        {
            // Both minus Left is (3 & ~1)-1 = 1, which is Right. Excluding a side from itself
            // gives -1, cast directly to Earside, and excluding Undefined changes nothing.
            return (Earside) (((earside.Index() + 1) & ~(excludeEarside.Index() + 1)) - 1);
        }

        /// <summary>
        /// Creates new Earside value by change it with the new Earside.
        /// </summary>
        /// <param name="earside">The earside instance</param>
        /// <param name="earside2">The earside to change or moditify it</param>
        /// <param name="intersect"> If true intersect is occur, otherwise the earside are exclude.</param>
        /// <returns></returns>
        public static Earside Change(this Earside earside, Earside earside2, bool intersect) =>
            !intersect ? earside.Exclude(earside2) : earside.Intersect(earside2);

        /// <summary>
        /// Determines whether the specified Earsides are intersected.
        /// </summary>
        /// <param name="earside1">The earside1 instance</param>
        /// <param name="earside2">The earside2 instance</param>
        public static bool IsIntersected(this Earside earside1, Earside earside2) =>
            ((earside1.Index() + 1) & (earside2.Index() + 1)) - 1 >= 0;

        /// <summary>
        /// Compares each earside object with a given one
        /// </summary>
        /// <param name="earside">The earside instance</param>
        /// <param name="comparisonEarside">The earside to compare</param>
        public static Earside CompareEarsides(this Earside earside, Earside comparisonEarside) =>
            earside == comparisonEarside ? Earside.Same : Earside.Opposite;

        /// <summary>
        /// Converts earside object to a masking earside regarding the given masking earside
        /// </summary>
        /// <param name="earside">Earside instance</param>
        /// <param name="maskingEarside">Earside of the symbol to get masked earside relative to</param>
        public static Earside ToMaskingEarside(this Earside earside, Earside maskingEarside)
        {
            if (maskingEarside == Earside.Both || maskingEarside == Earside.Same || maskingEarside == Earside.Opposite)
                return maskingEarside;
            // Both, Same and Opposite pass through unchanged. Any other value that differs from
            // earside, including Undefined, becomes Opposite.
            if (maskingEarside == earside)
                return Earside.Same;
            return Earside.Opposite;
        }

        /// <summary>
        /// Converts earside object from masking earside relative to given masking earside
        /// </summary>
        /// <param name="earside">Earside instance</param>
        /// <param name="maskingEarside">Earside of the symbol to convert masked earside relative to</param>
        public static Earside FromMaskingEarside(this Earside earside, Earside maskingEarside)
        {
            // This reverses ToMaskingEarside; a concrete side such as Left or Both is returned as
            // it is.
            switch (maskingEarside)
            {
                case Earside.Opposite:
                    return earside.Opposite();
                case Earside.Same:
                    return earside;
                default:
                    return maskingEarside;
            }
        }

        /// <summary>
        /// Returns Opposite Earside
        /// </summary>
        /// <param name="earSide">Current Earside</param>
        /// <returns>Early side, where right is left, left is right, both are both</returns>
        public static Earside Opposite(this Earside earSide)
        {
            // Same, Opposite and Undefined all map to Undefined.
            switch (earSide)
            {
                case Earside.Left:
                    return Earside.Right;
                case Earside.Right:
                    return Earside.Left;
                case Earside.Both:
                    return Earside.Both;
                default:
                    return Earside.Undefined;
            }
        }

        /// <summary>
        /// Returns single side. If earside is not a single side, then returns the default. Otherwise returns the given earside.
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <param name="defaultEarside">Default</param>
        /// <returns>Single earside value (left or right) or the default</returns>
        public static Earside SingleOrDefault(this Earside earSide, Earside defaultEarside = Earside.Left) =>
            earSide.IsSingleSide() ? earSide : defaultEarside;

        /// <summary>
        /// Determines whether earside is a side (left, right or both)
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is a side</returns>
        public static bool IsSide(this Earside earSide) =>
            earSide == Earside.Left || earSide == Earside.Right || earSide == Earside.Both;

        /// <summary>
        /// Determines whether earside is a single side (left or right)
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is a single side</returns>
        public static bool IsSingleSide(this Earside earSide) => earSide == Earside.Left || earSide == Earside.Right;

        /// <summary>
        /// Determines whether earside is a dual side (both)
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is a dual side</returns>
        public static bool IsDualSide(this Earside earSide) => earSide == Earside.Both;

        /// <summary>
        /// Determines whether Earside is like a dual side. It is like a dual side, if the earside is undefined, both or same.
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is like a dual side</returns>
        public static bool IsLikeDualSide(this Earside earSide) =>
            earSide == Earside.Undefined || earSide == Earside.Both || earSide == Earside.Same;

        /// <summary>
        /// Determines whether earside is monoaural. It is monoaural, when the earside is a single side (left or right)
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is a monoaural</returns>
        public static bool IsMonoaural(this Earside earSide) => earSide.IsSingleSide();

        /// <summary>
        /// Determines whether earside is binaural. It is binaural, when the earside is a dual side (both)
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is a binaural</returns>
        public static bool IsBinaural(this Earside earSide) => earSide.IsDualSide();

        /// <summary>
        /// Determines whether earside is the left ear
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is the left ear</returns>
        public static bool IsLeft(this Earside earSide) => earSide == Earside.Left;

        /// <summary>
        /// Determines whether earside is the right ear
        /// </summary>
        /// <param name="earSide">Earside</param>
        /// <returns>If true, the earside is the right ear</returns>
        public static bool IsRight(this Earside earSide) => earSide == Earside.Right;

        /// <summary>
        /// Returns the line color for the given earside
        /// </summary>
        /// <param name="earside">The earside to get the line color for</param>
        /// <param name="dark">Optional param, if true, dark shad of the color will be returned</param>
        public static Color GetLineColor(this Earside earside, bool dark = false)
        {
            switch (earside)
            {
                case Earside.Left:
                    return dark ? Colors.DarkBlue : Colors.Blue;
                case Earside.Right:
                    return dark ? Colors.DarkRed : Colors.Red;
                case Earside.Both:
                    return dark ? Color.FromRgb(0, 48, 0) : Colors.DarkGreen;
            }

            return Colors.Black;
        }

        /// <summary>
        /// Returns the line brush for the given earside
        /// </summary>
        /// <param name="earside">The earside to get the line brush for</param>
        /// <param name="dark">Optional param, if true, dark shad of the color will be returned</param>
        public static Brush GetLineBrush(this Earside earside, bool dark = false)
        {
            switch (earside)
            {
                case Earside.Left:
                    return dark ? Brushes.DarkBlue : Brushes.Blue;
                case Earside.Right:
                    return dark ? Brushes.DarkRed : Brushes.Red;
                case Earside.Both:
                    if (dark)
                    {
                        // The dark green for Both has no stock brush, so a new frozen brush is
                        // built on each call; freezing makes it shareable across threads like the
                        // stock brushes.
                        var brush = new SolidColorBrush(earside.GetLineColor(true));
                        brush.Freeze();

                        return brush;
                    }
                    else
                        return Brushes.DarkGreen;
            }

            return Brushes.Black;
        }
    }

    /// <summary>
    /// Converts Earside values to specific (Brush/Color) values
    /// </summary>
    public class EarsideToBrushConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Converts the given Value and Parameter to Brush/Color element (specified by the target type)
        /// </summary>
        /// <param name="value">Expecting always Earside enum element</param>
        /// <param name="targetType">(Brush/Color) Element to convert to</param>
        /// <param name="parameter">Optional, if specified "dark", then the given color will be darker then standard</param>
        /// <param name="culture">Culture info for the conversion</param>
        /// <returns>Converted element</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the exact string "dark" selects the dark shade.
            var isDark = parameter is string val && val == "dark";
            // Null or any value that is not exactly an Earside returns null.
            if (value?.GetType() != typeof(Earside))
                return null;

            // targetType must be exactly Brush or Color; binding to SolidColorBrush or object, for
            // example, returns null.
            if (targetType == typeof(Brush))
                return ((Earside) value).GetLineBrush(isDark);
            if (targetType == typeof(Color))
                return ((Earside) value).GetLineColor(isDark);

            return null;
        }

        /// <summary>
        /// Converting Brush/Color values back to Earside values is not supported
        /// </summary>
        /// <param name="value">Not supported</param>
        /// <param name="targetType">Not supported</param>
        /// <param name="parameter">Not supported</param>
        /// <param name="culture">Not supported</param>
        /// <returns>Never returns</returns>
        /// <exception cref="NotSupportedException">Always!</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();

        /// <summary>
        /// Used to provide binding for the Earslde to brush in xaml.
        /// Exemple on Color.xaml:
        ///     {Binding Earside, Converter={interfaces:EarsideToBrushConverter}}
        /// </summary>
        /// <param name="serviceProvider">Service provider. Not used in this case.</param>
        /// <returns>This converter instance</returns>
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }

    /// <summary>
    /// Converts Earside values to specific (Brush/Color) values using IValueConverter
    /// </summary>
    public class EarsideToBrushValueConverter : EarsideToBrushConverter
    {
    }
}
