/*
 * Wraps one value of type T as IData, raising a change notification through SetProperty when Data
 * is assigned, and clones itself with the shared clone helper.
 */
namespace Common.Data.Common
{
    using global::Common.Interfaces.Data;

    using Seldavex.MvvmTools.Helpers.Implementations;

    using CloneHelper = Seldavex.MvvmTools.Helpers.Implementations.CloneHelper;

    public class GenericObservableData<T> : PropertyChangeHelper, IData
    {
        private T m_data;

        public GenericObservableData()
        {
        }

        public GenericObservableData(T data)
        {
            this.m_data = data;
        }

        public T Data { get => this.m_data; set => this.SetProperty(value, ref this.m_data); }

        public virtual object Clone() => CloneHelper.CloneObject(this);
    }
}
