namespace vc.cppcli.modopts
{
    /// <summary>
    /// Definition of class ThisPointer
    /// </summary>
    internal class ThisPointer
    {
        /// <summary>
        /// The empty constructor sets up no state.
        /// </summary>
        public ThisPointer()
        {
        }
    }
}
