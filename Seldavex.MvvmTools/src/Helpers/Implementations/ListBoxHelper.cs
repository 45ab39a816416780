/*
 * Adds two attached flags to ListBox that react to selection changes: one scrolls the selected
 * item into view, the other moves keyboard focus to its container. Both properties share a change
 * callback that attaches a single SelectionChanged handler. That handler reads each flag on every
 * change to decide what to do.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Helpers.Implementations;

public class ListBoxHelper
{
    private static void OnSelectedItemPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var listBox = dependencyObject as ListBox;
        if (listBox == null)
            return;

        if ((bool)args.NewValue)
        {
            // Removing before adding keeps one subscription when both flags are set true, so the
            // handler runs once per selection change.
            listBox.SelectionChanged -= OnListBoxSelectionChanged;
            listBox.SelectionChanged += OnListBoxSelectionChanged;
        }
        else
        {
            listBox.SelectionChanged -= OnListBoxSelectionChanged;
        }
    }
    private static void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (sender is not ListBox listBox)
            return;

        // A cleared selection leaves nothing to scroll to or focus.
        if (listBox.SelectedItem == null)
            return;

        if (GetAutoScrollToSelectedItem(listBox))
        {
            listBox.ScrollIntoView(listBox.SelectedItem);
        }

        // ContainerFromItem returns null while no container exists for the item, for example when
        // virtualization has not generated it. The null-conditional call then skips focusing.
        if (GetAutoFocusSelectedItem(listBox))
        {
            (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as ListBoxItem)?.Focus();
        }
    }

    public static readonly DependencyProperty AutoScrollToSelectedItemProperty =
        DependencyProperty.RegisterAttached("AutoScrollToSelectedItem",
            typeof(bool),
            typeof(ListBoxHelper),
            new PropertyMetadata(false, OnSelectedItemPropertyChangedCallback));

    public static void SetAutoScrollToSelectedItem(ListBox element, bool value)
    {
        element.SetValue(AutoScrollToSelectedItemProperty, value);
    }

    public static bool GetAutoScrollToSelectedItem(ListBox element)
    {
        return (bool)element.GetValue(AutoScrollToSelectedItemProperty);
    }

    public static readonly DependencyProperty AutoFocusSelectedItemProperty =
        DependencyProperty.RegisterAttached("AutoFocusSelectedItem",
            typeof(bool),
            typeof(ListBoxHelper),
            new PropertyMetadata(false, OnSelectedItemPropertyChangedCallback));

    public static void SetAutoFocusSelectedItem(ListBox element, bool value)
    {
        element.SetValue(AutoFocusSelectedItemProperty, value);
    }

    public static bool GetAutoFocusSelectedItem(ListBox element)
    {
        return (bool)element.GetValue(AutoFocusSelectedItemProperty);
    }
}
