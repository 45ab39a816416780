/*
 * Splits a Thickness into one double so a single side, or a pair of sides, can be bound on its
 * own. The attached Value and Thickness properties feed each other: changing Value rebuilds the
 * Thickness for the side chosen by Type, and changing Thickness copies that side back into Value.
 * The loop stops because the number written back equals the current one, and dependency properties
 * raise no change callback for an equal value. Type should be set before Value or Thickness
 * change, since both callbacks read it.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// FrameworkElement helper to bind the Margin, Width or Height properties separately
    /// </summary>
    public class ThicknessHelper
    {
        #region [Types and Events]
        /// <summary>
        /// Width and Height here are not element sizes. Width sets Left and Right together, and
        /// Height sets Top and Bottom together.
        /// </summary>
        public enum ThicknessHelperType
        {
            Left,
            Top,
            Right,
            Bottom,
            Width,
            Height
        }
        #endregion

        /// <summary>
        /// Defines if to change the left, the top, the right or the bottom value of the Margin
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.RegisterAttached("Type", typeof (ThicknessHelperType), typeof (ThicknessHelper), new FrameworkPropertyMetadata(ThicknessHelperType.Left)
            );

        /// <summary>
        /// Each change here is pushed into the attached Thickness property by OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.RegisterAttached("Value", typeof (double), typeof (ThicknessHelper), new FrameworkPropertyMetadata(0.0d, OnPropertyChanged)
            );

        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.RegisterAttached("Thickness", typeof (Thickness), typeof (ThicknessHelper), new FrameworkPropertyMetadata(new Thickness(), OnThicknessPropertyChanged)
            );

        private static void OnPropertyChanged(DependencyObject sender,
                                              DependencyPropertyChangedEventArgs args)
        {
            if (!(sender is FrameworkElement element))
                return;

            // Thickness is a struct, so this is a copy, and edits only take effect once
            // SetThickness writes it back below.
            Thickness thickness = GetThickness(element);

            // While KeyboardHelper.IsShiftDown is true, the new value goes to all four sides
            // whatever Type says. Thickness then writes the same number back to Value, so nothing
            // changes again.
            if (KeyboardHelper.IsShiftDown)
            {
                thickness.Left = thickness.Top = thickness.Right = thickness.Bottom = (double)args.NewValue;
            }
            else
            {
                switch (GetType(element))
                {
                    case ThicknessHelperType.Left : thickness.Left = (double)args.NewValue;
                                                    break;
                    case ThicknessHelperType.Top : thickness.Top = (double)args.NewValue;
                                                   break;
                    case ThicknessHelperType.Right : thickness.Right = (double)args.NewValue;
                                                     break;
                    case ThicknessHelperType.Bottom : thickness.Bottom = (double)args.NewValue;
                                                      break;
                    // Example: with Type Width, a current Thickness of (1,2,3,4) and a new Value
                    // of 5, the result is (5,2,5,4).
                    case ThicknessHelperType.Width: thickness.Right = thickness.Left = (double)args.NewValue;
                                                    break;
                    case ThicknessHelperType.Height: thickness.Bottom = thickness.Top = (double)args.NewValue;
                                                     break;
                }
            }
            SetThickness(element, thickness);
        }

        public static ThicknessHelperType GetType(UIElement e)
        {
            return (ThicknessHelperType) e.GetValue(TypeProperty);
        }

        public static void SetType(UIElement e, ThicknessHelperType value)
        {
            e.SetValue(TypeProperty, value);
        }

        public static double GetValue(UIElement e)
        {
            return (double) e.GetValue(ValueProperty);
        }

        public static void SetValue(UIElement e, double value)
        {
            e.SetValue(ValueProperty, value);
        }

        public static Thickness GetThickness(UIElement e)
        {
            return (Thickness) e.GetValue(ThicknessProperty);
        }

        public static void SetThickness(UIElement e, Thickness value)
        {
            e.SetValue(ThicknessProperty, value);
        }

        private static void OnThicknessPropertyChanged(DependencyObject sender,
                                                       DependencyPropertyChangedEventArgs args)
        {
            if (!(sender is FrameworkElement element))
                return;

            if (!(args.NewValue is Thickness newMargin))
                return;

            // Width reads Left and Height reads Top. When the Thickness was built through Value,
            // both paired sides hold the same number, so either side gives back the bound value.
            switch (GetType(element))
            {
                case ThicknessHelperType.Left :
                case ThicknessHelperType.Width :
                    SetValue(element, newMargin.Left);
                    break;
                case ThicknessHelperType.Top :
                case ThicknessHelperType.Height :
                    SetValue(element, newMargin.Top);
                    break;
                case ThicknessHelperType.Right:
                    SetValue(element, newMargin.Right);
                    break;
                case ThicknessHelperType.Bottom:
                    SetValue(element, newMargin.Bottom);
                    break;
            }
        }
    }
}
