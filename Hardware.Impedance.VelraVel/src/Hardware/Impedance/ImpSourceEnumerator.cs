namespace Hardware.Impedance.VelraVel
{
    /// <summary>
    /// Definition of the class ImpSourceEnumerator
    /// </summary>
    public class ImpSourceEnumerator : Common.Interfaces.Core.Impedance.IImpSourceEnumerator
    {
        /// <summary>
        /// Gets the impedance source creators.
        /// </summary>
        /// <value>The impedance source creators.</value>
        public virtual Common.Interfaces.Core.Impedance.IImpSourceCreator[] ImpSources
        {
            // Each read builds a new array with new creator instances, so callers get no shared
            // objects. The order of the array is 202, 302, then 102C.
            get { return new Common.Interfaces.Core.Impedance.IImpSourceCreator[] { new global::ImpSourceCreator202(), new global::ImpSourceCreator302(), new global::ImpSourceCreator102C(), }; }
        }
    }
}
