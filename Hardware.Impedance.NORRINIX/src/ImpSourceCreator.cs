/*
 * Factory whose reported name and created impedance source both come from GSI39ImpSource.
 */
using Common.Interfaces.Core.Impedance;
using Hardware.Impedance.NORRINIX;


namespace Hardware.Impedance.NORRINIX
{
    public class ImpSourceCreator : IImpSourceCreator
    {
        public virtual string Name => GSI39ImpSource.TympName;

        /// <summary>
        /// Each call returns a new, separate instance.
        /// </summary>
        public virtual IImpSource CreateImpSource()
        {
            return new GSI39ImpSource();
        }
    }
}
