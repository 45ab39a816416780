using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Live view of several source collections one after another. A slot may hold no collection
    /// (null); setting a slot beyond the last one adds empty slots up to it.
    /// </summary>
    public class MergingObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        private readonly List<IObservableCollection<T>> m_collections = new List<IObservableCollection<T>>();
        /// <summary>
        /// With thread set, source changes made on another thread are applied on the dispatcher of
        /// the thread that made this collection.
        /// </summary>
        private readonly Dispatcher m_dispatcher;

        public MergingObservableCollection(bool thread, params IObservableCollection<T>[] collections)
        {
            m_dispatcher = thread ? Dispatcher.FromThread(Thread.CurrentThread) : null;
            Collections = collections;
        }

        public MergingObservableCollection(IEnumerable<IObservableCollection<T>> collections, bool thread = true)
            : this(thread, collections.ToArray())
        {
        }

        public MergingObservableCollection(IObservableCollection<T> first, IObservableCollection<T> second, bool thread)
            : this(thread, first, second)
        {
        }

        public IList<IObservableCollection<T>> Collections
        {
            get => m_collections;
            set
            {
                foreach (var collection in m_collections.Where(c => c != null))
                    collection.CollectionChanged -= OnSourceCollectionChanged;
                m_collections.Clear();
                m_collections.AddRange(value);
                foreach (var collection in m_collections.Where(c => c != null))
                    collection.CollectionChanged += OnSourceCollectionChanged;
                Update();
            }
        }

        public int CollectionCount => m_collections.Count;

        public IObservableCollection<T> GetCollection(int index)
        {
            return index < m_collections.Count ? m_collections[index] : null;
        }

        public void SetCollection(int index, IObservableCollection<T> collection)
        {
            while (m_collections.Count <= index)
                m_collections.Add(null);
            if (m_collections[index] != null)
                m_collections[index].CollectionChanged -= OnSourceCollectionChanged;
            m_collections[index] = collection;
            if (collection != null)
                collection.CollectionChanged += OnSourceCollectionChanged;
            Update();
        }

        /// <summary>
        /// Joins all collections again and raises one Reset.
        /// </summary>
        public void Update()
        {
            Update(m_collections.Where(c => c != null).SelectMany(c => c).ToList());
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_dispatcher != null && !m_dispatcher.CheckAccess())
            {
                m_dispatcher.Invoke(DispatcherPriority.Send, new Action(() => OnSourceCollectionChanged(sender, e)));
                return;
            }

            // A collection standing in two slots is joined again as a whole.
            var slot = m_collections.IndexOf((IObservableCollection<T>)sender);
            if (slot < 0 || m_collections.LastIndexOf((IObservableCollection<T>)sender) != slot)
            {
                Update();
                return;
            }

            // The earlier collections are unchanged, so their counts give where this one starts.
            var offset = m_collections.Take(slot).Where(c => c != null).Sum(c => c.Count);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        Insert(offset + e.NewStartingIndex + i, (T)e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (var i = 0; i < e.OldItems.Count; i++)
                        RemoveAt(offset + e.OldStartingIndex);
                    break;
                default:
                    Update();
                    break;
            }
        }

        public void Dispose()
        {
            foreach (var collection in m_collections.Where(c => c != null))
                collection.CollectionChanged -= OnSourceCollectionChanged;
        }
    }
}
