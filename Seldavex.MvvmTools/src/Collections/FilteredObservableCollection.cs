using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Live view of the items of a source collection that pass a filter, in source order. Items
    /// added to or removed from the source follow; a change that makes an item pass or fail the
    /// filter shows only after Update.
    /// </summary>
    public class FilteredObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        private readonly Func<T, bool> m_filter;
        private IObservableCollection<T> m_baseCollection;

        public FilteredObservableCollection(IObservableCollection<T> baseObservableCollection, Func<T, bool> filter)
        {
            m_filter = filter;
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
        /// Filters the whole source again and raises one Reset.
        /// </summary>
        public void Update()
        {
            Update(m_baseCollection?.Where(m_filter).ToList() ?? new List<T>());
        }

        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var item = (T)e.NewItems[i];
                        if (m_filter(item))
                            Insert(PositionOf(e.NewStartingIndex + i), item);
                    }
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
        /// The place in this list for the source item at sourceIndex: this list holds source
        /// items in source order, so it is the number of them that stand before that index.
        /// </summary>
        private int PositionOf(int sourceIndex)
        {
            var position = 0;
            for (var i = 0; i < sourceIndex && position < Count; i++)
            {
                if (Equals(this[position], m_baseCollection[i]))
                    position++;
            }
            return position;
        }

        public void Dispose()
        {
            if (m_baseCollection != null)
                m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
        }
    }
}
