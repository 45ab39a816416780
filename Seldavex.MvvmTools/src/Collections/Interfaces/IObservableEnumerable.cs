using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    /// <summary>
    /// A sequence that reports its changes.
    /// </summary>
    public interface IObservableEnumerable<out T> : IEnumerable<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
