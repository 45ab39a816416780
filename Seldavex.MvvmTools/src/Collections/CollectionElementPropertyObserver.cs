using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Hands the property changes of every element of a collection to one handler, following
    /// the elements added and removed; Dispose stops it.
    /// </summary>
    public class CollectionElementPropertyObserver<T> : ElementObserver<T> where T : INotifyPropertyChanged
    {
        public CollectionElementPropertyObserver(IObservableCollection<T> collection, PropertyChangedEventHandler eventHandler)
            : base(collection, eventHandler)
        {
        }
    }
}
