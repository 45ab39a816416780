/*
 * Wraps an AsyncObservableCollection of IData items so that WPF bindings and other threads can
 * share it, while tracking whether the list has data, has new data or has been modified. Mutations
 * are marshalled to the dispatcher thread and run under one lock, and lookups take the same lock.
 * The inner collection's change events drive item subscription, flag updates and the re-raising of
 * CollectionChanged, while item PropertyChanged events feed back into HasNewData and IsModified.
 * Setting IsModified pushes the value down onto every item, so flags flow both up from the items
 * and down to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    /// <summary>
    /// Every flag, the indexer, Count and Dispatcher carry JsonIgnore, so JSON output carries only
    /// the Collection contents.
    /// </summary>
    [JsonObject]
    public class AsyncObservableDataCollection<T> : AsyncPropertyChangeHelper, IObservableCollection<T>, IObservableData where T : class, IData
    {
        /// <summary>
        /// Written only through the HasData setter, to raise change notifications; the getter reads
        /// the inner count instead.
        /// </summary>
        private bool m_hasData;
        private bool m_hasNewData;
        private bool m_isModified;
        private bool m_isReadOnly;
        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization and taken by the mutating and
        /// lookup members.
        /// </summary>
        private readonly object m_lock;
        private readonly AsyncObservableCollection<T> m_collection;
        /// <summary>
        /// Thread on which ExecuteOnSyncContext runs every mutation that goes through it.
        /// </summary>
        private readonly Dispatcher m_dispatcher;

        public AsyncObservableDataCollection()
        {
            m_lock = new object();
            // A no-op subscriber lets OnCollectionChangedEvent invoke the event without a null
            // check.
            CollectionChanged = delegate { };
            // WPF collection views take m_lock when they access this collection or process its
            // change notifications.
            BindingOperations.EnableCollectionSynchronization(this, m_lock);
            m_collection = new AsyncObservableCollection<T>();
            m_collection.CollectionChanged += OnCollectionChangedEvent;
            m_dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public AsyncObservableDataCollection(Dispatcher dispatcher)
            : base(dispatcher)
        {
            m_lock = new object();
            CollectionChanged = delegate { };
            BindingOperations.EnableCollectionSynchronization(this, m_lock);
            m_collection = new AsyncObservableCollection<T>(dispatcher);
            m_collection.CollectionChanged += OnCollectionChangedEvent;
            // A null argument falls back in the same order as the parameterless constructor.
            m_dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        [JsonIgnore]
        public bool HasData
        {
            // Computed from the live count, so m_hasData is never read here.
            get { return m_collection.Count != 0; }
            private set { SetProperty(value, ref m_hasData); }
        }

        [JsonIgnore]
        public bool HasNewData
        {
            get
            {
                // The own flag wins; otherwise any item reporting HasNewData makes the whole
                // collection report it.
                if (m_hasNewData) return true;
                lock (m_lock)
                {
                    // Items are scanned only when the first item implements IObservableData; if it
                    // does not, false is returned even if later items do.
                    if (m_collection?.Count != 0 && m_collection[0] is IObservableData)
                    {
                        foreach (T t in m_collection)
                        {
                            if (t is IObservableData observableData)
                            {
                                if (observableData.HasNewData) return true;
                            }
                        }
                    }
                    return false;
                }
            }
            set { SetProperty(value, ref m_hasNewData); }
        }

        [JsonIgnore]
        public bool IsModified
        {
            get
            {
                if (m_isModified) return true;
                lock (m_lock)
                {
                    if (m_collection?.Count != 0 && m_collection[0] is IObservableData)
                    {
                        foreach (T t in m_collection)
                        {
                            if (t is IObservableData observableData)
                            {
                                if (observableData.IsModified) return true;
                            }
                        }
                    }
                    return false;
                }
            }
            set
            {
                // The check uses the own flag rather than the getter, so assigning false while
                // m_isModified is already false returns early and leaves modified items untouched.
                if (value == m_isModified) return;
                m_isModified = value;
                lock (m_lock)
                {
                    // Pushes the new value onto every item that implements IObservableData.
                    if (m_collection?.Count != 0 && m_collection[0] is IObservableData)
                    {
                        foreach (T t in m_collection)
                        {
                            if (t is IObservableData observableData)
                            {
                                observableData.IsModified = value;
                            }
                        }
                    }
                }
                if (m_isModified)
                {
                    // A modified non-empty collection also reports new data; a modified empty one
                    // sets HasNewData to false.
                    HasNewData = HasData;
                }
                // Raised explicitly because the field is assigned directly rather than through
                // SetProperty.
                OnPropertyChanged(nameof(IsModified));
            }
        }

        [JsonIgnore]
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }
            set { SetProperty(value, ref m_isReadOnly); }
        }

        public new event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Keeps item subscriptions in step with the inner collection, then refreshes the flags and
        /// re-raises the event.
        /// </summary>
        private void OnCollectionChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each added item is subscribed so that its PropertyChanged can reach
                    // OnItemPropertyChangedEvent.
                    foreach (T added in args.NewItems)
                    {
                        added.PropertyChanged += OnItemPropertyChangedEvent;
                    }
                    // Count is on the exempt list in OnPropertyChanged, so this does not set
                    // IsModified.
                    OnPropertyChanged(nameof(Count));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T removed in args.OldItems)
                    {
                        removed.PropertyChanged -= OnItemPropertyChangedEvent;
                    }
                    OnPropertyChanged(nameof(Count));
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (T old in args.OldItems)
                    {
                        old.PropertyChanged -= OnItemPropertyChangedEvent;
                    }
                    foreach (T added in args.NewItems)
                    {
                        added.PropertyChanged += OnItemPropertyChangedEvent;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset carries no item lists, so current items are re-subscribed, and
                    // removing first avoids a duplicate handler. Items that left in the Reset keep
                    // their handler until OnItemPropertyChangedEvent detaches them.
                    foreach (T current in m_collection)
                    {
                        current.PropertyChanged -= OnItemPropertyChangedEvent;
                        current.PropertyChanged += OnItemPropertyChangedEvent;
                    }
                    OnPropertyChanged(nameof(Count));
                    break;
                // A move changes neither membership nor Count.
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The HasData getter reads Count, so this setter only raises a notification when the
            // value changes.
            HasData = Count != 0;
            // A change that leaves items marks the collection modified and new, and IsModified
            // pushes true onto every item; a change that empties it clears both. Example: adding
            // one item to an empty list gives Count 1, HasData true, and IsModified true on the
            // collection and on that item.
            HasNewData = IsModified = HasData;
            // Re-raised with this wrapper as sender, before the virtual hook runs.
            CollectionChanged(this, args);
            OnCollectionChanged(this, args);
        }

        private void OnItemPropertyChangedEvent(object sender, PropertyChangedEventArgs args)
        {
            // A handler left on an item that is no longer in the collection is detached here and
            // the event is dropped.
            if (!Contains((T)sender))
            {
                ((T)sender).PropertyChanged -= OnItemPropertyChangedEvent;
                return;
            }
            switch (args.PropertyName)
            {
                case nameof(HasData):
                    OnPropertyChanged(args.PropertyName);  // should not influence HasNewData nor IsModified, just bubble up
                    break;
                case nameof(HasNewData):
                    // Only a change to true propagates; an item clearing its HasNewData never
                    // clears the collection's flag.
                    if (sender is IObservableData observableData && observableData.HasNewData)
                    {
                        // An item can veto propagation through IgnoreDataObservableProperty;
                        // ObservableData's base implementation returns true for HasNewData and
                        // IsModified, so such items do not propagate through this case.
                        if (!(sender is IIgnorableObservableData ignorableObservableData && ignorableObservableData.IgnoreDataObservableProperty(args.PropertyName)))
                        {
                            HasNewData = true;
                        }
                    }
                    break;
                case nameof(IsModified):
                    if (sender is IObservableData observableDataIs && observableDataIs.IsModified)
                    {
                        if (!(observableDataIs is IIgnorableObservableData ignorableObservableData && ignorableObservableData.IgnoreDataObservableProperty(args.PropertyName)))
                        {
                            IsModified = true;
                        }
                    }
                    break;
                default:
                    // Any other property change marks the collection modified, which pushes
                    // IsModified true onto every item, unless the item reports the property as
                    // ignorable.
                    if (!(sender is IIgnorableObservableData ob && ob.IgnoreDataObservableProperty(args.PropertyName)))
                    {
                        IsModified = true;
                    }
                    break;
            }

            // The subclass hook runs for every property change of a member item, including ignored
            // ones.
            OnItemPropertyChanged((T)sender, args);
        }

        protected virtual void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        { }

        protected virtual void OnItemPropertyChanged(T sender, PropertyChangedEventArgs args)
        { }

        public void Add(T item)
        {
            // Runs on the dispatcher thread under m_lock; the inner collection then raises events
            // that reach OnCollectionChangedEvent.
            ExecuteOnSyncContext(() => m_collection?.Add(item));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (m_lock)
            {
                if (m_collection == null) return;
                m_collection.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(T item)
        {
            bool retCode = false;
            // Dispatcher.Invoke is synchronous, so retCode is assigned before it is returned.
            ExecuteOnSyncContext(() => retCode = m_collection?.Remove(item) ?? false);
            return retCode;
        }

        public int IndexOf(T item)
        {
            // Lookups only take the lock and run on the caller's thread without marshalling.
            lock (m_lock)
            {
                return m_collection?.IndexOf(item) ?? -1;
            }
        }

        public void Insert(int index, T item)
        {
            ExecuteOnSyncContext(() => m_collection?.Insert(index, item));
        }

        public void RemoveAt(int index)
        {
            ExecuteOnSyncContext(() => m_collection?.RemoveAt(index));
        }

        [JsonIgnore]
        public T this[int index]
        {
            get
            {
                lock (m_lock)
                {
                    return m_collection?[index];
                }
            }
            // Unlike Add and Insert, assignment runs on the caller's thread under the lock; the
            // inner Replace event updates the item subscriptions.
            set
            {
                lock (m_lock)
                {
                    if (m_collection != null) m_collection[index] = value;
                }
            }
        }

        public void Clear()
        {
            // Goes through InternalClear so item handlers are detached before the inner Clear.
            ExecuteOnSyncContext(() => InternalClear());
        }

        public bool Contains(T item)
        {
            lock (m_lock)
            {
                return m_collection?.Contains(item) ?? false;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates without taking m_lock.
            return m_collection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The only member written to JSON, after the others by Order; a null value is omitted.
        /// </summary>
        [CloneIgnore]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 1)]
        public AsyncObservableCollection<T> Collection
        {
            get { return m_collection; }
        }

        [JsonIgnore]
        public int Count
        {
            get 
            {
                lock (m_lock)
                {
                    return m_collection?.Count ?? 0;
                }
            }
        }

        [JsonIgnore]
        public Dispatcher Dispatcher
        {
            get { return m_dispatcher; }
        }

        private void ExecuteOnSyncContext(Action action)
        {
            // With no dispatcher, or when already on its thread, the action runs inline; otherwise
            // Invoke at Send priority blocks until it has run on the dispatcher thread. The lock
            // is taken on whichever thread runs the action.
            if (Dispatcher?.CheckAccess() ?? true)
            {
                lock (m_lock)
                {
                    action();
                }
            }
            else
            { 
                Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                { 
                    lock (m_lock)
                    { 
                        action();
                    }
                }));
            }
        }

        public void SuppressNotifications(bool suppress, bool resetOnEnable = true)
        {
            m_collection?.SuppressNotifications(suppress, resetOnEnable);
        }

        public bool NotificationsSuppressed()
        {
            return m_collection?.NotificationsSuppressed() ?? false;
        }

        public virtual object Clone()
        {
            lock (m_lock)
            {
                // CloneHelper copies this object, then each item is cloned and added through
                // clone.Add; every item must implement ICloneable or the cast throws
                // InvalidCastException.
                AsyncObservableDataCollection<T> clone = (AsyncObservableDataCollection<T>)CloneHelper.CloneObject(this);
                if (m_collection != null)
                {
                    foreach (T item in m_collection)
                    {
                        clone.Add((T)((ICloneable)item).Clone());
                    }
                }
                return clone;
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Bookkeeping properties and Count are exempt; any other property raised on the
            // collection marks it modified.
            if (propertyName != nameof(HasData) && propertyName != nameof(HasNewData) && propertyName != nameof(IsModified) && propertyName != nameof(Count) && propertyName != nameof(IsReadOnly))
            {
                IsModified = true;
            }
            base.OnPropertyChanged(propertyName);
        }

        private void InternalClear()
        {
            // An already empty collection returns here, so its flags are left as they are.
            if (m_collection?.Count == 0) return;

            // Detached here because the Reset raised by Clear would find the inner collection
            // already empty and detach nothing.
            foreach (T t in m_collection)
            {
                t.PropertyChanged -= OnItemPropertyChangedEvent;
            }
            m_collection.Clear();
            HasData = false;
            HasNewData = false;
            // The list is empty now, so assigning IsModified false reaches no items.
            IsModified = false;
        }
    }
}
