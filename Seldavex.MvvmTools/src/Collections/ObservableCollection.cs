using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Implementation of the <see cref="System.Collections.ObjectModel.ObservableCollection{T}"/>
    /// with the ability to suppress notifications and add collections in blocks.
    /// 
    /// <para>This collection improves performance during large numbers of <see cref="System.Collections.ObjectModel.ObservableCollection{T}"/> 
    /// change notifications. Specifically the <see cref="ObservableCollection{T}.CollectionChanged"/> event listeners like
    /// the WPF ListView Gridview notifications. To avoid flooding, this implementation allows you to temporarily turn off
    /// the change notifications.</para>
    /// 
    /// <para>For example:
    /// 
    ///  using (myCollection.SuppressChangeNotifications())
    ///  {
    ///      // Peform collection operations that would normally raise the OnCollectionChanged
    ///      // notifications continuously.
    ///      //
    ///      // These event notifications are suppressed and raised once when the using() statement 
    ///      // goes out of scope where the collection returns to its default notification operation.
    ///  }
    ///  
    /// </summary>
    /// <typeparam name="T">Type of collection.</typeparam>
    [Serializable]
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, IObservableCollection<T>, ISuppressableNotifications
    {
        /// <summary>
        /// Nesting depth of suppression calls; notifications flow only while it is zero.
        /// </summary>
        protected int m_suppressNotifications;

        #region Constructor

        public ObservableCollection()
            : base()
        {
        }

        public ObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ObservableCollection(List<T> list)
            : base(list)
        {
        }

        #endregion // Constructor

        /// <summary>
        /// Removes elements from the collection based on the condition.
        /// </summary>
        /// <param name="condition"></param>
        /// <returns>Number of elements removed.</returns>
        public int RemoveAll(Func<T, bool> condition)
        {
            var cnt = 0;
            // Walks backwards so a removal never shifts the indices still to be visited. Each
            // removal raises its own event unless notifications are suppressed.
            for (var i = Count - 1; i >= 0; i--)
            {
                if (condition(this[i]))
                {
                    this.RemoveAt(i);
                    cnt++;
                }
            }
            return cnt;
        }


        /// <summary>
        /// Updates the collection with the given collection (Clear and Add).
        /// 
        /// If the collection is not the same type then when the OnCollectionChanged
        /// events are raised, they will be raised as "Reset" action so user interface
        /// can refresh their data completely.
        /// </summary>
        /// <param name="collection"></param>
        public void Update(IEnumerable<T> collection)
        {
            if (collection == null)
                return;

            // Throws if called from a CollectionChanged handler while more than one handler is
            // attached, as the base collection requires.
            CheckReentrancy();

            // Clear and replace the entire collection.
            SuppressNotifications(true, true);
            Clear();
            foreach (var i in collection)
                Add(i);
            // One Reset replaces the per-item events, but only when this call ends the outermost
            // suppression.
            SuppressNotifications(false, true);
        }

        /// <summary>
        /// Adds the elements of the given collection to the end of the collection. If required, the collection is widened before the 
        /// new items are added.  
        /// </summary>
        /// <param name="collection">List to insert.</param>
        public void AddRange(IEnumerable<T> collection)
        {
            InsertRange(Count, collection);
        }

        /// <summary>
        /// Inserts the elements of a collection into the <see cref="ObservableCollection{T}"/> beginning at the 
        /// specified index. If required, the collection is widened before the new items are added. 
        /// </summary>
        /// <param name="index">Zero-based index at which the new elements should be inserted.</param>
        /// <param name="collection">Items to insert.</param>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            if (collection == null)
                return;

            // Gives a countable list; an IList argument is used as it is, without copying.
            var arrItems = (collection as IList) ?? collection.ToList();

            if (arrItems.Count == 0)
                return;

            // Avoid the event change.
            CheckReentrancy();
            SuppressNotifications(true, true);

            // Keeps the start position, since the loop below advances index.
            var endIdx = index;
            // Writing to Items directly skips InsertItem, so no per-item events are raised.
            if (Items is List<T> listItems)
            {
                listItems.InsertRange(index, arrItems.Cast<T>());
            }
            else
            {
                foreach (var item in arrItems)
                    Items.Insert(index++, (T)item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            // Notifiations
            SuppressNotifications(false, false);

            if (!NotificationsSuppressed())
            {
                // A single item gets an Add event at its start index, for example one item
                // inserted at index 3. Several items raise Reset, because WPF collection views
                // reject multi-item Add events.
                if (arrItems.Count == 1)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, arrItems, endIdx));
                else
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void ClearItems()
        {
            // Fast out if empty already (also prevents a Reset event being raised by the .NET ObservableCollection)
            if (Count == 0)
                return;

            base.ClearItems();
        }

        #region Override

        /// <summary>
        /// Suppresses or enables the change events.
        /// </summary>
        /// <param name="resetOnEnable">True to raise a reset event when the notifications are enabled again.</param>
        /// <param name="suppress">True to suppress notifications of the collection changed event.</param>
        public void SuppressNotifications(bool suppress = true, bool resetOnEnable = true)
        {
            if (suppress) // Suppress
            {
                m_suppressNotifications++;
            }
            else // Enable
            {
                // Enabling while nothing is suppressed is ignored, so the counter never goes
                // negative.
                if (m_suppressNotifications == 0)
                    return;

                m_suppressNotifications--;
                // Only the outermost release raises Reset; inner releases just decrement.
                if ((m_suppressNotifications == 0) & resetOnEnable)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Wherther notifications have been suppressed.
        /// </summary>
        /// <returns></returns>
        public bool NotificationsSuppressed()
        {
            return m_suppressNotifications > 0;
        }

        /// <summary>
        /// Suppressed events are dropped, not queued, so callers rely on the Reset when enabling.
        /// PropertyChanged for Count and the indexer still passes.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!NotificationsSuppressed())
                base.OnCollectionChanged(e);
        }

        #endregion // Override

    }
}
