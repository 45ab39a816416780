/*
 * Lets the mouse wheel move a Slider once EnableScroll is set on it, by one LargeChange per wheel
 * notch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public class SliderHelper
{
    // Using a DependencyProperty as the backing store for EnableScroll.  This enables animation, styling, binding, etc...
    public new static readonly DependencyProperty EnableScrollProperty =
        DependencyProperty.RegisterAttached("EnableScroll", typeof(bool), typeof(SliderHelper),
            new PropertyMetadata(false, PropertyChangedCallback));
    /// <summary>
    /// Removing first means repeated true values never stack handlers. The cast assumes a Slider
    /// target, as the typed accessors require.
    /// </summary>
    private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        (dependencyObject as Slider).MouseWheel -= SliderOnMouseWheel;
        if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            (dependencyObject as Slider).MouseWheel += SliderOnMouseWheel;
    }
    private static void SliderOnMouseWheel(object sender, MouseWheelEventArgs mouseWheelEventArgs)
    {
        var slider = (Slider)sender;
        // A standard notch reports a Delta of 120, so with LargeChange 10 one notch up adds 10 and
        // a two-notch delta of -240 subtracts 20. The Slider keeps Value within Minimum and
        // Maximum.
        slider.Value += mouseWheelEventArgs.Delta / 120d * slider.LargeChange;
    }

    public static void SetEnableScroll(Slider element, bool value)
    {
        element.SetValue(EnableScrollProperty, value);
    }
    public static bool GetEnableScroll(Slider element)
    {
        return (bool)element.GetValue(EnableScrollProperty);
    }
}
