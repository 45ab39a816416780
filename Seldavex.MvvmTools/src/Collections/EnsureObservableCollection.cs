/*
 * Mirrors a base observable collection while keeping a set of required items present in the
 * mirror. Update rebuilds the contents from the base and then EnsureItems inserts any missing
 * required items at the front. OnBaseCollectionChanged applies each later base change in place,
 * and CanRemove decides whether an item may leave. The hidden Clear and Remove act on the base
 * collection, so the mirror changes only through the base's events. The BaseObservableCollection
 * setter and Dispose unsubscribe from the base's CollectionChanged event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    public class EnsureObservableCollection<T> : AsyncObservableCollection<T>, IDisposable
    {
        #region fields
        private IObservableCollection<T> m_baseCollection;
        private readonly ICollection<T> m_ensureItems;
        /// <summary>
        /// When true, every ensure item must stay present; when false, keeping any one of them is
        /// enough.
        /// </summary>
        private readonly bool m_ensureAll;
        #endregion

        #region ctor
        public EnsureObservableCollection(IObservableCollection<T> baseObservableCollection, ICollection<T> ensureList, bool ensureAll = false)
        {
            m_baseCollection = baseObservableCollection;
            m_ensureItems = ensureList;
            m_ensureAll = ensureAll;
            if(m_baseCollection != null)
                m_baseCollection.CollectionChanged += OnBaseCollectionChanged;
            // Passing false fills the collection without raising the Reset and Count
            // notifications.
            Update(false);
        }
        #endregion

        #region methods: EnsureItems
        /// <summary>
        /// <para>Обеспечивает присутствие первого значения из списка в коллекции</para>
        /// Returns whether ensure items was inserted.
        /// </summary>
        private bool EnsureItems()
        {
            if(!HaveEnsureItems) 
                return false;
            var result = false;
            if (m_ensureAll)
            {
                // Walking the list backwards and inserting each item at 0 keeps the required items
                // at the front in their list order. With ensure [A,B] and neither present, B goes
                // in first, then A, giving A,B,…
                foreach (var item in m_ensureItems.Reverse())
                {
                    if (!Contains(item))
                    {
                        Insert(0, item);
                        result = true;
                    }
                }
            }
            else
            {
                // Here the first ensure item is inserted only when none of the ensure items is
                // present.
                var intersect = this.Intersect(m_ensureItems);
                if (!intersect.Any())
                {
                    Insert(0, m_ensureItems.First());
                    result = true;
                }                
            }
            return result;
        }
        #endregion

        #region method: Update
        /// <summary>
        /// <para>Обеспечивает присутствие первого значения из списка в коллекции</para>
        /// </summary>
        public void Update(bool notify = true)
        {
            // base.Clear empties this collection itself, unlike the hidden Clear below, which
            // clears the base collection.
            base.Clear();
            if (m_baseCollection?.Any()==true) 
                AddRange(m_baseCollection);
            EnsureItems();
            if (notify)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                OnPropertyChanged(nameof(Count));
            }
        }
        #endregion

        private bool HaveEnsureItems => m_ensureItems?.Any()==true;

        #region methods: ICollection
        /// <summary>
        /// These members hide the inherited ones with new, so calls made through a base-class or
        /// interface reference still reach the inherited versions.
        /// </summary>
        public new void Clear() { m_baseCollection?.Clear(); }
        public new bool IsReadOnly { get { return true; } }
        public new void Remove(T item)
        {
            if (CanRemove(item))
                m_baseCollection?.Remove(item);
        }
        #endregion

        #region method: CanRemove
        /// <summary>
        /// An ensure item can be removed only when ensureAll is false and another ensure item is
        /// still present. With ensure [A,B] and both present, A may go; if only A is present, it
        /// stays.
        /// </summary>
        private bool CanRemove(T item)
        {
            // Можно удалить если:
            // пункт не входит в список обязательных, ИЛИ
            if (HaveEnsureItems && m_ensureItems.Contains(item))
            {
                // если не удалять все обязательные записи
                if (m_ensureAll) return false;
                // или если уже нет удаляемой записи
                if (!this.Intersect(m_ensureItems.Where(i => !Equals(i, item))).Any())
                    return false;
            }            
            return true;
        }
        #endregion

        #region properties: BaseObs
        public IObservableCollection<T> BaseObservableCollection
        {
            get { return m_baseCollection; }
            set
            {
                // The order is unsubscribe, rebuild with notifications, then resubscribe.
                if(value == m_baseCollection) return;
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;
                m_baseCollection = value;
                Update();
                if (m_baseCollection != null)
                    m_baseCollection.CollectionChanged += OnBaseCollectionChanged;
                OnPropertyChanged(nameof(BaseObservableCollection));
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }
        #endregion

        #region method: OnBaseCollectionChanged
        private void OnBaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // With ensure items, new items are appended at the end instead of at
                    // NewStartingIndex, and items already present are skipped.
                    if (HaveEnsureItems)
                    {
                        foreach (T item in args.NewItems)
                        {
                            if (!Contains(item))
                                base.Add(item);
                        }
                    }
                    else
                        InsertRange(args.NewStartingIndex, args.NewItems.Cast<T>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in args.OldItems)
                    {
                        if (CanRemove(item))
                            base.Remove(item);
                    }
                    break;
                // New items are added before old ones are removed, so CanRemove can count a
                // replacing ensure item as present.
                case NotifyCollectionChangedAction.Replace:
                    foreach (T item in args.NewItems)
                    {
                        if (!Contains(item))
                            base.Add(item);
                    }
                    foreach (T item in args.OldItems)
                    {
                        if (CanRemove(item))
                            base.Remove(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Update();
                    break;
                // Moves in the base are ignored, so this collection's order does not follow them.
                case NotifyCollectionChangedAction.Move:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region dispose
        /// <summary>
        /// Dispose only detaches the handler from the base collection; the contents stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            if(m_baseCollection != null)
                m_baseCollection.CollectionChanged -= OnBaseCollectionChanged;            
        }
        #endregion
    }
}
