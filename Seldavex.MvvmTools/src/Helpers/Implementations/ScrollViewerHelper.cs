/*
 * Provides two attached scrolling behaviors. AutoScroll keeps a ScrollViewer pinned to the bottom
 * whenever its content grows, as in a log view. ScrollIntoView is true by default and can be set
 * to false on any element to swallow bring-into-view requests that bubble through it. Focusing or
 * selecting a child then no longer makes an enclosing ScrollViewer jump.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public static class ScrollViewerHelper
{
    public static readonly DependencyProperty AutoScrollProperty =
      DependencyProperty.RegisterAttached("AutoScroll",
                                          typeof(bool),
                                          typeof(ScrollViewerHelper),
                                          new PropertyMetadata(false, OnAutoScrollPropertyChangedCallback));
    private static void OnAutoScrollPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var scrollViewer = dependencyObject as ScrollViewer;
        if (scrollViewer == null)
            return;

        // Pairing OldValue with removal and NewValue with addition keeps at most one handler
        // attached across toggles.
        if ((bool)args.OldValue) scrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
        if ((bool)args.NewValue) scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
    }

    private static void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
    {
        if (!(sender is ScrollViewer scrollViewer))
            return;

        // Only growth of the content height counts: adding a row that raises the extent by 20
        // triggers ScrollToBottom. A user scroll leaves the extent unchanged and removed rows make
        // it smaller, so in both cases the position stays.
        if (!GetAutoScroll(scrollViewer) || !(scrollChangedEventArgs.ExtentHeightChange > 0.0))
            return;

        scrollViewer.ScrollToBottom();
    }

    public static void SetAutoScroll(ScrollViewer scrollViewer, bool value)
    {
        scrollViewer.SetValue(AutoScrollProperty, value);
    }

    public static bool GetAutoScroll(ScrollViewer scrollViewer)
    {
        return (bool)scrollViewer.GetValue(AutoScrollProperty);
    }

    public static readonly DependencyProperty ScrollIntoViewProperty =
      DependencyProperty.RegisterAttached("ScrollIntoView",
                                          typeof(bool),
                                          typeof(ScrollViewerHelper),
                                          new PropertyMetadata(true, OnScrollIntoViewPropertyChangedCallback));


    private static void OnScrollIntoViewPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var fe = dependencyObject as FrameworkElement;
        if (fe == null) return;

        // The handler is attached only while the value is false. The default true raises no
        // change, so elements that never set the property carry no handler.
        if ((bool)args.OldValue == false)
            fe.RequestBringIntoView -= OnRequestIntoViewEvent;
        if ((bool)args.NewValue == false)
            fe.RequestBringIntoView += OnRequestIntoViewEvent;
    }

    private static void OnRequestIntoViewEvent(object sender, RequestBringIntoViewEventArgs e)
    {
        if (!(sender is FrameworkElement fe)) return;

        // Marking the routed event handled stops it before it reaches ancestor ScrollViewers,
        // which are what perform the scroll.
        if (!GetScrollIntoView(fe))
            e.Handled = true;
    }


    public static void SetScrollIntoView(FrameworkElement fe, bool value)
    {
        fe.SetValue(ScrollIntoViewProperty, value);
    }

    public static bool GetScrollIntoView(FrameworkElement fe)
    {
        return (bool)fe.GetValue(ScrollIntoViewProperty);
    }
}
