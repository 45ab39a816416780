/*
 * Wraps an AsyncObservableDataCollection as the set's Data and exposes it as a list, forwarding
 * each list operation to it. Attach moves the set's handlers from the old collection to the new
 * one. As a result, collection changes are raised again from the set and mark it modified, and an
 * item change that sets the collection's IsModified flag sets the set's flag too. Clearing
 * IsModified on the set also clears the collection's flag. Replacing Data as a whole is reported
 * to listeners as a Reset.
 */
namespace Common.Data.Common
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows.Threading;

    using global::Common.Data.Helpers;
    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;

    using Seldavex.MvvmTools.Collections.Interfaces;
    using Seldavex.MvvmTools.Helpers.Implementations;

    using Newtonsoft.Json;

    /// <summary>
    /// Data set whose data is a collection of curves or points. The set enumerates its items, and
    /// a change of the collection or of an item in it marks the set modified.
    /// </summary>
    [JsonObject]
    public abstract class CollectionDataSet<T> : BaseDataSet, IDataSet<AsyncObservableDataCollection<T>>, IObservableCollection<T>, INotifyCollectionChanged
        where T : class, IData
    {
        private AsyncObservableDataCollection<T> m_data;

        protected CollectionDataSet(TestId testId = TestId.Undefined)
            : base(testId)
        {
            // A set built from a test id always starts with an empty collection that is already
            // attached.
            this.Attach(new AsyncObservableDataCollection<T>());
        }

        protected CollectionDataSet(ISession session, DataRow dataRow)
            : base(session, dataRow)
        {
            // Loading the row may already have set Data.
            if (this.m_data == null)
            {
                this.Attach(new AsyncObservableDataCollection<T>());
            }
        }

        protected CollectionDataSet(TestId testId, ISession session, DataRow dataRow)
            : this(session, dataRow)
        {
            // Assigned after the row-loading constructor has run, so the given test id wins over
            // any id that loading the row set.
            this.TestId = testId;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        [JsonProperty(Order = 1000)]
        public virtual AsyncObservableDataCollection<T> Data
        {
            get => this.m_data;
            set
            {
                // Assigning the current collection again does nothing, so it raises no events and
                // leaves IsModified as it was.
                if (ReferenceEquals(value, this.m_data))
                {
                    return;
                }

                // Attach unhooks the old collection first. A null value is stored as well; Count
                // then reads 0, HasData reads false and enumeration is empty.
                this.Attach(value);
                this.OnPropertyChanged();
                this.OnPropertyChanged(nameof(this.HasData));
                this.IsModified = true;
                // A Reset is raised rather than item events, since the whole content of the set
                // has changed.
                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// True only when a collection is attached and that collection itself reports data.
        /// </summary>
        [JsonIgnore]
        public override bool HasData => this.m_data?.HasData == true;

        [JsonIgnore]
        [CloneIgnore]
        public override bool IsModified
        {
            get => base.IsModified;
            set
            {
                base.IsModified = value;
                // The collection keeps a flag of its own; it is cleared with the set's, so the
                // next change inside the collection is reported again.
                if (!value && this.m_data != null)
                {
                    // Only clearing is passed down; setting the set's flag to true leaves the
                    // collection's flag alone.
                    this.m_data.IsModified = false;
                }
            }
        }

        /// <summary>
        /// The dispatcher of the collection, handed on to the curves that the set creates.
        /// </summary>
        [JsonIgnore]
        public Dispatcher Dispatcher => this.m_data?.Dispatcher;

        [JsonIgnore]
        public int Count => this.m_data?.Count ?? 0;

        [JsonIgnore]
        public T this[int index]
        {
            get => this.m_data[index];
            set => this.m_data[index] = value;
        }

        public void Add(T item) => this.m_data.Add(item);

        public void RemoveAt(int index) => this.m_data.RemoveAt(index);

        public bool Remove(T item) => this.m_data.Remove(item);

        public bool Contains(T item) => this.m_data.Contains(item);

        public int IndexOf(T item) => this.m_data.IndexOf(item);

        public void Insert(int index, T item) => this.m_data.Insert(index, item);

        public void CopyTo(T[] array, int arrayIndex) => this.m_data.CopyTo(array, arrayIndex);

        bool ICollection<T>.IsReadOnly => false;

        /// <summary>
        /// Empties the attached collection but keeps the same instance, and does nothing when none
        /// is attached; the collection's change event then reaches OnDataCollectionChanged, which
        /// marks the set modified.
        /// </summary>
        public override void Clear() => this.m_data?.Clear();

        /// <summary>
        /// Falls back to an empty enumerator, so a foreach over a set without a collection yields
        /// nothing.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => this.m_data?.GetEnumerator() ?? Enumerable.Empty<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// The handlers must leave the old collection before it is replaced; otherwise the set
        /// would keep receiving and raising again the events of a collection it no longer holds.
        /// </summary>
        private void Attach(AsyncObservableDataCollection<T> data)
        {
            if (this.m_data != null)
            {
                this.m_data.CollectionChanged -= this.OnDataCollectionChanged;
                this.m_data.PropertyChanged -= this.OnDataPropertyChanged;
            }

            this.m_data = data;
            if (this.m_data != null)
            {
                this.m_data.CollectionChanged += this.OnDataCollectionChanged;
                this.m_data.PropertyChanged += this.OnDataPropertyChanged;
            }
        }

        /// <summary>
        /// HasData is announced again on every change, because adding the first item or removing
        /// the last one can flip it. The original args are passed on with the set as the sender.
        /// </summary>
        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            this.OnPropertyChanged(nameof(this.HasData));
            this.IsModified = true;
            this.CollectionChanged?.Invoke(this, args);
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A change of an item sets the collection's IsModified.
            if (args.PropertyName == nameof(this.IsModified) && this.m_data.IsModified)
            {
                // Only a change to true is passed on; the collection clearing its own flag does
                // not clear the set's.
                this.IsModified = true;
            }
        }
    }
}
