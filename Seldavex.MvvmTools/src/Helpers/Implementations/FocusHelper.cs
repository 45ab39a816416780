/*
 * Attached properties that track and drive keyboard focus on WPF elements. IsFocusDetectionEnabled
 * hooks GotFocus and LostFocus so that IsInFocus follows the element's focus state. Setting
 * IsFocused to true moves focus to the element now and on each later Loaded. SyncSelectedListItem
 * makes a list item take focus when it becomes selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class FocusHelper
    {
        public static readonly DependencyProperty IsInFocusProperty =
            DependencyProperty.RegisterAttached("IsInFocus", typeof(bool), typeof(FocusHelper), new PropertyMetadata(false, OnPropertyChangedCallback));

        public static readonly DependencyProperty IsFocusDetectionEnabledProperty =
            DependencyProperty.RegisterAttached("IsFocusDetectionEnabled", typeof(bool), typeof(FocusHelper),
                new PropertyMetadata(false, OnPropertyChangedCallback));

        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusHelper),
                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));


        public static DependencyProperty SyncSelectedListItemProperty = DependencyProperty.RegisterAttached("SyncSelectedListItem", typeof(bool), 
            typeof(FocusHelper), new PropertyMetadata(false, OnSyncSelectedListItemChanged));

        /// <summary>
        /// Shared by IsFocusDetectionEnabled and IsInFocus: a change away from true removes the two
        /// handlers, and a change to true adds them. Because IsInFocus uses this callback too, the
        /// GotFocus handler setting IsInFocus to true adds the handlers once more.
        /// </summary>
        private static void OnPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var uiElement = dependencyObject as UIElement;
            if (uiElement == null) return;

            if ((bool)args.OldValue)
            {
                uiElement.GotFocus -= UiElementOnGotFocus;
                uiElement.LostFocus -= UiElementOnLostFocus;
            }

            if ((bool)args.NewValue)
            {
                uiElement.GotFocus += UiElementOnGotFocus;
                uiElement.LostFocus += UiElementOnLostFocus;
            }
        }

        /// <summary>
        /// GotFocus and LostFocus are routed and bubble, and sender is the element holding the
        /// handler. Focus entering or leaving a descendant therefore also updates that element's
        /// IsInFocus.
        /// </summary>
        private static void UiElementOnGotFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            SetIsInFocus((UIElement)sender, true);
        }

        private static void UiElementOnLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            SetIsInFocus((UIElement)sender, false);
        }


        public static void SetIsInFocus(UIElement element, bool value)
        {
            element.SetValue(IsInFocusProperty, value);
        }

        public static bool GetIsInFocus(UIElement element)
        {
            return (bool)element.GetValue(IsInFocusProperty);
        }

        public static void SetIsFocusDetectionEnabled(UIElement element, bool value)
        {
            element.SetValue(IsFocusDetectionEnabledProperty, value);
        }

        public static bool GetIsFocusDetectionEnabled(UIElement element)
        {
            return (bool)element.GetValue(IsFocusDetectionEnabledProperty);
        }

        /// <summary>
        /// Acts only when the value becomes true; setting false does nothing. A bound source must
        /// go back to false and then true to focus again. Each true adds a new Loaded handler that
        /// is never removed. Focus is taken at once only when the element is in a visible tree
        /// (IsVisible) and its own Visibility is Visible.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var uiElement = d as UIElement;
            if ((bool)args.NewValue)
            {
                if (d is FrameworkElement frameworkElement)
                {
                    frameworkElement.Loaded += (s, e) =>
                    {
                        if (s is UIElement element && element.Visibility == Visibility.Visible)
                        {
                            element.Focus();
                        }
                    };
                }

                if (uiElement.IsVisible && uiElement.Visibility == Visibility.Visible)
                {
                    uiElement.Focus();
                }
            }
        }

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Subscribes to Selected when the value becomes true and unsubscribes when it becomes
        /// false. Elements that are neither a ListBoxItem nor a ListViewItem are ignored.
        /// </summary>
        private static void OnSyncSelectedListItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is ListBoxItem listItem)
            {
                if ((bool)args.NewValue)
                {
                    listItem.Selected += OnListItemSelected;
                }
                else
                {
                    listItem.Selected -= OnListItemSelected;
                }
            }
            else if (obj is ListViewItem viewItem)
            {
                if ((bool)args.NewValue)
                {
                    viewItem.Selected += OnListItemSelected;
                }
                else
                {
                    viewItem.Selected -= OnListItemSelected;
                }
            }
        }

        public static void SetSyncSelectedListItem(UIElement element, bool value)
        {
            element.SetValue(SyncSelectedListItemProperty, value);
        }

        public static bool GetSyncSelectedListItem(UIElement element)
        {
            return (bool)element.GetValue(SyncSelectedListItemProperty);
        }

        /// <summary>
        /// Gives keyboard focus to the item that was just selected, so focus follows selection,
        /// including selection set from code or a binding.
        /// </summary>
        private static void OnListItemSelected(object sender, RoutedEventArgs e)
        {
            if (sender is ListBoxItem listItem)
            {
                listItem.Focus();
            }
            else if (sender is ListViewItem viewItem)
            {
                viewItem.Focus();
            }
        }
    }
}
