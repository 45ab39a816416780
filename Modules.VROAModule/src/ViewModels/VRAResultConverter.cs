using Common.Interfaces.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Modules.VROAModule.ViewModels
{
    #region Class VRAResultConverter ////////////////////////////////////
    /// <summary>
    /// Provides instructions for converting VRAResult elements to and from a particular type
    /// for user display
    /// </summary>
    public class VRAResultConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Provides values to display or bindings used in a binding
        /// </summary>
        /// <param name="value">the VRAResult value or its derived type</param>
        /// <param name="targetType">the property data type to convert the VRAResult to</param>
        /// <param name="parameter">an additional parameter for the calculation if needed</param>
        /// <param name="culture">the culture of the conversion</param>
        /// <returns>The converted value, for our use. string, Brush, Thickness</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // VRAResult to Brush
            if (targetType == typeof(Brush))
            {
                // Stays null when the value is not a VRAResult, so the binding receives null
                // instead of a brush.
                Brush toRet = null;
                if (value is VRAResult point)
                {
                    switch (point)
                    {
                        case VRAResult.Untested:
                            toRet = new SolidColorBrush(Colors.Blue);
                            break;
                        case VRAResult.NotGraded:  // normal
                            toRet = new SolidColorBrush(Colors.DarkSlateGray);
                            break;
                        case VRAResult.Pass:       // dark green
                            toRet = new SolidColorBrush(Colors.DarkGreen);
                            break;
                        case VRAResult.Fail:       // dark red
                            toRet = new SolidColorBrush(Colors.DarkRed);
                            break;
                        case VRAResult.Attention:
                            toRet = new SolidColorBrush(Colors.MediumOrchid);
                            break;
                        case VRAResult.Inconclusive:
                            toRet = new SolidColorBrush(Colors.Navy);
                            break;
                        default:
                            // A number cast to VRAResult that matches no named member is drawn in
                            // black.
                            toRet = new SolidColorBrush(Colors.Black);
                            break;
                    }
                }
                // A frozen brush is read-only and can be used from threads other than the one that
                // created it. The null check covers values that are not a VRAResult.
                toRet?.Freeze();     // to use on another thread
                return toRet;
            }
            else if (targetType == typeof(Thickness))
            {
                if (value is VRAResult point)
                {
                    switch (point)
                    {
                        case VRAResult.Untested:
                            // Untested steps get no border at all.
                            return new Thickness(0);
                        case VRAResult.Pass: // border for 'Pass'
                        case VRAResult.Fail: // border for 'Fail'
                        case VRAResult.NotGraded:
                        case VRAResult.Inconclusive:
                        case VRAResult.Attention:
                        default:
                            // Every result except Untested gets a half-unit border on the right
                            // edge only. The left, top and bottom stay at zero.
                            return new Thickness(0, 0, .5f, 0);
                    }
                }
            }
            // to a value
            else if (value?.GetType() == typeof(VRAResult))
            {
                if (value is VRAResult point)
                {
                    switch (point)
                    {
                        case VRAResult.Untested:
                            // Untested steps show a small centred dot rather than a letter, so
                            // each test slot stays visible on the screen.
                            return "·";
                        case VRAResult.NotGraded:
                            return "C";
                        case VRAResult.Pass:
                            return "Y";
                        case VRAResult.Fail:
                            return "X";
                        case VRAResult.Inconclusive: // '?'
                            return "?";
                        case VRAResult.Attention:
                            return "P";
                        default:
                            // A number that matches no named member shows no symbol.
                            return String.Empty;
                    }
                }
            }
            // Values that are not a VRAResult, and target types other than Brush and Thickness
            // that end up here, display as an empty string.
            return String.Empty;
        }

        /// <summary>
        /// Converts a value back; not supported.
        /// </summary>
        /// <param name="value">The data that is binding target produces</param>
        /// <param name="targetType">The type of data that will be applied to the target</param>
        /// <param name="parameter">The converter parameter to use</param>
        /// <param name="culture">The culture to use in the converter</param>
        /// <returns>A converted value</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The screen values are display-only, so a binding that writes back through this
            // converter fails with this exception.
            throw new NotSupportedException();
        }
        #endregion methods
    }
    #endregion Class VRAResultConverter
}
