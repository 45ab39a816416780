using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Live view of a source collection kept in the order of a comparison; items that compare
    /// equal keep their source order. Update sorts again, for a comparison that reads changing
    /// state.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        private readonly Comparison<T> m_comparison;
        /// <summary>
        /// With thread set, source changes made on another thread are applied on the dispatcher of
        /// the thread that made this collection.
        /// </summary>
        private readonly Dispatcher m_dispatcher;
        private IObservableCollection<T> m_baseCollection;

        public SortedObservableCollection(IObservableCollection<T> baseObservableCollection, Comparison<T> comparison, bool thread = true)
        {
            m_comparison = comparison;
            m_dispatcher = thread ? Dispatcher.FromThread(Thread.CurrentThread) : null;
            BaseObservableCollection = baseObservableCollection;
        }

        public IObservableCollection<T> BaseObservableCollection
        {
            get => m_baseCollection;
            set
            {
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
                m_baseCollection = value;
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged += OnBaseCollectionChanged;
                Update();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BaseObservableCollection)));
            }
        }

        /// <summary>
        /// Sorts the whole source again and raises one Reset.
        /// </summary>
        public void Update()
        {
            // OrderBy is a stable sort.
            Update(m_baseCollection?.OrderBy(item => item, Comparer<T>.Create(m_comparison)).ToList() ?? new List<T>());
        }

        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_dispatcher != null && !m_dispatcher.CheckAccess())
            {
                m_dispatcher.Invoke(DispatcherPriority.Send, new Action(() => OnBaseCollectionChanged(sender, e)));
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T item in e.NewItems)
                        Insert(SortedIndex(item), item);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems)
                        Remove(item);
                    break;
                default:
                    Update();
                    break;
            }
        }

        /// <summary>
        /// The index after the last item that does not sort after the given one.
        /// </summary>
        private int SortedIndex(T item)
        {
            int low = 0, high = Count;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (m_comparison(item, this[middle]) < 0)
                    high = middle;
                else
                    low = middle + 1;
            }
            return low;
        }

        public void Dispose()
        {
            if (m_baseCollection != null)
                m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
        }
    }
}
