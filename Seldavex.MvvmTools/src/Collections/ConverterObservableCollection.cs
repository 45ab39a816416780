/*
 * Keeps a list of converted items in step with a source collection. Setting BaseCollection
 * subscribes to the source's CollectionChanged. Each Add, Remove, Replace or single-item Move is
 * then mirrored at the same indices, and any other change converts everything again through
 * Update. When thread is true, changes raised on another thread are run on the creating thread's
 * dispatcher.
 */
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
    /// Live view holding the converted form of each item of a source collection, at the same
    /// index. Update converts every item again.
    /// </summary>
    public class ConverterObservableCollection<TFrom, TTo> : ObservableCollection<TTo>, IDisposable
    {
        private readonly Func<TFrom, TTo> m_converter;
        /// <summary>
        /// With thread set, source changes made on another thread are applied on the dispatcher of
        /// the thread that made this collection.
        /// </summary>
        private readonly Dispatcher m_dispatcher;
        private IObservableCollection<TFrom> m_baseCollection;

        /// <summary>
        /// An empty collection with no source and no converter.
        /// </summary>
        public ConverterObservableCollection(bool thread)
        {
            // Dispatcher.FromThread returns null for a thread without a dispatcher, so changes are
            // then applied on whichever thread raises them.
            m_dispatcher = thread ? Dispatcher.FromThread(Thread.CurrentThread) : null;
        }

        public ConverterObservableCollection(IObservableCollection<TFrom> baseCollection, Func<TFrom, TTo> converter, bool thread = true)
            : this(thread)
        {
            // The converter must be assigned before BaseCollection, because the setter calls
            // Update, which converts right away.
            m_converter = converter;
            BaseCollection = baseCollection;
        }

        public IObservableCollection<TFrom> BaseCollection
        {
            get => m_baseCollection;
            set
            {
                // Unhooking the old source first stops a replaced source from still feeding
                // changes into this list.
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
                m_baseCollection = value;
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged += OnBaseCollectionChanged;
                Update();
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BaseCollection)));
            }
        }

        /// <summary>
        /// Converts every source item again and raises one Reset.
        /// </summary>
        public void Update()
        {
            Update(m_baseCollection?.Select(m_converter).ToList() ?? new List<TTo>());
        }

        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Invoke blocks until the handler has run on the dispatcher thread, so source changes
            // are applied one at a time, in the order they were raised.
            if (m_dispatcher != null && !m_dispatcher.CheckAccess())
            {
                m_dispatcher.Invoke(DispatcherPriority.Send, new Action(() => OnBaseCollectionChanged(sender, e)));
                return;
            }

            switch (e.Action)
            {
                // A negative index means the source gave no position, so the change falls through
                // to default and everything is converted again.
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        Insert(e.NewStartingIndex + i, m_converter((TFrom)e.NewItems[i]));
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    // Each RemoveAt at the same index shifts the next removed item down into that
                    // place. For example, removing three items from index 2 calls RemoveAt(2)
                    // three times.
                    for (var i = 0; i < e.OldItems.Count; i++)
                        RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        this[e.NewStartingIndex + i] = m_converter((TFrom)e.NewItems[i]);
                    break;
                // Moves of several items fall through to a full Update.
                case NotifyCollectionChangedAction.Move when e.OldItems.Count == 1:
                    Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    Update();
                    break;
            }
        }

        /// <summary>
        /// Converted items stay in the list; only the subscription to the source ends.
        /// </summary>
        public void Dispose()
        {
            if (m_baseCollection != null)
                m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
        }
    }
}
