/*
 * Forwards property changes from every element of an observable collection to one handler, keeping
 * the subscriptions in step as items are added, removed or replaced, or the collection is reset. A
 * private list records each element the handler was attached to, so Reset, which carries no old
 * items, and Dispose can detach exactly those. Call Dispose to drop the subscriptions on the
 * collection and its elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    ///     Operates with handler for observing elements of complex properties
    /// </summary>
    /// <typeparam name="T">element type</typeparam>
    public class ElementObserver<T> : IDisposable where T : INotifyPropertyChanged
    {
        private readonly IObservableCollection<T> m_collection;
        private readonly PropertyChangedEventHandler m_eventHandler;
        /// <summary>
        /// Mirrors the subscriptions with one entry per attachment. An element held twice in the
        /// collection is subscribed and listed twice, and removing one copy detaches it once.
        /// </summary>
        private readonly List<T> m_observed = new List<T>();

        public ElementObserver(IObservableCollection<T> collection, PropertyChangedEventHandler eventHandler)
        {
            m_collection = collection;
            m_eventHandler = eventHandler;
            // Every existing element is dereferenced to attach the handler, so the collection must
            // not contain null items.
            collection.CollectionChanged += CollectionOnCollectionChanged;
            foreach (var element in collection)
            {
                element.PropertyChanged += eventHandler;
                m_observed.Add(element);
            }
        }

        private void CollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        newItem.PropertyChanged += m_eventHandler;
                        m_observed.Add(newItem);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (T newItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        newItem.PropertyChanged -= m_eventHandler;
                        m_observed.Remove(newItem);
                    }

                    break;

                // Old items are detached before new ones are attached, so an item replaced by
                // itself ends up subscribed once.
                case NotifyCollectionChangedAction.Replace:
                    foreach (T newItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        newItem.PropertyChanged -= m_eventHandler;
                        m_observed.Remove(newItem);
                    }

                    foreach (T newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        newItem.PropertyChanged += m_eventHandler;
                        m_observed.Add(newItem);
                    }

                    break;

                // Reset gives no OldItems, so the handler is taken off everything in the recorded
                // list, which is then rebuilt from the collection's current contents.
                case NotifyCollectionChangedAction.Reset:
                    foreach (T element in m_observed)
                    {
                        element.PropertyChanged -= m_eventHandler;
                    }

                    m_observed.Clear();
                    foreach (T element in m_collection)
                    {
                        element.PropertyChanged += m_eventHandler;
                        m_observed.Add(element);
                    }

                    break;

                // Move changes only positions, so the subscriptions stay as they are.
                case NotifyCollectionChangedAction.Move:
                    break;
                // Any other action value throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Stops observing: the handler leaves the collection and every element it was put on.
        /// </summary>
        public void Dispose()
        {
            m_collection.CollectionChanged -= CollectionOnCollectionChanged;
            foreach (T element in m_observed)
            {
                element.PropertyChanged -= m_eventHandler;
            }

            m_observed.Clear();
        }
    }
}
