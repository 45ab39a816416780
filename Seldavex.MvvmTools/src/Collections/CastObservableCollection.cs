using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections
{
    /// <summary>
    /// Live view of a source collection with each item cast to another type.
    /// </summary>
    public class CastObservableCollection<TFrom, TTo> : ConverterObservableCollection<TFrom, TTo>
    {
        public CastObservableCollection(IObservableCollection<TFrom> baseCollection)
            : base(baseCollection, item => (TTo)(object)item)
        {
        }
    }
}
