namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    /// <summary>
    /// This interface represents an object which allows to suppress
    /// some action temporarily.
    /// This is typically used to suppress value changed events in order
    /// to prevent loops. But it could be used for other temporarily suppressions as well,
    /// e. g. local changes which are covered in the DataSetValue&lt;T&gt; class.
    /// </summary>
    public interface ISuppressable
    {
        /// <summary>
        /// Sets the suppress <paramref name="suppress"/> flag.<br/>
        /// When <paramref name="suppress"/> is set <c>false</c> and <paramref name="updateOnRelease"/> is <c>true</c>
        /// the dataset must be updated correct, as normally would be when OnDataSetChanged is called.
        /// If <paramref name="updateOnRelease"/> is <c>false</c> the data owner must not update the values nor should it call
        /// OnDataSetSuppressOff().<br/>
        /// In any case, if the object was changed <c>OnUnsuppressed()</c> must be called if finished. This allows the
        /// controller to update the dataview correctly.
        /// </summary>
        /// <param name="suppress"></param>
        /// <param name="updateOnRelease">If <c>true</c> the data will be updated when deleasing the suppression.</param>
        void Suppress(bool suppress, bool updateOnRelease = true);
        /// <summary>
        /// The interface leaves open whether nested Suppress calls are counted; a guard with
        /// suppress false leaves the current state in place.
        /// </summary>
        bool IsSuppressed { get; }
        /// <summary>
        /// The inheritor should call this method if <c>Suppress(false... was called.</c>
        /// </summary>
        void OnUnsuppressed();
    }
}
