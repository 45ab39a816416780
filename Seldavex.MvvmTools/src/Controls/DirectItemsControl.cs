/*
 * Canvas that creates one element per ItemsSource item from its DataTemplate, setting each
 * element's DataContext to its item and tracking the pair in m_map. It builds nothing until its
 * visual parent is a Panel, and collection-change events are subscribed only while a visual parent
 * exists. Add, Remove and Replace notifications update children incrementally through m_map; Move
 * and Reset rebuild everything through Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls
{
    public class DirectItemsControl : Canvas
    {
        DataTemplate m_dataTemplate;
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(DirectItemsControl), new FrameworkPropertyMetadata(null,
                new PropertyChangedCallback(OnItemSourcePropertyChangedCallback)));

        /// <summary>
        /// Unsubscribes from the old collection before subscribing to the new one, then rebuilds;
        /// without a visual parent the new collection is not watched until OnVisualParentChanged
        /// attaches it.
        /// </summary>
        static void OnItemSourcePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is not DirectItemsControl control)
                return;

            if (args.OldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= control.OnCollectionChanged;

            if (args.NewValue is INotifyCollectionChanged newItems && control.VisualParent != null)
                newItems.CollectionChanged += control.OnCollectionChanged;
            
            control.Init();
        }
        
        /// <summary>
        /// Keys are the items themselves, so each item must be distinct under its equality;
        /// Dictionary.Add throws on a repeated item.
        /// </summary>
        readonly Dictionary<object, FrameworkElement> m_map = new Dictionary<object, FrameworkElement>();
        /// <summary>
        /// Set from OnVisualParentChanged; while null, Init does nothing.
        /// </summary>
        Panel m_parentPanel;

        public DirectItemsControl()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Notifications raised off the UI thread are replayed synchronously on the dispatcher,
            // since Children belongs to that thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    OnCollectionChanged(sender, e);
                });
                return;
            }
            
            switch (e.Action)
            {
                
                // New elements are appended at the end of Children whatever the notified index; on
                // a Canvas, child order only affects drawing order.
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        if (m_dataTemplate.LoadContent() is FrameworkElement element)
                        {
                            element.DataContext = item;
                            Children.Add(element);
                            m_map.Add(item, element);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        // Items with no tracked element, such as those the template did not turn
                        // into a FrameworkElement, are skipped.
                        if (m_map.TryGetValue(item, out var element))
                        {
                            Children.Remove(element);
                            m_map.Remove(item);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var item in e.OldItems)
                    {
                        if (m_map.TryGetValue(item, out var element))
                        {
                            Children.Remove(element);
                            m_map.Remove(item);
                        }
                    }
                    
                    foreach (var item in e.NewItems)
                    {
                        if (m_dataTemplate.LoadContent() is FrameworkElement element)
                        {
                            element.DataContext = item;
                            Children.Add(element);
                            m_map.Add(item, element);
                        }
                    }
                    break;
                // Move is not handled incrementally; both it and Reset rebuild from the current
                // ItemsSource.
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    Init();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A plain CLR property; each set rebuilds the children through Init.
        /// </summary>
        public DataTemplate DataTemplate
        {
            get { return m_dataTemplate; }
            set
            {
                m_dataTemplate = value;
                Init();
            }
        }

        /// <summary>
        /// If clearing Children throws, the map is cleared at once and the Children clear is posted
        /// to the dispatcher to run later.
        /// </summary>
        void Clear()
        {
            try
            {
                Children.Clear();
                m_map.Clear();
            }
            catch (Exception )
            {
                m_map.Clear();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Children.Clear();
                }));
            }
            
        }
        void Init()
        {
            if (m_parentPanel == null)
                return;
            
            Clear();

            // Needs both a non-null ItemsSource and a template; otherwise the control stays empty
            // after Clear.
            if ((ItemsSource?.GetEnumerator() == null) || (m_dataTemplate == null))
                return;

            // Elements are first created and mapped, then added to Children in a second pass, so a
            // failure while adding leaves m_map complete for the deferred retry below.
            foreach (var item in ItemsSource)
            {
                if (m_dataTemplate.LoadContent() is FrameworkElement element)
                {
                    element.DataContext = item;
                    m_map.Add(item, element);
                }
            }

            try
            {
                foreach (var element in m_map.Values)
                    Children.Add(element);

            }
            catch (Exception ) // collection modified
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var element in m_map.Values)
                        Children.Add(element);
                }));
            }
        }

        /// <summary>
        /// Clears before the base call, resolves the new parent, and re-subscribes by removing then
        /// adding the handler so this path leaves at most one subscription; with a null parent it
        /// ends unsubscribed and empty.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            Clear();
            base.OnVisualParentChanged(oldParent);
            m_parentPanel = VisualParent as Panel;
            if (ItemsSource is INotifyCollectionChanged items)
            {
                items.CollectionChanged -= OnCollectionChanged;
                if (VisualParent != null)
                    items.CollectionChanged += OnCollectionChanged;
            }
            Init();
        }
    }
}
