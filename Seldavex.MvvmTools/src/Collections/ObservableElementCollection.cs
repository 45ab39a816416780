/*
 * Adds an ElementPropertyChanged event to the notification-suppressing collection. The event is
 * fed by a CollectionElementPropertyObserver that is given this collection and
 * OnElementPropertyChanged as its callback. The observer exists only while the event has handlers:
 * it is created on the first subscription and disposed when the last one is removed, and Dispose
 * drops it at any time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Collections
{

    public class ObservableElementCollection<T> : ObservableCollection<T>, IDisposable where T : INotifyPropertyChanged
    {
        private CollectionElementPropertyObserver<T> m_elementObserver;

        public ObservableElementCollection()
        {
        }

        public ObservableElementCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ObservableElementCollection(List<T> list)
            : base(list)
        {
        }


        public event PropertyChangedEventHandler ElementPropertyChanged
        {
            add
            {
                // Only one observer is made, however many handlers subscribe.
                if (m_elementObserver == null)
                {
                    m_elementObserver = new CollectionElementPropertyObserver<T>(this, OnElementPropertyChanged);
                }
                InternalElementPropertyChanged += value;
            }
            remove
            {
                InternalElementPropertyChanged -= value;
                if (InternalElementPropertyChanged == null)
                {
                    m_elementObserver?.Dispose();
                    m_elementObserver = null;
                }
            }
        }

        private event PropertyChangedEventHandler InternalElementPropertyChanged;


        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handlers get the collection, not the changed element, as sender.
            InternalElementPropertyChanged?.Invoke(this, e);
        }

        public void Dispose()
        {
            if (m_elementObserver != null)
            {
                m_elementObserver.Dispose();
                m_elementObserver = null;
            }
        }
    }
}
