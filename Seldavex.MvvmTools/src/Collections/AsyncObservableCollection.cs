/*
 * An ObservableCollection whose changes and change notifications run on one WPF dispatcher thread,
 * so background threads can edit a collection that bound controls read. Each override of insert,
 * remove, set, move and clear goes through ExecuteOnSyncContext. Each override runs inline when
 * already on the dispatcher thread, and otherwise blocks while the dispatcher runs it. Collection
 * and property events are raised the same way. Collection events can be dropped while
 * NotificationsSuppressed() returns true.
 */
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace Seldavex.MvvmTools.Collections
{
    public partial class AsyncObservableCollection<T> : ObservableCollection<T>, IObservableCollection<T>, ISuppressableNotifications
    {
        /// <summary>
        /// Thread that owns every change and event. It is set once in the constructor and is read
        /// only after that.
        /// </summary>
        private readonly Dispatcher m_dispatcher;
        /// <summary>
        /// Lock registered with WPF binding so that views reading the collection synchronize on the
        /// same object.
        /// </summary>
        private readonly object m_lockObject = new object();

        public AsyncObservableCollection()
        {
            // With no application object, this falls back to the dispatcher of the constructing
            // thread, which becomes the owner.
            m_dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            // Enables cross-thread access for bindings. It must run in every constructor, so each
            // one repeats it.
            BindingOperations.EnableCollectionSynchronization(this, m_lockObject);
        }

        public AsyncObservableCollection(Dispatcher dispatcher)
        {
            // An explicit dispatcher wins, then the application's, then the calling thread's.
            m_dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            BindingOperations.EnableCollectionSynchronization(this, m_lockObject);
        }

        public AsyncObservableCollection(List<T> list, Dispatcher dispatcher = null)
            : base(list)
        {
            m_dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            BindingOperations.EnableCollectionSynchronization(this, m_lockObject);
        }

        public AsyncObservableCollection(IEnumerable<T> list, Dispatcher dispatcher = null)
            : base(list)
        {
            m_dispatcher = dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            BindingOperations.EnableCollectionSynchronization(this, m_lockObject);
        }

        /// <summary>
        /// Lets callers schedule their own work on the same thread the collection uses.
        /// </summary>
        public Dispatcher GetDispatcher()
        {
            return m_dispatcher;
        }

        protected override void InsertItem(int index, T item)
        {
            ExecuteOnSyncContext(() =>
            {
                base.InsertItem(index, item);
            });
        }

        protected override void RemoveItem(int index)
        {
            ExecuteOnSyncContext(() =>
            {
                base.RemoveItem(index);
            });
        }

        protected override void SetItem(int index, T item)
        {
            ExecuteOnSyncContext(() =>
            {
                base.SetItem(index, item);
            });
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            ExecuteOnSyncContext(() =>
            {
                base.MoveItem(oldIndex, newIndex);
            });
        }

        /// <summary>
        /// An empty collection is not cleared again, so clearing it raises no Reset notification.
        /// </summary>
        protected override void ClearItems()
        {
            ExecuteOnSyncContext(() =>
            {
                if (Count > 0)
                {
                    base.ClearItems();
                }
            });
        }

        private void ExecuteOnSyncContext(Action action)
        {
            // "!= false" treats a null dispatcher like having access, so the action then runs
            // inline on the caller's thread.
            if (m_dispatcher?.CheckAccess() != false)
            {
                action();
            }
            else
            {
                // Invoke is synchronous at the highest priority, so the caller sees the change
                // applied before continuing.
                m_dispatcher.Invoke(DispatcherPriority.Send, action);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var callback = new Action(() => RaiseCollectionChanged(e));

            // A suppressed notification is discarded, not queued, so it is never raised later.
            if (NotificationsSuppressed()) return;

            if (m_dispatcher?.CheckAccess() != false)
                callback();
            else
                m_dispatcher.Invoke(DispatcherPriority.Send, callback);
        }

        private void RaiseCollectionChanged(object param)
        {
            base.OnCollectionChanged((NotifyCollectionChangedEventArgs)param);
        }

        /// <summary>
        /// Uses object.Equals, so null equals null. It returns true only when the value changed and
        /// the event was raised.
        /// </summary>
        protected bool SetProperty<PT>(PT value, ref PT prop, [CallerMemberName] string propName = null)
        {
            if (Equals(prop, value))
            {
                return false;
            }

            prop = value;
            OnPropertyChanged(propName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Also catches the Count and indexer notifications the base class raises, so they are
        /// marshalled to the dispatcher as well.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (m_dispatcher?.CheckAccess() != false)
                RaisePropertyChanged(e);
            else
                m_dispatcher.Invoke(DispatcherPriority.Send, new Action(() => RaisePropertyChanged(e)));
        }

        private void RaisePropertyChanged(object param)
        {
            base.OnPropertyChanged((PropertyChangedEventArgs)param);
        }

    }
}
