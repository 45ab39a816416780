using System.Collections.Generic;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    /// <summary>
    /// A list that reports its changes; the suite's collections and their live views share it.
    /// </summary>
    public interface IObservableCollection<T> : IList<T>, IObservableEnumerable<T>
    {
    }
}
