/*
 * The attached MinZoomFactor and MaxZoomFactor properties bound how far a Viewbox may shrink or
 * stretch its child. They do this by setting the Viewbox's minimum and maximum size to the child's
 * actual size times each factor. Setting either factor hooks the Viewbox's Loaded event and
 * recomputes at once. Recalculate also hooks the child's SizeChanged, so the limits follow the
 * child's measured size.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class ViewboxHelper
    {
        /// <summary>
        /// NaN means no limit; CalculateSize then leaves the matching MaxWidth and MaxHeight as
        /// they are.
        /// </summary>
        public static readonly DependencyProperty MaxZoomFactorProperty =
            DependencyProperty.RegisterAttached("MaxZoomFactor", typeof(double), typeof(ViewboxHelper),
                new PropertyMetadata(double.NaN, OnZoomFactorPropertyChangedCallback)
            );

        public static readonly DependencyProperty MinZoomFactorProperty =
            DependencyProperty.RegisterAttached("MinZoomFactor", typeof(double), typeof(ViewboxHelper),
                new PropertyMetadata(double.NaN, OnZoomFactorPropertyChangedCallback)
            );

        private static void OnZoomFactorPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is not Viewbox viewBox)
            {
                return;
            }

            // Removing before adding keeps a single Loaded handler, however often a factor
            // changes.
            viewBox.Loaded -= OnLoaded;
            viewBox.Loaded += OnLoaded;

            Recalculate(viewBox);
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            Recalculate(sender as Viewbox);
        }

        private static void Recalculate(Viewbox viewBox)
        {
            // Only a FrameworkElement child has an actual size to scale; any other child, or none,
            // leaves the Viewbox untouched.
            if(viewBox?.Child is not FrameworkElement child)
            {
                return;
            }

            child.SizeChanged -= (sender, e) => CalculateSize(viewBox);
            child.SizeChanged += (sender, e) => CalculateSize(viewBox);

            CalculateSize(viewBox);
        }

        private static void CalculateSize(Viewbox viewbox)
        {
            if (viewbox.Child is not FrameworkElement child)
            {
                return;
            }

            var size = GetMinZoomFactor(viewbox);
            if (!double.IsNaN(size))
            {
                // For a 200 by 100 child, MinZoomFactor 0.5 gives a minimum of 100 by 50, and
                // MaxZoomFactor 2 gives a maximum of 400 by 200.
                viewbox.MinWidth = child.ActualWidth * size;
                viewbox.MinHeight = child.ActualHeight * size;
            }

            size = GetMaxZoomFactor(viewbox);
            if (!double.IsNaN(size))
            {
                viewbox.MaxWidth = child.ActualWidth * size;
                viewbox.MaxHeight = child.ActualHeight * size;
            }
        }

        public static void SetMaxZoomFactor(Viewbox viewBox, double value)
        {
            viewBox.SetValue(MaxZoomFactorProperty, value);
        }

        public static double GetMaxZoomFactor(Viewbox viewBox)
        {
            return (double)viewBox.GetValue(MaxZoomFactorProperty);
        }

        public static void SetMinZoomFactor(Viewbox viewBox, double value)
        {
            viewBox.SetValue(MinZoomFactorProperty, value);
        }

        public static double GetMinZoomFactor(Viewbox viewBox)
        {
            return (double)viewBox.GetValue(MinZoomFactorProperty);
        }
    }// class ViewboxHelper
}
