/*
 * Builds one child element per item of ItemsSource from DataTemplate. It keeps an item-to-element
 * map so later collection changes can remove exactly the elements that belong to removed items.
 * Setting either property, or gaining a new visual parent, calls Init, which clears everything and
 * re-adds every item, but only once the parent is a Panel. Changes from an
 * INotifyCollectionChanged source are moved to the dispatcher thread and applied one item at a
 * time, while Reset rebuilds the whole list. Dispose detaches from the current source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
    public class GraphItemsControl : GraphCanvas, IDisposable
    {
        /// <inheritdoc />
        static GraphItemsControl()
        {
            // Both change callbacks end in Init, so changing either property rebuilds all children
            // from scratch.
            DataTemplateProperty = DependencyProperty.Register("DataTemplate", typeof(DataTemplate), typeof(GraphItemsControl), new FrameworkPropertyMetadata(null, OnDataTemplatePropertyChangedCallback));
            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GraphItemsControl), new FrameworkPropertyMetadata(null, OnItemSourcePropertyChangedCallback));
        }

        /// <summary>
        /// Keys are the items themselves, compared by their Equals and GetHashCode; Dictionary.Add
        /// in AddItem throws for an item equal to one already mapped.
        /// </summary>
        private readonly Dictionary<object, FrameworkElement> m_map = new Dictionary<object, FrameworkElement>();
        /// <summary>
        /// Set on every visual parent change; Init returns early while it is null, so no items
        /// appear until the control sits inside a Panel.
        /// </summary>
        private Panel m_parentPanel;

        /// <inheritdoc />
        public GraphItemsControl()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            m_clipToGraph = false;
        }

        #region ItemTemplate
        public DataTemplate DataTemplate
        {
            set => SetValue(DataTemplateProperty, value);
            get => (DataTemplate)GetValue(DataTemplateProperty);
        }

        public static readonly DependencyProperty DataTemplateProperty;
        private static void OnDataTemplatePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GraphItemsControl panel)) return;
            panel.Init();
        }

        #endregion

        #region ItemsSource
        private static void OnItemSourcePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is GraphItemsControl panel)) return;
            // The handler is removed from the old source before it is added to the new one, so
            // only the current source's events reach this control.
            if (args.OldValue is INotifyCollectionChanged collectionChanged) collectionChanged.CollectionChanged -= panel.OnCollectionChanged;
            if (args.NewValue is INotifyCollectionChanged notifyCollectionChanged) notifyCollectionChanged.CollectionChanged += panel.OnCollectionChanged;
            panel.Init();
        }

        public IEnumerable ItemsSource
        {
            set => SetValue(ItemsSourceProperty, value);
            get => (IEnumerable)GetValue(ItemsSourceProperty);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events raised on another thread are re-run synchronously on the UI thread, which
            // blocks the raising thread until the children are updated.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnCollectionChanged(sender, e));
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems) AddItem(item);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removed items that have no mapped element, such as null items or items
                    // skipped by AddItem, are passed over.
                    foreach (var item in e.OldItems)
                        if (m_map.TryGetValue(item, out var frameworkElement))
                        {
                            Children.Remove(frameworkElement); m_map.Remove(item);
                        }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace removes the old elements and then appends the new ones, so a
                    // replacement element lands at the end of Children rather than where the old
                    // one was.
                    foreach (var item in e.OldItems)
                        if (m_map.TryGetValue(item, out var frameworkElement1))
                        {
                            Children.Remove(frameworkElement1); m_map.Remove(item);
                        }
                    foreach (var item in e.NewItems) AddItem(item);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Init();
                    break;
                // Move changes nothing, because the map and the set of children stay the same.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static readonly DependencyProperty ItemsSourceProperty;
        #endregion

        /// <summary>
        /// If Children.Clear throws, the map is still emptied at once and the children are cleared
        /// later on the dispatcher queue.
        /// </summary>
        public override void Clear()
        {
            try
            {
                Children.Clear();
                m_map.Clear();
            }
            catch (Exception)
            {
                m_map.Clear();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Children.Clear();
                }));
            }
        }

        /// <summary>
        /// The first load is attempted inside a try block. If it fails with the HResult of
        /// InvalidOperationException and the template is not sealed, the template is sealed before
        /// the retry. Any other failure also falls through to the second LoadContent call, which
        /// lets its own exception propagate.
        /// </summary>
        private DependencyObject LoadContent()
        {
            try
            {
                return DataTemplate.LoadContent();
            }
            catch (Exception e)
            {
                const int COR_E_INVALIDOPERATION = unchecked((int)0x80131509);
                if (e.HResult == COR_E_INVALIDOPERATION && !DataTemplate.IsSealed) DataTemplate.Seal();
            }

            return DataTemplate.LoadContent();
        }

        /// <summary>
        /// Null items and a missing template add nothing. Template roots that are not
        /// FrameworkElements are dropped. Setting DataContext makes the template's bindings resolve
        /// against the item.
        /// </summary>
        private void AddItem(object item)
        {
            if (item == null || DataTemplate == null)
            {
                return;
            }
            if (!(LoadContent() is FrameworkElement frameworkElement))
            {
                return;
            }
            frameworkElement.DataContext = item;
            Children.Add(frameworkElement);
            m_map.Add(item, frameworkElement);

        }


        private void Init()
        {
            // Clearing runs before every guard, so even a failed or skipped rebuild leaves no
            // stale children.
            Clear();
            if (m_parentPanel == null)
            {
                return;
            }
            // The null-conditional call makes a null ItemsSource take this early return.
            if (ItemsSource?.GetEnumerator() == null || DataTemplate == null)
            {
                return;
            }

            try
            {
                foreach (var item in ItemsSource)
                {
                    AddItem(item);
                }
            }
            catch (Exception)
            {
                // If enumeration throws partway through, the elements mapped so far are re-added
                // later on the dispatcher. Only elements missing from Children are added, so
                // nothing is doubled.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var element in m_map.Values)
                    {
                        if (!Children.Contains(element)) Children.Add(element);
                    }
                }));
            }
        }

        /// <inheritdoc />
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // Children are cleared before the base call. The new parent is then recorded and the
            // items are rebuilt against it.
            Clear();
            base.OnVisualParentChanged(oldParent);
            m_parentPanel = VisualParent as Panel;
            Init();
        }

        public void Dispose()
        {
            // Only the collection subscription is removed; the children and the map stay as they
            // are.
            if (ItemsSource is INotifyCollectionChanged collectionChanged) collectionChanged.CollectionChanged -= OnCollectionChanged;
        }
    }

}
