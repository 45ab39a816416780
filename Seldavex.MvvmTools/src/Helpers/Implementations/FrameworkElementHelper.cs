/*
 * Mirrors an element's ActualWidth and ActualHeight into attached properties of the same names so
 * they can be used as binding sources. Setting ObserveActualSize on a FrameworkElement hooks its
 * SizeChanged event, and each size change then copies the element's current actual size into the
 * two attached values. Until the first SizeChanged after hooking, both attached values keep their
 * default of 0.
 */
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Framework element helper to bind the ActualHeight and ActualWidth properties.
    /// (By default the WPF FrameworkElement class does not allow this)
    /// </summary>
    public class FrameworkElementHelper
    {
        /// <summary>
        /// The change callback of this switch does the hooking, so the size values only start to
        /// flow once it is set in XAML or through SetObserveActualSize.
        /// </summary>
        public static readonly DependencyProperty ObserveActualSizeProperty =
            DependencyProperty.RegisterAttached("ObserveActualSize", typeof(bool), typeof(FrameworkElementHelper), new PropertyMetadata(false, ActualWidthPropertyChangedCallback)
            );

        /// <summary>
        /// Filled by the SizeChanged handler. It reads 0.0 until the first size change after
        /// ObserveActualSize is set.
        /// </summary>
        public static readonly DependencyProperty ActualWidthProperty =
            DependencyProperty.RegisterAttached("ActualWidth", typeof (double), typeof (FrameworkElementHelper), new PropertyMetadata(0.0d)
            );

        public static readonly DependencyProperty ActualHeightProperty =
            DependencyProperty.RegisterAttached("ActualHeight", typeof (double), typeof (FrameworkElementHelper), new PropertyMetadata(0.0d)
            );

        private static void ActualWidthPropertyChangedCallback(DependencyObject dependencyObject,
                                                               DependencyPropertyChangedEventArgs agrs)
        {
            // Only FrameworkElement has SizeChanged, so on any other target the switch has no
            // effect.
            if (!(dependencyObject is FrameworkElement element))
                return;

            if (agrs.OldValue is bool)
            { 
                // The static handler is removed before it is added again, which keeps a single
                // subscription per element however often the switch changes, so size changes are
                // never copied twice.
                element.SizeChanged -= OnFrameworkElementSizeChanged;
            }

            if (agrs.NewValue is bool)
            {
                element.SizeChanged += OnFrameworkElementSizeChanged;
            }
        }

        public static void SetObserveActualSize(DependencyObject element,
                                                bool value)
        {
            element.SetValue(ObserveActualSizeProperty, value);
        }

        public static bool GetObserveActualSize(DependencyObject element)
        {
            return (bool)element.GetValue(ObserveActualSizeProperty);
        }

        private static void OnFrameworkElementSizeChanged(object sender,
                                                          SizeChangedEventArgs agrs)
        {
            if (sender is FrameworkElement element)
            {
                // Both values are written on every change, even if only one dimension moved. For
                // example, a resize from 100x50 to 120x50 writes height 50 again, and because the
                // value is equal no change is raised for it.
                SetActualWidth(element, element.ActualWidth);
                SetActualHeight(element, element.ActualHeight);
            }
        }

        public static void SetActualWidth(DependencyObject element,
                                             double value)
        {
            element.SetValue(ActualWidthProperty, value);
        }

        public static double GetActualWidth(DependencyObject element)
        {
            return (double)element.GetValue(ActualWidthProperty);
        }

        public static void SetActualHeight(DependencyObject element,
                                              double value)
        {
            element.SetValue(ActualHeightProperty, value);
        }

        public static double GetActualHeight(DependencyObject element)
        {
            return (double)element.GetValue(ActualHeightProperty);
        }
    }
}
